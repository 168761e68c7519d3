// Stand-in for SKYPE4COMLib, the Skype client's COM API, which can't run here.
// The client's state comes from an XML data file: the path in SKYPE4COM_DATA, or SkypeData.xml
// beside this assembly. When the file changes, it is read again and OnlineStatus and
// MessageStatus are raised. SendMessage appends "handle<TAB>text" to SentMessages.txt beside it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml;

namespace SKYPE4COMLib
{
    public enum TOnlineStatus
    {
        olsUnknown = -1, olsOffline = 0, olsOnline = 1, olsAway = 2, olsNotAvailable = 3,
        olsDoNotDisturb = 4, olsSkypeOut = 5, olsSkypeMe = 6, olsInvisible = 7
    }

    public enum TChatMessageStatus
    {
        cmsUnknown = -1, cmsSending = 0, cmsSent = 1, cmsReceived = 2, cmsRead = 3
    }

    public delegate void _ISkypeEvents_OnlineStatusEventHandler(User pUser, TOnlineStatus Status);
    public delegate void _ISkypeEvents_MessageStatusEventHandler(ChatMessage pMessage, TChatMessageStatus Status);

    public interface ISkype
    {
        ChatMessage SendMessage(string Username, string Text);
    }

    public class User
    {
        public string Handle { get; internal set; }
        public string FullName { get; internal set; }
        public TOnlineStatus OnlineStatus { get; internal set; }
    }

    public class ChatMessage
    {
        public Chat Chat { get; internal set; }
        public string ChatName { get { return Chat.Name; } }
        public string Body { get; internal set; }
        public User Sender { get; internal set; }
    }

    public class Chat
    {
        public string Name { get; internal set; }
        public string Topic { get; internal set; }
        public UserCollection Members { get; internal set; }
        public ChatMessageCollection Messages { get; internal set; }
    }

    public class Group
    {
        public string DisplayName { get; internal set; }
        public UserCollection Users { get; internal set; }
    }

    public class UserCollection : List<User> { }
    public class ChatCollection : List<Chat> { }
    public class ChatMessageCollection : List<ChatMessage> { }
    public class GroupCollection : List<Group> { }

    /// <summary>
    /// Every Skype object sees the one client's state, as every Skype4COM object sees the one running client.
    /// </summary>
    public class Skype : ISkype
    {
        static readonly string DataPath = Environment.GetEnvironmentVariable("SKYPE4COM_DATA")
            ?? Path.Combine(Path.GetDirectoryName(typeof(Skype).Assembly.Location), "SkypeData.xml");
        static readonly object Sync = new object();
        static DateTime _readTime;
        static string _handle;
        static UserCollection _friends;
        static GroupCollection _groups;
        static ChatCollection _chats;
        static Timer _watcher;
        static event _ISkypeEvents_OnlineStatusEventHandler OnlineStatusHandlers;
        static event _ISkypeEvents_MessageStatusEventHandler MessageStatusHandlers;

        public Skype()
        {
            lock (Sync)
            {
                if (_watcher == null)
                {
                    Read();
                    _watcher = new Timer(delegate { ReadIfChanged(); }, null, 200, 200);
                }
            }
        }

        public event _ISkypeEvents_OnlineStatusEventHandler OnlineStatus
        {
            add { OnlineStatusHandlers += value; }
            remove { OnlineStatusHandlers -= value; }
        }

        public event _ISkypeEvents_MessageStatusEventHandler MessageStatus
        {
            add { MessageStatusHandlers += value; }
            remove { MessageStatusHandlers -= value; }
        }

        public void Attach(int Protocol = 5, bool Wait = true)
        {
        }

        public UserCollection Friends { get { return _friends; } }
        public GroupCollection Groups { get { return _groups; } }
        public ChatCollection Chats { get { return _chats; } }

