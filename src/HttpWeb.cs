using System;
using System.Web;
using System.Net;
using System.IO;
using System.Text;

namespace ZalvoTo.Libreria
{
    /// <summary>
    /// The nested HttpStatusCode class below hides System.Net.HttpStatusCode inside HttpWeb. That
    /// is why every method that returns the enum spells out the full System.Net name.
    /// </summary>
    [CLSCompliant(true)]
    public class HttpWeb
    {
        /// <summary>
        /// The possible states of an Internet connection.
        /// </summary>
        [Flags]
        enum ConnectionStates
        {
            /// <summary>
            /// These are bit flags, so a connection state can combine several of them with |.
            /// </summary>
            Modem = 1,
            LAN = 2,
            Proxy = 4,
            RasInstalled = 16,
            Offline = 32,
            Configured = 64
        }

        /// <summary>
        /// Retourne TRUE dans le cas où le PC est connecté à Internet.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("wininet.dll", SetLastError = true)]
        private extern static bool InternetGetConnectedState(out int lpdwFlags, int dwReserved);

        public class Header
        {
            private WebHeaderCollection _whcs;

            public string UserAgent;

            /// <summary>
            /// Créé une entête.
            /// </summary>
            public Header()
            {
                _whcs = new WebHeaderCollection();
                // Every new header starts with this user agent. Adding a "user-agent" pair
                // replaces it.
                UserAgent = "ZalvoTo.com";
            }

            /// <summary>
            /// Créé une entête et ajoute une paire d'attributs.
            /// </summary>
            public Header(string name, object value)
                :this()
            {
                Add(name, value);
            }

            /// <summary>
            /// Créé une entête sur la base d'un objet prorrogé de WebHeaderCollection.
            /// </summary>
            public Header(WebHeaderCollection headers)
                : this()
            {
                // The headers are copied one by one through Add. A User-Agent entry therefore ends
                // up in the UserAgent field, not in the collection.
                for (int i = 0; i < headers.Count; i++)
                {
                    this.Add(headers.Keys[i], headers[i]);
                }
            }

            public int Count
            {
                get { return _whcs.Count; }
            }

            public WebHeaderCollection GetCollection
            {
                get { return _whcs; }
            }

            public void Add(string name, object value)
            {
                string val = Convert.ToString(value);

                // The name check ignores case. HttpWebRequest rejects User-Agent inside its
                // Headers collection because it is a restricted header, so the value is kept apart
                // and set through the UserAgent property instead.
                if (name.ToLower() != "user-agent")
                {
                    _whcs.Add(name, val);
                }
                else
                {
                    UserAgent = val;
                }
            }

            public string Get(string key)
            {
                string retVal = null;

                // The match is case-sensitive and the first one found wins. The result is null
                // when the key is absent.
                foreach (string k in _whcs.AllKeys)
                {
                    if (k == key)
                    {
                        retVal = _whcs[k];
                        break;
                    }
                }

                return retVal;
            }

            public string UserApiKey
            {
                get { return Get("X-UserApiKey"); }
                set 
                {
                    bool exists = false;
                    // This lookup ignores case, unlike Get. An existing entry is overwritten in
                    // place, because WebHeaderCollection.Add on an existing name would join a
                    // second value to it instead of replacing it.
                    foreach (string k in _whcs.AllKeys)
                    {
                        if (k.ToLower() == "X-UserApiKey".ToLower())
                        {
                            _whcs[k] = value;
                            exists = true;
                            break;
                        }
                    }

                    if (!exists)
                    {
                        Add("X-UserApiKey", value);
                    }
                }
            }
        }

        public class NameValueCollection
        {
            private string _content;

            /// <summary>
            /// Créé un objet vide.
            /// </summary>
            public NameValueCollection()
            {
                _content = "";
            }

            /// <summary>
            /// Créé un objet ajoutant une première paire de valeurs.
            /// </summary>
            public NameValueCollection(string name, object value)
                : this()
            {
                Add(name, value);
            }

            /// <summary>
            /// Retourne la liste de paires de valeurs.
            /// </summary>
            public string Content
            {
                get { return _content; }
            }

