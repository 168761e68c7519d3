using System.Collections.Generic;
using System.IO;
using System.Threading;
using SKYPE4COMLib;
using Xunit;
using ZaldaVel.Utility;

namespace ZaldaVel.Tests
{
    public class SearchTests
    {
        static IndexingService Service(string name)
        {
            // Each test keeps its own index folder, so counts from one test never show up in
            // another.
            return new IndexingService(Path.Combine(Hosts.Folder, name));
        }

        [Fact]
        public void AnAddedMessageIsFoundAndAnUnparsableQueryFindsNothing()
        {
            IndexingService service = Service("search");
            Chat chat = Hosts.Skype().Chats[0];
            service.AddNewMessage(new SearchResult(chat.Messages[0]));

            // Messages are indexed in the background, so the search is polled.
            Assert.True(Hosts.WaitFor(() => service.SearchFor("ship").Length == 1));
            SearchResult found = new SearchResult(service.SearchFor("ship")[0]);
            // The format is sender, " in ", topic, a colon, a blank line, then the body.
            Assert.Equal("Bob Brown in Release plans:\r\n\r\nShall we ship on Friday?", found.ToString());
            Assert.Equal(chat.Name, found.ChatName);
            // An unparsable query returns an empty result instead of throwing.
            Assert.Empty(service.SearchFor("("));
            service.Close();
        }

        [Fact]
        public void ReindexTakesEveryChatOfTheHistoryAndReportsProgress()
        {
            IndexingService service = Service("reindex");
            List<string> events = new List<string>();
            service.IndexingStarted += delegate(int chatCount) { events.Add("started " + chatCount); };
            service.IndexingProgress += delegate { events.Add("progress"); };
            service.IndexingFinished += delegate { events.Add("finished"); };
            // The service's own first merge of the index runs as it starts.
            Thread.Sleep(1000);

            service.ReindexAllMessagesInSkypeHistory();

            // The sample history holds two chats: one progress event per chat, between started and
            // finished.
            Assert.Equal(new[] { "started 2", "progress", "progress", "finished" }, events);
            Assert.Single(service.SearchFor("lunch"));
            Assert.Single(service.SearchFor("ship"));
            // A chat with no topic is shown as "Unnamed chat".
            Assert.Equal("Unnamed chat", new SearchResult(service.SearchFor("lunch")[0]).ChatTopic);
            service.Close();
        }

        [Fact]
        public void AFailedReindexLetsNewMessagesBeIndexedAgain()
        {
            IndexingService service = Service("failed-reindex");
            // A handler that throws stands for a failed reindex; the exception passes out of
            // ReindexAllMessagesInSkypeHistory.
            service.IndexingProgress += delegate { throw new IOException("disk full"); };
            // The service's own first merge of the index runs as it starts.
            Thread.Sleep(1000);

            Assert.Throws<IOException>(() => service.ReindexAllMessagesInSkypeHistory());
            // The flag must be cleared after the failure, or later messages would not be indexed.
            Assert.False(service.IsReindexInProgress);
            service.AddNewMessage(new SearchResult(Hosts.Skype().Chats[1].Messages[0]));
            Assert.True(Hosts.WaitFor(() => service.SearchFor("lunch").Length == 1));
            service.Close();
        }
    }
}
