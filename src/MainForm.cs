using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Lucene.Net.Documents;
using SKYPE4COMLib;
using ZaldaVel.CyviVioLoggerService;
using ZaldaVel.CyviVioUriFetcherService;
using ZaldaVel.Utility;

namespace ZaldaVel
{
    /// <summary>
    /// Glavno okno: ustvari dele programa, jih poveže s Skypeom in prikaže nastavitve, stike in iskanje.
    /// </summary>
    class MainForm : Form
    {
        IConfiguration _configuration;
        Skype _skype = new Skype();
        SkypeContactList _contactList = new SkypeContactList();
        CyviVioLogger _logService = new CyviVioLogger();
        CyviVioUriFetcher _uriFetcher = new CyviVioUriFetcher();
        MonitoringNotify _monitoringNotify;
        MessageQueue _messageQueue;
        SmartWorkersForNotifications _notifications;
        IndexingService _indexingService;
        // Chats whose parameters have gone to the logger in this run
        List<string> _loggedChats = new List<string>();

        FlowLayoutPanel _panel = new FlowLayoutPanel();
        TextBox _txtLogger, _txtFetcher, _txtOn, _txtOff, _txtSearch;
        ComboBox _cmbGroup, _cmbSort;
        CheckBox _chkStartWithWindows, _chkHideOffline;
        CheckedListBox _lstContacts;
        ListBox _lstResults;
        Label _lblStatus, _lblChat;
        ProgressBar _progress;

