using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using LoggerService;
using SKYPE4COMLib;
using Xunit;

// The stand-ins keep one state for the whole run, as the hosts they stand for do.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZaldaVel.Tests
{
    /// <summary>
    /// Starts the stand-ins: the Skype API on a copy of its sample data, and the logger web service on a free port.
    /// </summary>
    static class Hosts
    {
        /// <summary>
        /// A fresh folder per run, so two runs never share data files or indexes.
        /// </summary>
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "zaldavel-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly string SkypeData = Path.Combine(Folder, "SkypeData.xml");
        public static readonly string SentMessages = Path.Combine(Folder, "SentMessages.txt");
        static readonly StringWriter LoggerOutput = new StringWriter();
        /// <summary>
        /// Logged locks this same writer, which is the lock the synchronized wrapper takes, so a
        /// read never sees half a write from the server's threads.
        /// </summary>
        static readonly TextWriter LoggerWriter = TextWriter.Synchronized(LoggerOutput);
        static string _loggerBase;

        static Hosts()
        {
            Directory.CreateDirectory(Folder);
            // Tests append messages to the data, so they work on a copy and the sample beside the
            // binaries stays unchanged.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SkypeData.xml"), SkypeData);
            // Set in the static constructor, so it is in place before the first Skype() is
            // created.
            Environment.SetEnvironmentVariable("SKYPE4COM_DATA", SkypeData);
        }

        public static Skype Skype()
        {
            return new Skype();
        }

        public static User Friend(string handle)
        {
            foreach (User user in Skype().Friends)
            {
                if (user.Handle == handle)
                {
                    return user;
                }
            }
            // No friend with that handle throws rather than returning null.
            throw new ArgumentException(handle);
        }

        /// <summary>
        /// The base URL of the logger stand-in, started at the first call.
        /// </summary>
        public static string Logger
        {
            get
            {
                if (_loggerBase == null)
                {
                    // Port 0 lets the system pick a free port; the probe is stopped to release it
                    // for the server.
                    TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                    probe.Start();
                    int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                    probe.Stop();
                    new LoggerServer(port, LoggerWriter);
                    _loggerBase = "http://127.0.0.1:" + port;
                }
                return _loggerBase;
            }
        }

        public static string LoggerUrl { get { return Logger + LoggerServer.LoggerPath; } }
        public static string FetcherUrl { get { return Logger + LoggerServer.FetcherPath; } }

        public static string Logged
        {
            get { lock (LoggerWriter) { return LoggerOutput.ToString(); } }
        }

        public static string Sent
        {
            // Empty until the first message is sent, because the file does not exist before then.
            get { return File.Exists(SentMessages) ? File.ReadAllText(SentMessages) : ""; }
        }

        /// <summary>
        /// Polls up to 100 times at 100 ms, about 10 s in all, then checks once more so a timeout
        /// returns false.
        /// </summary>
        public static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            return condition();
        }
    }
}
