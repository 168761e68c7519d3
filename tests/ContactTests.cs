using Xunit;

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
    }
}
