/*
 * Tests HttpWeb against a small HttpListener server and a silent raw TCP listener. WebServer is
 * shared by the class through xUnit's IClassFixture. It answers on a background thread with
 * "method path user-agent body" and copies the X-UserApiKey request header into the X-Echo
 * response header, so each test can see exactly what HttpWeb sent. The tests cover headers, form
 * encoding, posting, error statuses returned as values, connection reuse and thrown WebExceptions.
 */
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace ZalvoTo.Libreria.Tests
{
    /// <summary>
    /// A web server on 127.0.0.1: /ok echoes the request, /missing is 404, /broken is 500.
    /// </summary>
    public sealed class WebServer : System.IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        public readonly string Url;

        public WebServer()
        {
            // Port 0 yields a free port. The probe is released before HttpListener claims the same
            // port through its prefix.
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            // A background thread, so the fixture never keeps the test process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext c;
                // GetContext throws once Dispose closes the listener, and that is what ends this
                // loop.
                try { c = _listener.GetContext(); } catch { return; }
                // The body is read in full before answering, so posted data shows up in the echo.
                string body = new StreamReader(c.Request.InputStream, Encoding.UTF8).ReadToEnd();
                string path = c.Request.Url.AbsolutePath;
                c.Response.StatusCode = path == "/missing" ? 404 : path == "/broken" ? 500 : 200;
                // An absent request header is echoed as "", so X-Echo is present in every
                // response.
                c.Response.AddHeader("X-Echo", c.Request.Headers["X-UserApiKey"] ?? "");
                // A GET of /ok with agent "prova/1" and no body answers "GET /ok prova/1 ", with a
                // trailing space.
                byte[] answer = Encoding.UTF8.GetBytes(c.Request.HttpMethod + " " + path + " " + c.Request.UserAgent + " " + body);
                c.Response.OutputStream.Write(answer, 0, answer.Length);
                c.Response.Close();
            }
        }

        public void Dispose() { _listener.Close(); }
    }

    public class HttpWebTests : IClassFixture<WebServer>
    {
        private readonly string _url;

        public HttpWebTests(WebServer server) { _url = server.Url; }

        [Fact]
        public void GetWithHeaders()
        {
            var header = new HttpWeb.Header("User-Agent", "prova/1");
            // Setting UserApiKey twice keeps only the last value under "X-UserApiKey". The
            // lower-case lookup below returns null, so Header.Get matches names by exact case.
            header.UserApiKey = "k1";
            header.UserApiKey = "k2";
            Assert.Equal("k2", header.Get("X-UserApiKey"));
            Assert.Null(header.Get("x-userapikey"));
            string response;
            HttpWeb.Header responseHeader;
            Assert.Equal(HttpStatusCode.OK, HttpWeb.GetResponse(out response, out responseHeader, _url + "ok", header));
            Assert.Equal("GET /ok prova/1 ", response);
            Assert.Equal("k2", responseHeader.Get("X-Echo"));
            // With no Header given, requests go out with the user agent "ZalvoTo.com".
            Assert.Equal(HttpStatusCode.OK, HttpWeb.GetResponse(out response, _url + "ok"));
            Assert.Equal("GET /ok ZalvoTo.com ", response);
        }

        [Fact]
        public void PostFormData()
        {
            var data = new HttpWeb.NameValueCollection("a", 1);
            data.Add("b", "x y&è");
            // Going by the expected Content, a pair is dropped when its value equals the third
            // argument (null and null, 5 and 5). "" against "-" is kept, an empty Add adds
            // nothing, and "f=raw" goes in as written. Values are form-encoded: a space becomes
            // "+", "&" becomes "%26" and "è" becomes its UTF-8 bytes "%C3%A8".
            data.Add("c", null, null);
            data.Add("d", 5, 5);
            data.Add("e", "", "-");
            data.Add("");
            data.Add("f=raw");
            Assert.Equal("a=1&b=x+y%26%C3%A8&e=&f=raw", data.Content);
            string response;
            Assert.Equal(HttpStatusCode.OK, HttpWeb.GetResponseByPosting(out response, _url + "ok", data, Encoding.UTF8));
            Assert.Equal("POST /ok ZalvoTo.com " + data.Content, response);
            Assert.Equal(HttpStatusCode.OK, HttpWeb.GetResponseByPosting(out response, _url + "ok", "z=è", Encoding.UTF8, new HttpWeb.Header("X-UserApiKey", "k")));
            Assert.Equal("POST /ok ZalvoTo.com z=è", response);
            // Each call closes its response, so the keep-alive connections come free at once.
            Assert.True(Task.Run(() =>
            {
                // Nine requests must finish within ten seconds. Wait's timeout turns a hang into a
                // failed assert rather than a stuck run.
                for (int i = 0; i < 3; i++)
                {
                    Assert.Equal(HttpStatusCode.OK, HttpWeb.SendDataByPosting(_url + "ok", data));
                    Assert.Equal(HttpStatusCode.OK, HttpWeb.GetResponse(out response, _url + "ok"));
                    Assert.Equal(HttpStatusCode.OK, HttpWeb.GetResponseByPosting(out response, _url + "ok", data));
                }
            }).Wait(10000));
            // This overload returns the live response, which the caller must dispose. Its Header
            // replaces the default user agent.
            using (HttpWebResponse r = HttpWeb.GetResponseByPosting(_url + "ok", data, new HttpWeb.Header("User-Agent", "altro")))
                Assert.Equal("POST /ok altro " + data.Content, new StreamReader(r.GetResponseStream()).ReadToEnd());
        }

        [Fact]
        public void ErrorStatusesComeBackAsStatuses()
        {
            string response;
            // A 404 still fills response with the body the server sent.
            Assert.Equal(HttpStatusCode.NotFound, HttpWeb.GetResponse(out response, _url + "missing"));
            Assert.Equal("GET /missing ZalvoTo.com ", response);
            HttpWeb.Header responseHeader;
            Assert.Equal(HttpStatusCode.InternalServerError, HttpWeb.GetResponse(out response, out responseHeader, _url + "broken", new HttpWeb.Header()));
            // X-Echo is "" because the request carried no X-UserApiKey header.
            Assert.Equal("", responseHeader.Get("X-Echo"));
            Assert.Equal(HttpStatusCode.NotFound, HttpWeb.GetResponseByPosting(out response, _url + "missing", "a=1"));
            Assert.Equal(HttpStatusCode.InternalServerError, HttpWeb.SendDataByPosting(_url + "broken", "a=1"));
            // The overload that returns the HttpWebResponse lets the WebException for a 404
            // escape, unlike the overloads that fill an out string.
            Assert.Throws<WebException>(() => HttpWeb.GetResponse(_url + "missing", new HttpWeb.Header()));
            Assert.True(HttpWeb.UrlExists(_url + "ok"));
            Assert.False(HttpWeb.UrlExists(_url + "missing"));
            // Nothing normally listens on loopback port 1, so the connection is refused and
            // UrlExists gives false.
            Assert.False(HttpWeb.UrlExists("http://127.0.0.1:1/"));

            // A server that reads the post and closes with no answer: the WebException goes on.
            var silent = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/";
            new Thread(() =>
            {
                try
                {
                    while (true)
                        using (var client = silent.AcceptTcpClient())
                        {
                            var read = new StringBuilder();
                            var buffer = new byte[4096];
                            int n;
                            // Reads until the posted body "a=1" has arrived, then disposes the
                            // client, closing the connection with no reply.
                            while (!read.ToString().EndsWith("a=1") && (n = client.GetStream().Read(buffer, 0, buffer.Length)) > 0)
                                read.Append(Encoding.ASCII.GetString(buffer, 0, n));
                        }
                }
                catch { }
            }) { IsBackground = true }.Start();
            Assert.Throws<WebException>(() => HttpWeb.GetResponseByPosting(out response, url, "a=1"));
            Assert.Throws<WebException>(() => HttpWeb.SendDataByPosting(url, "a=1"));
            silent.Stop();
        }

        [Fact]
        public void InternetConnectionStateFollowsTheInterfaces()
        {
            // The result follows the machine's network interfaces, which Link.Up and Link.Down
            // switch. The finally block brings the link down even after a failure, so later tests
            // start disconnected.
            Assert.False(HttpWeb.IsInternetConnected());
            Link.Up();
            try
            {
                Assert.True(HttpWeb.IsInternetConnected());
            }
            finally
            {
                Link.Down();
            }
            Assert.False(HttpWeb.IsInternetConnected());
        }
    }
}