            /// <summary>
            /// Ajoute une paire de valeurs.
            /// </summary>
            public void Add(string name, object value)
            {
                if (_content != "")
                {
                    _content += "&";
                }

                // Only the value goes through String.UrlEncode; the name is inserted as given. For
                // example, Add("a", 1) followed by Add("b", "x") gives "a=1&b=x".
                _content += name + "=" + String.UrlEncode(Convert.ToString(value));
            }

            /// <summary>
            /// Ajoute une paire de valeurs si elle n'est pas vide et différente d'un valeur.
            /// </summary>
            public void Add(string name, object value, object ifNotEqualTo)
            {
                // A non-null value is compared with Equals. A null value is compared by reference,
                // so null is skipped when ifNotEqualTo is also null.
                if (value != null)
                {
                    if (!(value.Equals(ifNotEqualTo)))
                    {
                        Add(name, value);
                    }
                }
                else
                {
                    if (!(value == ifNotEqualTo))
                    {
                        Add(name, value);
                    }
                }
            }

            /// <summary>
            /// Ajoute une liste de paires de valeurs.
            /// </summary>
            public void Add(string valuelist)
            {
                // The list is appended as raw, already-encoded text. An empty list is ignored so
                // that no stray "&" is left behind.
                if (valuelist != "")
                {
                    if (_content != "")
                    {
                        _content += "&";
                    }

                    _content += valuelist;
                }
            }

        }

        /// <summary>
        /// Contient les codes du protocole réseau Hyper-Text Transfer Protocol (HTTP).
        /// </summary>
        public static class HttpStatusCode
        {
            /// <summary>
            /// Requète valide dont le résultat est disponible.
            /// </summary>
            public const int Ok = 200;

            /// <summary>
            /// Requète dirigée vers une ressource qui n'est pas disponible ou qui n'existe pas.
            /// </summary>
            public const int NotFound = 404;

            /// <summary>
            /// Requète valide transférée vers une autre ressource.
            /// </summary>
            public const int Redirect = 302;

            /// <summary>
            /// Requète non autorisée.
            /// </summary>
            public const int Unauthorized = 401;

            /// <summary>
            /// Requète interdite.
            /// </summary>
            public const int Forbidden = 403;

            /// <summary>
            /// Requète largement non traitée d'un client.
            /// </summary>
            public const int RequestTimeout = 408;

            /// <summary>
            /// Indépendamment du problème venant du serveur.
            /// </summary>
            public const int InternalServerError = 500;
        }

        /// <summary>
        /// Retourne TRUE si une URL est valide, sinon FALSE.
        /// </summary>
        public static bool UrlExists(string url)
        {
            bool b = false;

            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                // HEAD asks only for the status and headers, with no body. Any exception,
                // including the one GetResponse throws for a 404 or other error status, leaves the
                // result false.
                request.Method = "HEAD";
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    // Only an exact 200 counts. A redirect that is not followed, or a 204, returns
                    // false.
                    b = response.StatusCode == System.Net.HttpStatusCode.OK;
                }
            }
            catch
            {
            }

