using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace ZaldaVel.Tests
{
    public class StartTests
    {
        /// <summary>
        /// The chat is picked by its name attribute inside an XPath string, so the name must not
        /// contain an apostrophe. An unknown name leaves the node null and the append throws.
        /// </summary>
        static void AddMessage(string chatName, string sender, string body)
        {
            XmlDocument data = new XmlDocument();
            data.Load(Hosts.SkypeData);
            XmlElement message = data.CreateElement("Message");
            message.SetAttribute("sender", sender);
            message.InnerText = body;
            data.SelectSingleNode("/Skype/Chat[@name='" + chatName + "']").AppendChild(message);
            data.Save(Hosts.SkypeData);
        }

        [Fact]
        public void ANewMessageWithAWatchedFriendIsLoggedAndTellsThemOnce()
        {
            string folder = Path.Combine(Hosts.Folder, "start");
            Directory.CreateDirectory(folder);
            Configuration configuration = new Configuration(folder);
            configuration.WebServiceUrl = Hosts.LoggerUrl;
            configuration.WebServiceFetcherUrl = Hosts.FetcherUrl;
            configuration.NotifyMessageOn = "Logged at {0}";
            configuration.NotifyMessageOff = "Off {0}";
            configuration.SelectedContacts.Add("bob");
            // Nothing is called after construction, so building the form is enough to start
            // watching Skype.
            MainForm form = new MainForm(configuration, folder);

            AddMessage("#me/$bob;1", "bob", "Is the build green?");
            // The chat name "#me/$bob;1" becomes "%23me%2F%24bob%3B1" in the URI.
            string told = "bob\tLogged at " + Hosts.Logger + "/chat/%23me%2F%24bob%3B1\n";
            Assert.True(Hosts.WaitFor(() => Hosts.Sent.Contains(told)));
            // The topic comes from the sample data for this chat.
            Assert.Contains("SetChatParameters chat=#me/$bob;1 topic=Release plans", Hosts.Logged);
            Assert.Contains("AddNewMessage chat=#me/$bob;1 sender=bob body=Is the build green?", Hosts.Logged);

            AddMessage("#me/$bob;1", "me", "Yes, it is.");
            Assert.True(Hosts.WaitFor(() => Hosts.Logged.Contains("sender=me body=Yes, it is.")));
            // The first and last positions are equal only if the line was sent once: a second
            // message in the same chat must not notify bob again.
            Assert.Equal(Hosts.Sent.IndexOf(told), Hosts.Sent.LastIndexOf(told));

            CheckedListBox contacts = form.Controls[0].Controls.OfType<CheckedListBox>().Single();
            // Items.IndexOf compares with Equals, so a new SkypeFriend for bob finds the item
            // already in the list.
            contacts.SetItemChecked(contacts.Items.IndexOf(new SkypeFriend(Hosts.Friend("bob"))), false);
            // Unchecking sends the off text at once and removes bob from the saved contacts.
            Assert.EndsWith("bob\tOff " + Hosts.Logger + "/chat/%23me%2F%24bob%3B1\n", Hosts.Sent);
            Assert.Empty(configuration.SelectedContacts);
            form.Close();
        }
    }
}
