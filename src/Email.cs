/*
 * Builds an email in a lazily created MailMessage, exposes its address lists as
 * semicolon-separated strings, and sends it over SMTP. Every property and AddFile goes through Ms,
 * which creates the message on first use. Send applies the chosen encoding and sends. It records
 * any exception text in ErrorMessage instead of throwing. Unless asked to keep it, it then
 * disposes the message through Close, so later use starts a new one. LoadXml fills server,
 * credentials, encoding and message fields from an XML file, skipping settings read as empty.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using System.Net.Mail;

namespace ZalvoTo.Libreria
{
    /// <summary>
    /// Classe che rappresenta una email
    /// </summary>
    [CLSCompliant(true)]
    public class Email
    {
        /// <summary>
        /// Used both to split the strings given to To, Cc and Bcc and to replace commas in the
        /// strings they return.
        /// </summary>
        private const char LIST_DELIMITER = ';';

        /// <summary>
        /// Null until Ms is first read, and again after Close.
        /// </summary>
        private MailMessage _ms;
        /// <summary>
        /// Applied to the body only inside Send; null leaves the message's own body encoding.
        /// </summary>
        private Encoding _encoding;

        public string Host;
        public string Username;
        public string Password;

        /// <summary>
        /// Reset to empty at the start of each Send; after a failure it holds the whole exception
        /// text.
        /// </summary>
        private string _errorMsg;

        /// <summary>
        /// ctor
        /// </summary>
        public Email()
        {
            _ms = null;
            _encoding = null;
            _errorMsg = "";
        }

        /// <summary>
        /// Ritorna l'ultimo messaggio di errore (vuoto in caso di successo)
        /// </summary>
        public string ErrorMessage { get { return _errorMsg; } }

        /// <summary>
        /// Reading any property after Close creates a new, empty message here.
        /// </summary>
        protected MailMessage Ms { get { if (_ms == null) _ms = new MailMessage(); return _ms; } }

        private string _getAddresses(MailAddressCollection mac)
        {
            // A comma-separated list becomes semicolon-separated, matching what the setter splits
            // on.
            return mac.ToString().Replace(',', Email.LIST_DELIMITER);
        }

        private void _setAddresses(MailAddressCollection mac, string value)
        {
            string[] list = value.Split(new char[] { Email.LIST_DELIMITER }, StringSplitOptions.RemoveEmptyEntries);
            mac.Clear();
            foreach (string item in list)
            {
                mac.Add(new MailAddress(item));
            }
        }

        #region Proprietà

        public string From
        {
            // A new message has no sender, so set From before reading it.
            get { return Ms.From.Address; }
            set { Ms.From = new MailAddress(value); }
        }
        
        public string To
        {
            get { return _getAddresses(Ms.To); }
            // Null is treated as empty and clears the recipients.
            set { _setAddresses(Ms.To, value ?? ""); }
        }

        public string Cc
        {
            get { return _getAddresses(Ms.CC); }
            set { _setAddresses(Ms.CC, value ?? ""); }
        }

        public string Bcc
        {
            get { return _getAddresses(Ms.Bcc); }
            set { _setAddresses(Ms.Bcc, value ?? ""); }
        }

        private MailAddressCollection CC
        {
            get { return Ms.CC; }
        }

        private MailAddressCollection BCC
        {
            get { return Ms.Bcc; }
        }

        public string Body
        {
            get { return Ms.Body; }
            set { Ms.Body = value; }
        }

        public string AppendToBody(string value)
        {
            // With IsHtml set, each Environment.NewLine becomes "<br />"; on Windows "a\r\nb" is
            // appended as "a<br />b". Text appended before IsHtml was set is not converted.
            if (IsHtml && value != null) value = value.Replace(Environment.NewLine, "<br />");
            Body += value;
            return Body;
        }

        public string Subject
        {
            get { return Ms.Subject; }
            set { Ms.Subject = value; }
        }

        public bool IsHtml
        {
            get { return Ms.IsBodyHtml; }
            set { Ms.IsBodyHtml = value; }
        }

        /// <summary>
        /// Ritorna/imposta la pagina del codice dell'email
        /// </summary>
        public Encoding Encoding
        {
            get { return _encoding; }
            set { _encoding = value; }
        }
        #endregion

        public void AddFile(string filepath)
        {
            Ms.Attachments.Add(new Attachment(filepath));
        }

        public void AddFile(Stream filestream, string filename)
        {
            // The attachment reads from the stream when the message is sent, so leave the stream
            // open until then.
            Ms.Attachments.Add(new Attachment(filestream, filename));
        }

        /// <summary>
        /// Invia l'email
        /// </summary>
        /// <returns>TRUE = invio riuscito; FALSE = l'invio non è riuscito</returns>
        public bool Send(bool dontcloseit = false)
        {
            bool success = false;
            SmtpClient sc = null;

            try
            {
                _errorMsg = "";
                sc = new SmtpClient(Host);
                // Credentials are set only for a non-empty Username; otherwise the client keeps
                // its defaults.
                if (!string.IsNullOrEmpty(Username))
                {
                    sc.UseDefaultCredentials = false;
                    sc.Credentials = new NetworkCredential(Username, Password);
                }
                // Set here rather than in the Encoding setter, so a change takes effect on the
                // next Send.
                if (_encoding != null) Ms.BodyEncoding = _encoding;
                sc.Send(Ms);
                success = true;
            }
            catch (SmtpException ex)
            {
                _errorMsg = ex.ToString();
                success = false;
            }
            catch (Exception ex)
            {
                _errorMsg = ex.ToString();
                success = false;
            }
            finally
            {
                if (sc != null) sc.Dispose();
                // Pass true to keep the message for another Send. Otherwise it is disposed here,
                // even after a failure, and the next use starts a new one.
                if (!dontcloseit) Close();
            }
            return success;
        }


        public void Close()
        {
            // A second call finds _ms null and does nothing.
            if (_ms != null) _ms.Dispose();
            _ms = null;
        }

        public void LoadXml(string filepath)
        {
            SimpleXml.Reader xml = new SimpleXml.Reader(filepath);
            IsHtml = xml.Get("html", false);
            
            // SMTP server
            string host = xml.Get("host", "127.0.0.1");
            // A value overwrites a setting only when it is non-empty, so earlier settings survive
            // blank entries.
            if (host != "") Host = host;
            string username = xml.Get("username", "");
            if (username != "") Username = username;
            string password = xml.Get("password", "");
            if (password != "") Password = password;

            // encoding
            string encoding = xml.Get("encoding", "utf8").ToLower();
            // Matched after ToLower, so "UTF8" works. Any other name, such as "latin1", leaves
            // Encoding unchanged.
            if (encoding == "ascii") Encoding = System.Text.Encoding.ASCII;
            else if (encoding == "unicode") Encoding = System.Text.Encoding.Unicode;
            else if (encoding == "utf8") Encoding = System.Text.Encoding.UTF8;
            else if (encoding == "utf7") Encoding = System.Text.Encoding.UTF7;

            // mail
            string from = xml.Get("from", "");
            if (from != "") From = from;
            string to = xml.Get("to", "");
            // To and Cc go through their setters, so semicolon lists are split there. No Bcc value
            // is read.
            if (to != "") To = to;
            string cc = xml.Get("cc", "");
            if (cc != "") Cc = cc;
            string subject = xml.Get("subject", "");
            if (subject != "") Subject = subject;
            string body = xml.Get("body", "");
            if (body != "") Body = body;
        }
    }
}
