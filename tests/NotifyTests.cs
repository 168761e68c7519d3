using System.Collections.Generic;
using Xunit;
using ZaldaVel.CyviVioLoggerService;
using ZaldaVel.CyviVioUriFetcherService;

namespace ZaldaVel.Tests
{
    public class NotifyTests
    {
        [Fact]
        public void OnAndOffTextsGoThroughSkypeUnlessPaused()
        {
            // Each {0} is replaced by the chat URI.
            MonitoringNotify notify = new MonitoringNotify(Hosts.Skype(), "on {0}", "off {0}");
            SkypeFriend cid = new SkypeFriend(Hosts.Friend("cid"));

            Assert.Equal(NotifyResponse.Ok, notify.Notify(cid, true, "http://chat/cid"));
            Assert.Equal(NotifyResponse.Ok, notify.Notify(cid, false, "http://chat/cid"));
            notify.StopNotifying();
            Assert.Equal(NotifyResponse.Paused, notify.Notify(cid, true, "http://chat/cid"));

            // Each sent line is handle, tab, text, newline. The file is shared for the whole run,
            // so the checks use Contains rather than Equal.
            Assert.Contains("cid\ton http://chat/cid\ncid\toff http://chat/cid\n", Hosts.Sent);
            // A third line for cid right after off would mean the paused call still sent
            // something.
            Assert.DoesNotContain("cid\ton http://chat/cid\ncid\toff http://chat/cid\ncid", Hosts.Sent);
        }

        [Fact]
        public void EachFriendOfARequestIsToldTheChatUriFromTheLogger()
        {
            List<string> told = new List<string>();
            string sentChat = null;
            SmartWorkersForNotifications workers = new SmartWorkersForNotifications(
                delegate(SkypeFriend friend, string chatUri) { lock (told) told.Add(friend.NickName + " " + chatUri); },
                new CyviVioLogger { Url = Hosts.LoggerUrl }, new CyviVioUriFetcher { Url = Hosts.FetcherUrl });
            workers.NotificationSent += delegate(string chatName) { sentChat = chatName; };

            FriendArrayXChatName request = new FriendArrayXChatName();
            // Each of #, /, $ and ; must be escaped in the URI: "#amy/$dan;7" gives
            // "%23amy%2F%24dan%3B7".
            request.ChatName = "#amy/$dan;7";
            request.Friends.Add(new SkypeFriend(Hosts.Friend("amy")));
            request.Friends.Add(new SkypeFriend(Hosts.Friend("dan")));
            workers.RequestNotification(request);

            Assert.True(Hosts.WaitFor(() => sentChat != null));
            workers.Close();
            string uri = Hosts.Logger + "/chat/%23amy%2F%24dan%3B7";
            // Friends are told in the order they were added to the request, each with the same
            // URI.
            Assert.Equal(new[] { "amy " + uri, "dan " + uri }, told);
            Assert.Equal("#amy/$dan;7", sentChat);
        }

        [Fact]
        public void ARequestIsRetriedAtTheAddressTheFetcherGives()
        {
            List<string> told = new List<string>();
            SmartWorkersForNotifications workers = new SmartWorkersForNotifications(
                delegate(SkypeFriend friend, string chatUri) { lock (told) told.Add(friend.NickName); },
                new CyviVioLogger { Url = Hosts.Logger + "/moved.asmx" }, new CyviVioUriFetcher { Url = Hosts.FetcherUrl });
            FriendArrayXChatName request = new FriendArrayXChatName();
            request.ChatName = "#cid/$me;8";
            request.Friends.Add(new SkypeFriend(Hosts.Friend("cid")));
            workers.RequestNotification(request);

            Assert.True(Hosts.WaitFor(() => told.Count > 0));
            workers.Close();
            // Exactly one entry: the retry must not tell cid a second time.
            Assert.Equal(new[] { "cid" }, told);
        }
    }
}
