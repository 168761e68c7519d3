using System.Collections.Generic;

namespace ZaldaVel
{
    /// <summary>
    /// One notification request: the chat's name and the watched contacts who should get its link.
    /// </summary>
    class FriendArrayXChatName
    {
        public string ChatName;
        public IList<SkypeFriend> Friends=new List<SkypeFriend>();
    }
}
