using System.Collections.Generic;
using SKYPE4COMLib;

namespace ZaldaVel
{
    class SkypeContactList
    {
        // Container of contacts, add/remove, watch Notified flag

        Dictionary<SkypeFriend,bool> _selectedContacts= new Dictionary<SkypeFriend,bool>(); // key is the contact, value is the Notified flag
        /// <summary>
        /// A contact has an entry here only while its Notified flag is true.
        /// </summary>
        Dictionary<SkypeFriend, string> _contactIsNotifiedOnThisChatUri = new Dictionary<SkypeFriend, string>(); // for skips not needed notification resends in SignIn process


        public Dictionary<SkypeFriend,bool> MonitoredContacts
        {
            get { return _selectedContacts; }
            set { _selectedContacts = value; }
        }

        public bool IsContactSelected(User contact)
        {
            return IsContactSelected(new SkypeFriend(contact));
        }

        public bool IsContactSelected(SkypeFriend contact)
        {
            return _selectedContacts.ContainsKey(contact);
        }

        /// <summary>
        /// True if any member is selected; an empty collection gives false.
        /// </summary>
        public bool IsContactSelected(UserCollection contacts)
        {
            foreach (User contact in contacts)
            {
                if (IsContactSelected(contact))
                    return true;
            }
            return false;
        }

        public void Add(SkypeFriend friend)
        {
            if(!_selectedContacts.ContainsKey(friend))
            {
                _selectedContacts.Add(friend,false);
                SetNotified(friend, false, null);
            }
        }

        public void Remove(SkypeFriend friend)
        {
            // The friend must be selected, or SetNotified throws KeyNotFoundException. This runs
            // before the removal because SetNotified reads _selectedContacts.
            SetNotified(friend, false, null);
            _selectedContacts.Remove(friend);
        } 

        public void SetNotified(SkypeFriend friend, bool notified, string chatUri)
        {
            // Throws for unselected friends. Only a change of the flag has an effect.
            if( _selectedContacts[friend] != notified)
            {
                _selectedContacts[friend]=notified;
                if (notified)
                {
                    // A second true→true call is ignored, so the first chat URI is kept.
                    if( !_contactIsNotifiedOnThisChatUri.ContainsKey(friend) )
                        _contactIsNotifiedOnThisChatUri.Add(friend, chatUri);
                }
                else
                {
                    if( _contactIsNotifiedOnThisChatUri.ContainsKey(friend) )
                        _contactIsNotifiedOnThisChatUri.Remove(friend);
                }
            }
        }

        public bool IsNotified(SkypeFriend user)
        {
            return _selectedContacts[user];
        }

        public string GetChatUri(SkypeFriend friend)
        {
            // Throws unless the friend is currently notified.
            return _contactIsNotifiedOnThisChatUri[friend];
        }
    }
}
