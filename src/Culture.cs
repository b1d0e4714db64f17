using System;

using System.Windows.Forms;

using System.Security.Cryptography;
using System.Globalization;

namespace ZalvoTo.Libreria
{
    [CLSCompliant(true)]
    public static class Culture
    {
        public static string DecimalSeparator
        {
            get
            {
                return System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            }
        }

        /// <summary>
        /// Get the native name for language.
        /// 
        /// Culture.GetNativeName("es-MX"); // español (México)
        /// Culture.GetNativeName("es"); // español
        /// Culture.GetNativeName("en-GB"); // english (United Kingdom)
        /// Culture.GetNativeName("pt-PT"); // português
        /// </summary>
        /// <param name="language"></param>
        /// <returns></returns>
        public static string GetNativeName(string language)
        {
            // An unknown name throws CultureNotFoundException, which is not caught here.
            string result = System.Globalization.CultureInfo.GetCultureInfo(language).NativeName;
            return String.FirstLetterToUpper(result);
        }

        public static string GetMonthName(int index, string language)
        {
            // Passing false ignores the user's overridden regional settings, so names come from
            // the culture's defaults.
            System.Globalization.DateTimeFormatInfo dateTimeFormatInfo = new CultureInfo(GetFullCode(language), false).DateTimeFormat;
            // The month index is 1-based (1 to 13), while DayNames below is 0-based with 0 for
            // Sunday.
            string result = dateTimeFormatInfo.GetMonthName(index);
            return String.FirstLetterToUpper(result);
        }


        public static string GetDayName(int index, string language)
        {
            System.Globalization.DateTimeFormatInfo dateTimeFormatInfo = new CultureInfo(GetFullCode(language), false).DateTimeFormat;
            string result = dateTimeFormatInfo.DayNames[index];
            return String.FirstLetterToUpper(result);
        }
        
        /// <summary>
        /// Restituisce il codice completo di lingua per alcune lingue tra le 186 per le quali esistono 
        /// impostazioni standardizzate; bisogna tutte aggiungere se necessario...
        /// </summary>
        /// <param name="language">esempio: "en", "es", "ja", "pt", ...</param>
        /// <returns>esempio: "en-GB", "es-ES" , "ja-JP", "pt-PT", ...</returns>
        private static string GetFullCode(string language)
        { 
        	string result="";
            // Only the listed two-letter codes gain a region. Any other value, such as "es-MX",
            // passes through unchanged.
            switch(language)
            {
                case "en":
                    result="en-GB";
                    break;

                case "es":
                    result="es-ES";
                    break;
                case "de":
                    result = "de-DE";
                     break;
                case "fr":
                    result = "fr-FR";
                    break;
                case "it":
                    result = "it-IT";
                    break;
                case "ja":
                    result = "ja-JP";
                    break;
                case "pt":
                    result = "pt-PT";
                    break;
                case "ru":
                    result ="ru-RU";
                    break;
                default:
                    result = language;
                    break;
            }
            return result;
        }
    }
}
