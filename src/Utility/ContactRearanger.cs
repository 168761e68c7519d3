using System;
using System.Windows.Forms;
using SKYPE4COMLib;

namespace ZaldaVel.Utility
{
    class ContactRearanger
    {
        SkypeContactList _skypeContactsList;
        bool _hideOffline;
        SortMethod _sortMethod;
        CheckedListBox _list;
        SkypeFriend _changedFriend;
        TOnlineStatus _userStatus;

        public ContactRearanger(CheckedListBox lstBox, User changedUser, TOnlineStatus status, 
            SkypeContactList skypeContactsList, SortMethod sortMethod, bool hideOffline)
        {
            _list = lstBox;
            _changedFriend = new SkypeFriend(changedUser);
            _userStatus = status;
            _sortMethod  = sortMethod;
            _hideOffline = hideOffline;
            _skypeContactsList = skypeContactsList;
        }

        /// <summary>
        /// Returns the index of the first item that is not a SkypeFriend, which splits the list
        /// into two sections. If there is no such item, it returns Count.
        /// </summary>
        protected int FindSeparator()
        {
            for (int i = 0; i < _list.Items.Count; i++)
            {
                if (_list.Items[i] is SkypeFriend == false)
                {
                    return i;
                }
            }
            return _list.Items.Count;
        }

        /// <summary>
        /// The range [from, to) must be sorted by SkypeFriend.CompareTo. Returns the index of an
        /// equal item, otherwise the insertion point. Example: for from=0 and to=4, item 2 is
        /// probed. If friend sorts after it, from becomes 3.
        /// </summary>
        protected int BinarySearch(SkypeFriend friend, int from, int to)       // [from, to)
        {
            while (from != to)
            {
                int searchPoint = (from + to) / 2;

                SkypeFriend skFriend = (SkypeFriend)_list.Items[searchPoint];
                int comparison = friend.CompareTo(skFriend);
                if (comparison == 0)
                {
                    return searchPoint;     // Friend is found
                }
                else if (comparison < 0)
                {
                    to = searchPoint;
                }
                else if (comparison > 0)
                {
                    from = searchPoint + 1;
                }
            }
            return from;
        }

        /// <summary>
        /// True if the changed friend stands at index. The separator and an index past the end are not the friend.
        /// </summary>
        protected bool IsFriendAt(int index)
        {
            return index < _list.Items.Count && _changedFriend.Equals(_list.Items[index]);
        }

        /// <summary>
        /// Pove, ali je kontakt offline.
        /// </summary>
        protected bool IsContactOffline(SkypeFriend friend)
        {
            // Only the status passed to the constructor decides this. Unknown counts as offline.
            return _userStatus == TOnlineStatus.olsUnknown ||
                _userStatus == TOnlineStatus.olsOffline;
        }
        
        /// <summary>
        /// Premakne kontakt v pravilni polozaj.
        /// </summary>
        public void Rearange()
        {
            // With name sorting, status never changes an item's position, so nothing moves.
            if (_sortMethod == SortMethod.Name) return;

            int i = FindSeparator();

            // using binary search - as an extra
            int foundOffline = BinarySearch(_changedFriend, 0, i);
            // Starting at i+1 skips the separator item itself.
            int foundOnline = BinarySearch(_changedFriend, i+1, _list.Items.Count);

            // hide offline friends
            if (_hideOffline)
            {
                if (IsContactOffline(_changedFriend) && IsFriendAt(foundOffline))
                {
                    _list.Items.RemoveAt(foundOffline);
                }
                if (!IsContactOffline(_changedFriend) && !IsFriendAt(foundOffline))
                {
                    _list.Items.Insert(foundOffline, _changedFriend);
                    // A newly inserted item starts unchecked, so the selection is restored from
                    // the contact list.
                    if (_skypeContactsList.IsContactSelected(_changedFriend))
                    {
                        _list.SetItemChecked(foundOffline, true);
                    }
                }
            }

            // show offline
            else
            {
                if (IsContactOffline(_changedFriend) && IsFriendAt(foundOffline) && !IsFriendAt(foundOnline))
                {
                    // foundOnline lies after foundOffline. Inserting at the higher index first
                    // leaves foundOffline pointing at the same item for the RemoveAt, which then
                    // moves the inserted friend to foundOnline - 1.
                    _list.Items.Insert(foundOnline, _changedFriend);
                    _list.Items.RemoveAt(foundOffline);
                    if (_skypeContactsList.IsContactSelected(_changedFriend))
                    {
                        _list.SetItemChecked(foundOnline - 1, true);
                    }
                }
                if (!IsContactOffline(_changedFriend) && IsFriendAt(foundOnline) && !IsFriendAt(foundOffline))
                {
                    // Removing at the higher index first keeps foundOffline valid for the Insert.
                    _list.Items.RemoveAt(foundOnline);
                    _list.Items.Insert(foundOffline, _changedFriend);
                    if (_skypeContactsList.IsContactSelected(_changedFriend))
                    {
                        _list.SetItemChecked(foundOffline, true);
                    }
                }
            }
        }
    }
}
