using System.Net;
using SKYPE4COMLib;

namespace ZaldaVel
{
    class MonitoringNotify
    {
        bool _notifyingStopped;

        ISkype _skype;

        string _notifyOn;
        string _notifyOff;

        public MonitoringNotify(ISkype skype, string notifyOn, string notifyOff)
        {
            _skype = skype;
            _notifyOn = notifyOn;
            _notifyOff = notifyOff;
            _notifyingStopped = false;
        }

        public NotifyResponse Notify(SkypeFriend friend, bool selected, string chatUri)
        {
            // The pause check comes first, so while stopped even a null friend returns Paused.
            if(_notifyingStopped)
            {
                return NotifyResponse.Paused;
            }

            if(friend == null)
            {
                return NotifyResponse.Error;
            }

            try
            {
                if (selected)
                {
                    // Both templates are format strings where {0} becomes chatUri. A template with
                    // a higher placeholder such as {1} throws FormatException, which is not caught
                    // here.
                    _skype.SendMessage(friend.NickName, string.Format(_notifyOn, chatUri));
                }
                else
                {
                    _skype.SendMessage(friend.NickName, string.Format(_notifyOff, chatUri));
                }
            }
            catch (WebException)
            {
                // Only a WebException maps to Timeout. Other exceptions reach the caller.
                return NotifyResponse.Timeout;
            }
            return NotifyResponse.Ok;
        }
		
		public string MessageNotifyOn
		{
			get
			{
				return _notifyOn;
			}
			set
			{
				_notifyOn = value;
			}
		}
		
		public string MessageNotifyOff
		{
			get
			{
				return _notifyOff;
			}
			set
			{
				_notifyOff = value;
			}
		}

        public void StopNotifying()
        {
            _notifyingStopped = true;
        }

        public void StartNotifying()
        {
            _notifyingStopped = false;
        }
	}
}