        public ChatMessage SendMessage(string Username, string Text)
        {
            lock (Sync)
            {
                File.AppendAllText(Path.Combine(Path.GetDirectoryName(DataPath), "SentMessages.txt"), Username + "\t" + Text + "\n");
            }
            Chat chat = new Chat { Name = Username, Topic = "", Members = new UserCollection(), Messages = new ChatMessageCollection() };
            return new ChatMessage { Chat = chat, Body = Text, Sender = FindUser(_handle) };
        }

        static User FindUser(string handle)
        {
            User user = _friends.Find(u => u.Handle == handle);
            return user ?? new User { Handle = handle, FullName = handle, OnlineStatus = TOnlineStatus.olsUnknown };
        }

        static UserCollection Users(XmlNode node, string xpath)
        {
            UserCollection users = new UserCollection();
            foreach (XmlNode member in node.SelectNodes(xpath))
            {
                users.Add(FindUser(member.InnerText));
            }
            return users;
        }

        static void Read()
        {
            _readTime = File.GetLastWriteTimeUtc(DataPath);
            XmlDocument xml = new XmlDocument();
            xml.Load(DataPath);
            XmlElement root = xml.DocumentElement;
            _handle = root.GetAttribute("handle");
            _friends = new UserCollection();
            foreach (XmlElement friend in root.SelectNodes("Friend"))
            {
                _friends.Add(new User
                {
                    Handle = friend.GetAttribute("handle"),
                    FullName = friend.GetAttribute("fullName"),
                    OnlineStatus = (TOnlineStatus)Enum.Parse(typeof(TOnlineStatus), friend.GetAttribute("status"))
                });
            }
            _groups = new GroupCollection();
            foreach (XmlElement group in root.SelectNodes("Group"))
            {
                _groups.Add(new Group { DisplayName = group.GetAttribute("name"), Users = Users(group, "Member") });
            }
            _chats = new ChatCollection();
            foreach (XmlElement element in root.SelectNodes("Chat"))
            {
                Chat chat = new Chat { Name = element.GetAttribute("name"), Topic = element.GetAttribute("topic"),
                    Members = Users(element, "Member"), Messages = new ChatMessageCollection() };
                foreach (XmlElement message in element.SelectNodes("Message"))
                {
                    chat.Messages.Add(new ChatMessage { Chat = chat, Body = message.InnerText, Sender = FindUser(message.GetAttribute("sender")) });
                }
                _chats.Add(chat);
            }
        }

        /// <summary>
        /// Reads the file again when it has changed, and raises OnlineStatus for each friend whose
        /// status changed and MessageStatus for each message that is new.
        /// </summary>
        static void ReadIfChanged()
        {
            List<User> changed = new List<User>();
            List<ChatMessage> added = new List<ChatMessage>();
            lock (Sync)
            {
                if (File.GetLastWriteTimeUtc(DataPath) == _readTime)
                {
                    return;
                }
                UserCollection oldFriends = _friends;
                ChatCollection oldChats = _chats;
                try
                {
                    Read();
                }
                catch (Exception)
                {
                    // The file is being written, or is not valid yet; it is read again on the next tick.
                    _readTime = DateTime.MinValue;
                    return;
                }
                foreach (User friend in _friends)
                {
                    User old = oldFriends.Find(u => u.Handle == friend.Handle);
                    if (old != null && old.OnlineStatus != friend.OnlineStatus)
                    {
                        changed.Add(friend);
                    }
                }
                foreach (Chat chat in _chats)
                {
                    Chat old = oldChats.Find(c => c.Name == chat.Name);
                    int known = old == null ? 0 : Math.Min(old.Messages.Count, chat.Messages.Count);
                    added.AddRange(chat.Messages.GetRange(known, chat.Messages.Count - known));
                }
            }
            foreach (User friend in changed)
            {
                if (OnlineStatusHandlers != null)
                {
                    OnlineStatusHandlers(friend, friend.OnlineStatus);
                }
            }
            foreach (ChatMessage message in added)
            {
                if (MessageStatusHandlers != null)
                {
                    MessageStatusHandlers(message, message.Sender.Handle == _handle
                        ? TChatMessageStatus.cmsSent : TChatMessageStatus.cmsReceived);
                }
            }
        }
    }
}