            return b;
        }

        /// <summary>
        /// Envoie et chope le résultat d'une requète POST HTTP.
        /// </summary>
        public static HttpWebResponse GetResponseByPosting(string url, string data, Encoding encoding, HttpWeb.Header header)
        {
            HttpWebRequest WebReq = (HttpWebRequest)WebRequest.Create(url);

            // Assigning Headers replaces the whole collection of the request. It is done only when
            // the header holds entries.
            if (header.Count > 0)
            {
                WebReq.Headers = header.GetCollection;
            }

            // The user agent is applied separately because Header.Add never puts it in the
            // collection.
            if (string.IsNullOrEmpty(WebReq.UserAgent))
            {
                WebReq.UserAgent = header.UserAgent;
            }

            WebReq.Method = "POST";
            WebReq.ContentType = "application/x-www-form-urlencoded";

            // ContentLength must be the length of the encoded bytes, not the string length. With
            // UTF-8, "é" is one character but two bytes.
            byte[] reqBytes = encoding.GetBytes(data);
            WebReq.ContentLength = reqBytes.Length;
            // The body must be fully written and the stream closed before GetResponse is called.
            Stream requestStream = WebReq.GetRequestStream();
            requestStream.Write(reqBytes, 0, reqBytes.Length);
            requestStream.Close();

            HttpWebResponse WebResp = null;

            // GetResponse throws a WebException for 4xx and 5xx statuses. The response carried by
            // the exception is returned, so callers still see the status. When no response arrived
            // at all, for example when the server closed the connection, the exception goes on.
            try
            {
                WebResp = (HttpWebResponse)WebReq.GetResponse();
            }
            catch (WebException ex)
            {
                WebResp = (HttpWebResponse)ex.Response;
                if (WebResp == null) throw;
            }

            return WebResp;
        }

        /// <summary>
        /// Envoie et chope le résultat d'une requète POST HTTP.
        /// </summary>
        public static HttpWebResponse GetResponseByPosting(string url, string data)
        {
            return GetResponseByPosting(url, data, Encoding.Default, new Header());
        }

        /// <summary>
        /// Envoie et chope le résultat d'une requète POST HTTP.
        /// </summary>
        public static HttpWebResponse GetResponseByPosting(string url, NameValueCollection data)
        {
            return GetResponseByPosting(url, data.Content, Encoding.Default, new Header());
        }

        /// <summary>
        /// Envoie et chope le résultat d'une requète POST HTTP.
        /// </summary>
        public static HttpWebResponse GetResponseByPosting(string url, NameValueCollection data, Encoding encoding)
        {
            return GetResponseByPosting(url, data.Content, encoding, new Header());
        }

        /// <summary>
        /// Envoie et chope le résultat d'une requète POST HTTP.
        /// </summary>
        public static HttpWebResponse GetResponseByPosting(string url, NameValueCollection data, Header header)
        {
            return GetResponseByPosting(url, data.Content, Encoding.Default, header);
        }

        /// <summary>
        /// Envoie et chope le résultat d'une requète POST HTTP.
        /// </summary>
        public static System.Net.HttpStatusCode GetResponseByPosting(out string response, string url, string data, Encoding encoding, Header header)
        {
            // A WebException thrown while sending, for instance from GetRequestStream, reaches the
            // catch below. Error statuses already come back as a response from the inner overload.
            try
            {
                using (HttpWebResponse WebResp = GetResponseByPosting(url, data, encoding, header))
                {
                    StreamReader sr = new StreamReader(WebResp.GetResponseStream());
                    response = sr.ReadToEnd();

                    return WebResp.StatusCode;
                }
            }
            catch (WebException ex)
            {
                response = "";

                // With a server response, the status code is returned and the body stays empty.
                // Without one, the exception is rethrown.
                if (ex.Response != null)
                {
                    return ((HttpWebResponse)ex.Response).StatusCode;
                }

                throw ex;
            }
        }

        /// <summary>
        /// Envoie et chope le résultat d'une requète POST HTTP.
        /// </summary>
        public static System.Net.HttpStatusCode GetResponseByPosting(out string response, string url, string data, Header header)
        {
            return GetResponseByPosting(out response, url, data, Encoding.Default, header);
        }

        /// <summary>
        /// Envoie et chope le résultat d'une requète POST HTTP.
        /// </summary>
        public static System.Net.HttpStatusCode GetResponseByPosting(out string response, string url, string data)
        {
            return GetResponseByPosting(out response, url, data, Encoding.Default, new Header());
        }

        /// <summary>
        /// Envoie et chope le résultat d'une requète POST HTTP.
        /// </summary>
        public static System.Net.HttpStatusCode GetResponseByPosting(out string response, string url, NameValueCollection data, Encoding encoding)
        {
            return GetResponseByPosting(out response, url, data.Content, encoding, new Header());
        }

        /// <summary>
        /// Envoie et chope le résultat d'une requète POST HTTP.
        /// </summary>
        public static System.Net.HttpStatusCode GetResponseByPosting(out string response, string url, NameValueCollection data)
        {
            return GetResponseByPosting(out response, url, data.Content, Encoding.Default, new Header());
        }

        /// <summary>
        /// Récupère le code de statut du résultat d'une requète HTTP GET.
        /// </summary>
        public static System.Net.HttpStatusCode GetResponse(out string response, out Header responseHeader, string url, Header requestHeader)
        {
            try
            {
                using (HttpWebResponse WebResp = GetResponse(url, requestHeader))
                {
                    StreamReader sr = new StreamReader(WebResp.GetResponseStream());
                    response = sr.ReadToEnd();
                    responseHeader = new Header(WebResp.Headers);

                    return WebResp.StatusCode;
                }
            }
            catch (WebException ex)
            {
                response = "";

                if (ex.Response != null)
                {
                    HttpWebResponse WebResp = (HttpWebResponse)ex.Response;

                    // ProtocolError means the server answered with an error status. Its body is
                    // read as UTF-8 whatever charset the server declared.
                    if (ex.Status == WebExceptionStatus.ProtocolError)
                    {
                        using (StreamReader sr = new StreamReader(WebResp.GetResponseStream(), Encoding.UTF8))
                        {
                            response = sr.ReadToEnd();
                        }
                    }

                    responseHeader = new Header(WebResp.Headers);

                    return WebResp.StatusCode;
                }

                throw ex;
            }
        }

        /// <summary>
        /// Récupère le code de statut du résultat d'une requète HTTP GET.
        /// </summary>
        public static System.Net.HttpStatusCode GetResponse(out string response, string url, Header header)
        {
            try
            {
                using (HttpWebResponse WebResp = GetResponse(url, header))
                {
                    StreamReader sr = new StreamReader(WebResp.GetResponseStream());
                    response = sr.ReadToEnd();

                    return WebResp.StatusCode;
                }
            }
            catch (WebException ex)
            {
                response = "";

                if (ex.Response != null)
                {
                    HttpWebResponse WebResp = (HttpWebResponse)ex.Response;

                    if (ex.Status == WebExceptionStatus.ProtocolError)
                    {
                        using (StreamReader sr = new StreamReader(WebResp.GetResponseStream(), Encoding.UTF8))
                        {
                            response = sr.ReadToEnd();
                        }
                    }

                    return WebResp.StatusCode;
                }

                throw ex;
            }
        }

        /// <summary>
        /// Récupère le code de statut du résultat d'une requète HTTP GET.
        /// </summary>
        public static System.Net.HttpStatusCode GetResponse(out string response, string url)
        {
            Header header = new Header();
            return GetResponse(out response, url, header);
        }

        /// <summary>
        /// Retourne la résultat d'une requete GET HTTP.
        /// </summary>
        public static HttpWebResponse GetResponse(string url, Header header)
        {
            HttpWebRequest WebReq = (HttpWebRequest)WebRequest.Create(url);
            
            if (header.Count > 0)
            {
                WebReq.Headers = header.GetCollection;
            }

            if (string.IsNullOrEmpty(WebReq.UserAgent))
            {
                WebReq.UserAgent = header.UserAgent;
            }

            WebReq.Method = "GET";

            // Unlike the POST variant, this method lets a WebException for an error status
            // propagate. The string-returning overloads catch it.
            return (HttpWebResponse)WebReq.GetResponse();
        }

        /// <summary>
        /// Envoi les données à l'URL indiquée par une requète HTTP POST.
        /// </summary>
        public static System.Net.HttpStatusCode SendDataByPosting(string url, string data)
        {
            using (HttpWebResponse result = GetResponseByPosting(url, data))
                return result.StatusCode;
        }

        /// <summary>
        /// Envoi les données à l'URL indiquée par une requète HTTP POST.
        /// </summary>
        public static System.Net.HttpStatusCode SendDataByPosting(string url, NameValueCollection data)
        {
            return SendDataByPosting(url, data.Content);
        }

        /// <summary>
        /// Retourne TRUE si l'ordinateur est connecté à Internet.
        /// </summary>
        public static bool IsInternetConnected()
        {
            bool b = false;
            int desc;
            // The connection flags are discarded; only the boolean from wininet is returned. The
            // reserved argument must be 0.
            b = InternetGetConnectedState(out desc, 0);
            return b;
        }

    }
}
