using System.Windows.Forms;
using SKYPE4COMLib;
using Xunit;
using ZaldaVel.Utility;

namespace ZaldaVel.Tests
{
    public class ContactTests
    {
        [Fact]
        public void ContactListKeepsTheNotifiedFlagAndChatUri()
        {
            SkypeContactList contacts = new SkypeContactList();
            contacts.Add(new SkypeFriend(Hosts.Friend("bob")));
            SkypeFriend bob = new SkypeFriend(Hosts.Friend("bob"));

            Assert.True(contacts.IsContactSelected(bob));
            Assert.False(contacts.IsNotified(bob));
            contacts.SetNotified(bob, true, "http://chat/1");
            contacts.SetNotified(bob, true, "http://chat/2");
            Assert.True(contacts.IsNotified(bob));
            Assert.Equal("http://chat/1", contacts.GetChatUri(bob));

            contacts.Remove(bob);
            Assert.False(contacts.IsContactSelected(bob));
        }

        static CheckedListBox List(params string[] handles)
        {
            CheckedListBox list = new CheckedListBox();
            foreach (string handle in handles)
            {
                list.Items.Add(handle == "--" ? (object)"--" : new SkypeFriend(Hosts.Friend(handle)));
            }
            return list;
        }

        static string Rearange(CheckedListBox list, string handle, TOnlineStatus status, bool hideOffline)
        {
            SkypeContactList watched = new SkypeContactList();
            watched.Add(new SkypeFriend(Hosts.Friend(handle)));
            new ContactRearanger(list, Hosts.Friend(handle), status, watched, SortMethod.Status, hideOffline).Rearange();
            string shown = "";
            for (int i = 0; i < list.Items.Count; i++)
            {
                string item = list.Items[i] is SkypeFriend ? ((SkypeFriend)list.Items[i]).NickName : "--";
                shown += (list.GetItemChecked(i) ? "[" + item + "]" : item) + " ";
            }
            return shown.Trim();
        }

        [Fact]
        public void ChangedFriendMovesToItsSectionAndKeepsTheCheck()
        {
            Assert.Equal("amy cid -- [bob] dan eve",
                Rearange(List("amy", "bob", "cid", "--", "dan", "eve"), "bob", TOnlineStatus.olsOffline, false));
            Assert.Equal("amy bob [dan] -- cid",
                Rearange(List("amy", "bob", "--", "cid", "dan"), "dan", TOnlineStatus.olsOnline, false));
            Assert.Equal("amy bob -- cid dan [eve]",
                Rearange(List("amy", "bob", "eve", "--", "cid", "dan"), "eve", TOnlineStatus.olsOffline, false));
        }

        [Fact]
        public void HideOfflineShowsAFriendWhoComesOnlineAndHidesOneWhoGoesOffline()
        {
            Assert.Equal("amy [bob] cid --",
                Rearange(List("amy", "cid", "--"), "bob", TOnlineStatus.olsOnline, true));
            Assert.Equal("amy cid --",
                Rearange(List("amy", "bob", "cid", "--"), "bob", TOnlineStatus.olsOffline, true));
        }
    }
}
