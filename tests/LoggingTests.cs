using System.Collections.Generic;
using System.Linq;
using Xunit;
using ZaldaVel.CyviVioLoggerService;
using ZaldaVel.CyviVioUriFetcherService;

namespace ZaldaVel.Tests
{
    public class LoggingTests
    {
        static MessageQueue Queue(string loggerUrl, string fetcherUrl, CyviVioLogger logger, List<ConnectionStatus> statuses)
        {
            logger.Url = loggerUrl;
            MessageQueue queue = new MessageQueue(logger, new CyviVioUriFetcher { Url = fetcherUrl });
            // The event may be raised off the test thread, hence the lock on the list.
            queue.ServiceConnectionChanged += delegate(object sender, ConnectionStatus status) { lock (statuses) statuses.Add(status); };
            return queue;
        }

        static SkypeChatMessage Message(string body)
        {
            return new SkypeChatMessage { ChatName = "#logged", Sender = "amy", Body = body };
        }

        [Fact]
        public void ChatParametersAndMessagesReachTheLogger()
        {
            List<ConnectionStatus> statuses = new List<ConnectionStatus>();
            MessageQueue queue = Queue(Hosts.LoggerUrl, Hosts.FetcherUrl, new CyviVioLogger(), statuses);
            queue.AddNewMessage(new SkypeChatParameters { ChatName = "#logged", Topic = "Budget" });
            queue.AddNewMessage(Message("first line"));

            // Only the second message is waited for; the parameters are then checked at once,
            // which relies on items being logged in the order they were added.
            Assert.True(Hosts.WaitFor(() => Hosts.Logged.Contains("AddNewMessage chat=#logged sender=amy body=first line")));
            Assert.Contains("SetChatParameters chat=#logged topic=Budget", Hosts.Logged);
            Assert.True(Hosts.WaitFor(() => statuses.Contains(ConnectionStatus.Ok)));
            queue.Close();
        }

        [Fact]
        public void AWrongLoggerUrlIsMendedThroughTheFetcher()
        {
            List<ConnectionStatus> statuses = new List<ConnectionStatus>();
            CyviVioLogger logger = new CyviVioLogger();
            // The logger path is wrong but the fetcher is right, so the queue must learn the real
            // address and write it back into logger.Url.
            MessageQueue queue = Queue(Hosts.Logger + "/moved.asmx", Hosts.FetcherUrl, logger, statuses);
            queue.AddNewMessage(Message("sent while moving"));
            Assert.True(Hosts.WaitFor(() => Hosts.Logged.Contains("body=sent while moving")));
            Assert.Equal(Hosts.LoggerUrl, logger.Url);

            queue.AddNewMessage(Message("after the move"));
            Assert.True(Hosts.WaitFor(() => Hosts.Logged.Contains("body=after the move")));
            // Exactly one Ok over both messages: the wrong address must not report any failure
            // status.
            Assert.True(Hosts.WaitFor(() => statuses.SequenceEqual(new[] { ConnectionStatus.Ok })));
            queue.Close();
        }

        [Fact]
        public void BothUrlsWrongReportFetcherBad()
        {
            List<ConnectionStatus> statuses = new List<ConnectionStatus>();
            // With the fetcher wrong as well there is no way to recover, so FetcherBad is reported
            // and the message never reaches the log.
            MessageQueue queue = Queue(Hosts.Logger + "/moved.asmx", Hosts.Logger + "/gone.asmx", new CyviVioLogger(), statuses);
            queue.AddNewMessage(Message("nowhere to go"));

            Assert.True(Hosts.WaitFor(() => statuses.Contains(ConnectionStatus.FetcherBad)));
            Assert.DoesNotContain("nowhere to go", Hosts.Logged);
            queue.Close();
        }
    }
}
