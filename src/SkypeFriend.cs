using System;
using SKYPE4COMLib;

namespace ZaldaVel
{
    /// <summary>
    /// A Skype friend. Two friends of one handle are equal; they sort by the name that ToString shows.
    /// </summary>
    class SkypeFriend : IComparable<SkypeFriend>
    {
        User _user;

        public SkypeFriend(User user)
        {
            _user = user;
        }

        /// <summary>
        /// The Skype handle, which ISkype.SendMessage takes.
        /// </summary>
        public string NickName
        {
            get { return _user.Handle; }
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(_user.FullName) ? _user.Handle : _user.FullName;
        }

        public int CompareTo(SkypeFriend other)
        {
            // Friends of one name are ordered by handle, so only the same friend compares as 0.
            int byName = string.Compare(ToString(), other.ToString(), StringComparison.CurrentCultureIgnoreCase);
            return byName != 0 ? byName : string.CompareOrdinal(NickName, other.NickName);
        }

        public override bool Equals(object obj)
        {
            SkypeFriend other = obj as SkypeFriend;
            return other != null && other.NickName == NickName;
        }

        public override int GetHashCode()
        {
            return NickName.GetHashCode();
        }

        public static bool operator ==(SkypeFriend a, SkypeFriend b)
        {
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(SkypeFriend a, SkypeFriend b)
        {
            return !(a == b);
        }
    }
}