        public MainForm(IConfiguration configuration, string directory)
        {
            _configuration = configuration;
            _skype.Attach();
            _logService.Url = configuration.WebServiceUrl;
            _uriFetcher.Url = configuration.WebServiceFetcherUrl;
            _monitoringNotify = new MonitoringNotify(_skype, configuration.NotifyMessageOn, configuration.NotifyMessageOff);
            _messageQueue = new MessageQueue(_logService, _uriFetcher);
            _notifications = new SmartWorkersForNotifications(SendNotifyOn, _logService, _uriFetcher);
            _indexingService = new IndexingService(Path.Combine(directory, "Index"));
            foreach (User user in _skype.Friends)
            {
                if (configuration.SelectedContacts.Contains(user.Handle))
                {
                    _contactList.Add(new SkypeFriend(user));
                }
            }

            Text = "CyviVio";
            Width = 820;
            Height = 560;
            _panel.Dock = DockStyle.Fill;
            _panel.FlowDirection = FlowDirection.TopDown;
            Controls.Add(_panel);

            _txtLogger = Add("Logger URL", new TextBox { Text = configuration.WebServiceUrl });
            _txtFetcher = Add("Fetcher URL", new TextBox { Text = configuration.WebServiceFetcherUrl });
            _txtOn = Add("Notification on ({0} is the chat's log)", new TextBox { Text = configuration.NotifyMessageOn });
            _txtOff = Add("Notification off", new TextBox { Text = configuration.NotifyMessageOff });
            _cmbGroup = Add("Skype group", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
            _cmbGroup.Items.Add("");
            foreach (Group group in _skype.Groups)
            {
                _cmbGroup.Items.Add(group.DisplayName);
            }
            _cmbGroup.SelectedItem = configuration.SelectedGroup;
            _chkStartWithWindows = Add(null, new CheckBox { Text = "Start with Windows", Checked = configuration.StartWithWindows });
            Add(null, new Button { Text = "Save" }).Click += Save_Click;
            CheckBox pauseLogging = Add(null, new CheckBox { Text = "Pause logging" });
            pauseLogging.CheckedChanged += delegate { if (pauseLogging.Checked) _messageQueue.Pause(); else _messageQueue.Start(); };
            CheckBox pauseNotifications = Add(null, new CheckBox { Text = "Pause notifications" });
            pauseNotifications.CheckedChanged += delegate { if (pauseNotifications.Checked) _monitoringNotify.StopNotifying(); else _monitoringNotify.StartNotifying(); };
            _lblStatus = Add(null, new Label { Text = "Logger: " + ConnectionStatus.Unknown });
            _lblChat = Add(null, new Label());
            _panel.SetFlowBreak(_lblChat, true);

            _cmbSort = Add("Sort contacts by", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
            _cmbSort.Items.AddRange(new object[] { SortMethod.Status, SortMethod.Name });
            _cmbSort.SelectedIndex = 0;
            _cmbSort.SelectedIndexChanged += delegate { LoadContacts(); };
            _chkHideOffline = Add(null, new CheckBox { Text = "Hide offline" });
            _chkHideOffline.CheckedChanged += delegate { LoadContacts(); };
            _lstContacts = Add("Watched contacts", new CheckedListBox { Height = 380, CheckOnClick = true });
            _lstContacts.ItemCheck += Contacts_ItemCheck;
            _panel.SetFlowBreak(_lstContacts, true);

            _txtSearch = Add("Search", new TextBox());
            Add(null, new Button { Text = "Search" }).Click += Search_Click;
            _lstResults = Add(null, new ListBox { Height = 300 });
            Add(null, new Button { Text = "Reindex", Width = 100 }).Click += delegate { _indexingService.ReindexAllMessagesInSkypeHistoryAsync(); };
            _progress = Add(null, new ProgressBar());

            _messageQueue.ServiceConnectionChanged += ShowConnectionStatus;
            _notifications.ServiceConnectionChanged += ShowConnectionStatus;
            _notifications.NotificationSent += delegate(string chatName) { OnUiThread(delegate { _lblChat.Text = "Told: " + chatName; }); };
            _indexingService.IndexingStarted += delegate(int chatCount) { OnUiThread(delegate { _progress.Maximum = chatCount; _progress.Value = 0; }); };
            _indexingService.IndexingProgress += delegate { OnUiThread(delegate { _progress.Value++; }); };
            _indexingService.IndexingFinished += delegate { OnUiThread(delegate { _progress.Value = _progress.Maximum; }); };
            _skype.OnlineStatus += Skype_OnlineStatus;
            _skype.MessageStatus += Skype_MessageStatus;
            LoadContacts();
        }

        T Add<T>(string label, T control) where T : Control
        {
            if (label != null)
            {
                _panel.Controls.Add(new Label { Text = label, AutoSize = true });
            }
            control.Width = Math.Max(control.Width, 250);
            _panel.Controls.Add(control);
            return control;
        }

        void OnUiThread(MethodInvoker action)
        {
            if (IsHandleCreated)
            {
                BeginInvoke(action);
            }
        }

        SortMethod SelectedSort
        {
            get { return (SortMethod)_cmbSort.SelectedItem; }
        }

        /// <summary>
        /// The friends of the selected group, or all friends when no group is selected.
        /// </summary>
        UserCollection GroupUsers()
        {
            foreach (Group group in _skype.Groups)
            {
                if (group.DisplayName == _configuration.SelectedGroup)
                {
                    return group.Users;
                }
            }
            return _skype.Friends;
        }

        /// <summary>
        /// Sorted by status: online friends, a separator, then offline friends unless they are hidden.
        /// </summary>
        void LoadContacts()
        {
            List<SkypeFriend> online = new List<SkypeFriend>();
            List<SkypeFriend> offline = new List<SkypeFriend>();
            bool byStatus = SelectedSort == SortMethod.Status;
            foreach (User user in GroupUsers())
            {
                bool isOffline = user.OnlineStatus == TOnlineStatus.olsOffline || user.OnlineStatus == TOnlineStatus.olsUnknown;
                (byStatus && isOffline ? offline : online).Add(new SkypeFriend(user));
            }
            online.Sort();
            offline.Sort();
            _lstContacts.Items.Clear();
            AddContacts(online);
            if (byStatus)
            {
                _lstContacts.Items.Add("-- offline --");
                if (!_chkHideOffline.Checked)
                {
                    AddContacts(offline);
                }
            }
        }

        void AddContacts(List<SkypeFriend> friends)
        {
            foreach (SkypeFriend friend in friends)
            {
                _lstContacts.SetItemChecked(_lstContacts.Items.Add(friend), _contactList.IsContactSelected(friend));
            }
        }

        void Contacts_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            SkypeFriend friend = _lstContacts.Items[e.Index] as SkypeFriend;
            if (friend == null)
            {
                e.NewValue = CheckState.Unchecked;
                return;
            }
            bool selected = e.NewValue == CheckState.Checked;
            if (selected == _contactList.IsContactSelected(friend))
            {
                return;
            }
            if (selected)
            {
                _contactList.Add(friend);
                _configuration.SelectedContacts.Add(friend.NickName);
            }
            else
            {
                if (_contactList.IsNotified(friend))
                {
                    _monitoringNotify.Notify(friend, false, _contactList.GetChatUri(friend));
                }
                _contactList.Remove(friend);
                _configuration.SelectedContacts.Remove(friend.NickName);
            }
            _configuration.Save();
        }

        void Skype_OnlineStatus(User user, TOnlineStatus status)
        {
            OnUiThread(delegate
            {
                foreach (User member in GroupUsers())
                {
                    if (member.Handle == user.Handle)
                    {
                        new ContactRearanger(_lstContacts, user, status, _contactList, SelectedSort, _chkHideOffline.Checked).Rearange();
                    }
                }
            });
        }

        void Skype_MessageStatus(ChatMessage message, TChatMessageStatus status)
        {
            if (status != TChatMessageStatus.cmsSent && status != TChatMessageStatus.cmsReceived)
            {
                return;
            }
            _indexingService.AddNewMessage(new SearchResult(message));

            Chat chat = message.Chat;
            if (!_contactList.IsContactSelected(chat.Members))
            {
                return;
            }
            if (!_loggedChats.Contains(chat.Name))
            {
                _loggedChats.Add(chat.Name);
                _messageQueue.AddNewMessage(new SkypeChatParameters { ChatName = chat.Name, Topic = chat.Topic });
            }
            _messageQueue.AddNewMessage(new SkypeChatMessage { ChatName = message.ChatName, Sender = message.Sender.Handle, Body = message.Body, Time = DateTime.Now });

            FriendArrayXChatName request = new FriendArrayXChatName();
            request.ChatName = chat.Name;
            foreach (User member in chat.Members)
            {
                SkypeFriend friend = new SkypeFriend(member);
                if (_contactList.IsContactSelected(friend) && !_contactList.IsNotified(friend))
                {
                    request.Friends.Add(friend);
                }
            }
            if (request.Friends.Count > 0)
            {
                _notifications.RequestNotification(request);
            }
        }

        void SendNotifyOn(SkypeFriend friend, string chatUri)
        {
            // A friend told by an earlier request of the queue is not told again.
            if (_contactList.IsContactSelected(friend) && !_contactList.IsNotified(friend) &&
                _monitoringNotify.Notify(friend, true, chatUri) == NotifyResponse.Ok)
            {
                _contactList.SetNotified(friend, true, chatUri);
            }
        }

        void ShowConnectionStatus(object sender, ConnectionStatus status)
        {
            OnUiThread(delegate { _lblStatus.Text = (sender is MessageQueue ? "Logger: " : "Notifications: ") + status; });
        }

        void Save_Click(object sender, EventArgs e)
        {
            _configuration.WebServiceUrl = _txtLogger.Text;
            _configuration.WebServiceFetcherUrl = _txtFetcher.Text;
            _configuration.NotifyMessageOn = _txtOn.Text;
            _configuration.NotifyMessageOff = _txtOff.Text;
            _configuration.SelectedGroup = _cmbGroup.Text;
            _configuration.StartWithWindows = _chkStartWithWindows.Checked;
            _configuration.Save();
            _monitoringNotify.MessageNotifyOn = _txtOn.Text;
            _monitoringNotify.MessageNotifyOff = _txtOff.Text;
            _logService.Url = _txtLogger.Text;
            _uriFetcher.Url = _txtFetcher.Text;
            new UserStartUpFolder().SetApplicationShortcutState(_chkStartWithWindows.Checked, Application.ExecutablePath);
            LoadContacts();
        }

        void Search_Click(object sender, EventArgs e)
        {
            _lstResults.Items.Clear();
            foreach (Document document in _indexingService.SearchFor(_txtSearch.Text))
            {
                _lstResults.Items.Add(new SearchResult(document).ToString());
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            _messageQueue.Close();
            _notifications.Close();
            _indexingService.Close();
            _configuration.Save();
            base.OnFormClosed(e);
        }
    }
}
