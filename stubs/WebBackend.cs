// Stand-in for the web backend that DataBridge's HTTP interfaces point at, a server that can't be had:
// an HttpListener on the address of an interface's Url that answers every request with JSON made from
// what it received (the path and the body, sent back).
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Stubs
{
    public class WebBackend
    {
        readonly HttpListener listener = new HttpListener();

        /// <summary>Listens on the scheme, host and port of url, e.g. an INTF's Url.</summary>
        public WebBackend(string url)
        {
            listener.Prefixes.Add(new Uri(url).GetLeftPart(UriPartial.Authority) + "/");
            listener.Start();
            Task.Run(Serve);
        }

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                var answer = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { code = "200", path = context.Request.Url.AbsolutePath, received = body }));
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        public void Stop() => listener.Close();
    }
}
