// Stand-in for the chat logger web service and its URI fetcher, which can't be had here.
// One SOAP 1.1 server on 127.0.0.1: the logger at /CyviVioLogger.asmx, the fetcher at
// /CyviVioUriFetcher.asmx, and each chat's log at /chat/<name>. It keeps what it is sent in
// memory and prints one line for each call.
// Start: mono LoggerService.exe PORT
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;

namespace LoggerService
{
    public class LoggerServer
    {
        public const string LoggerPath = "/CyviVioLogger.asmx";
        public const string FetcherPath = "/CyviVioUriFetcher.asmx";
        const string Ns = "http://tempuri.org/";

        readonly HttpListener _listener = new HttpListener();
        readonly TextWriter _output;
        readonly Dictionary<string, List<string>> _chats = new Dictionary<string, List<string>>();

        public static void Main(string[] args)
        {
            new LoggerServer(int.Parse(args[0]), Console.Out);
            Console.WriteLine("Listening on http://127.0.0.1:" + args[0] + "/");
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        /// <summary>
        /// Starts serving on 127.0.0.1:port; each call's line goes to output.
        /// </summary>
        public LoggerServer(int port, TextWriter output)
        {
            _output = output;
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            _listener.BeginGetContext(OnRequest, null);
        }

        void OnRequest(IAsyncResult result)
        {
            HttpListenerContext context = _listener.EndGetContext(result);
            _listener.BeginGetContext(OnRequest, null);
            lock (_chats)
            {
                Answer(context);
            }
        }

        void Answer(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            string body;
            int status = 200;
            if (context.Request.HttpMethod == "GET" && path.StartsWith("/chat/"))
            {
                List<string> log;
                _chats.TryGetValue(Uri.UnescapeDataString(path.Substring(6)), out log);
                body = log == null ? "" : string.Join("\n", log);
                Reply(context, status, "text/plain; charset=utf-8", body);
                return;
            }
            if (path != LoggerPath && path != FetcherPath)
            {
                Reply(context, 404, "text/plain", "Not found");
                return;
            }
            XmlDocument request = new XmlDocument();
            request.Load(context.Request.InputStream);
            XmlElement call = (XmlElement)request.GetElementsByTagName("Body", "http://schemas.xmlsoap.org/soap/envelope/")[0].FirstChild;
            string operation = call.LocalName;
            string chatName = Text(call, "ChatName") ?? Text(call, "chatName");
            string response = null;
            if (path == LoggerPath && operation == "AddNewMessage")
            {
                Log(chatName, Text(call, "Sender") + ": " + Text(call, "Body"));
                _output.WriteLine("AddNewMessage chat={0} sender={1} body={2}", chatName, Text(call, "Sender"), Text(call, "Body"));
                response = "";
            }
            else if (path == LoggerPath && operation == "SetChatParameters")
            {
                Log(chatName, "Topic: " + Text(call, "Topic"));
                _output.WriteLine("SetChatParameters chat={0} topic={1}", chatName, Text(call, "Topic"));
                response = "";
            }
            else if (path == LoggerPath && operation == "GetChatUri")
            {
                response = Result(operation, "http://" + context.Request.Url.Authority + "/chat/" + Uri.EscapeDataString(chatName));
                _output.WriteLine("GetChatUri chat={0}", chatName);
            }
            else if (path == FetcherPath && operation == "GetSkymemWebServiceUri")
            {
                response = Result(operation, "http://" + context.Request.Url.Authority + LoggerPath);
                _output.WriteLine("GetSkymemWebServiceUri");
            }
            if (response == null)
            {
                status = 500;
                body = "<soap:Fault><faultcode>soap:Client</faultcode><faultstring>Unknown operation "
                    + SecurityElement.Escape(operation) + "</faultstring></soap:Fault>";
            }
            else
            {
                body = "<" + operation + "Response xmlns=\"" + Ns + "\">" + response + "</" + operation + "Response>";
            }
            _output.Flush();
            Reply(context, status, "text/xml; charset=utf-8", "<?xml version=\"1.0\" encoding=\"utf-8\"?>"
                + "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" + body + "</soap:Body></soap:Envelope>");
        }

        static string Text(XmlElement call, string name)
        {
            XmlNodeList nodes = call.GetElementsByTagName(name, Ns);
            return nodes.Count == 0 ? null : nodes[0].InnerText;
        }

        static string Result(string operation, string value)
        {
            return "<" + operation + "Result>" + SecurityElement.Escape(value) + "</" + operation + "Result>";
        }

        void Log(string chatName, string line)
        {
            if (!_chats.ContainsKey(chatName))
            {
                _chats[chatName] = new List<string>();
            }
            _chats[chatName].Add(line);
        }

        static void Reply(HttpListenerContext context, int status, string contentType, string body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
