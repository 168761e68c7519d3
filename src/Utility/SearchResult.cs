using Lucene.Net.Documents;
using SKYPE4COMLib;

namespace ZaldaVel.Utility
{
    class SearchResult
    {
        string _chatTopic;
        string _chatName;
        string _msgBody;
        string _msgSender;

        /// <summary>
        /// Ustvari SearchResult, ki ustreza Documentu iz seznama rezultatov poizvedbe indeksa.
        /// </summary>
        public SearchResult(Document doc)
        {
            // These field names must match the ones written in IndexingService.AddMessageToIndex.
            _chatTopic = doc.GetField("ChatTopic").GetStringValue();
            _chatName = doc.GetField("ChatName").GetStringValue();
            _msgBody = doc.GetField("MessageBody").GetStringValue();
            _msgSender = doc.GetField("MessageSender").GetStringValue();

            // An empty topic becomes "Unnamed chat" so results never show a blank chat name. A
            // null topic is left as it is.
            if (_chatTopic == "")
            {
                _chatTopic = "Unnamed chat";
            }

        }

        /// <summary>
        /// Ustvari SearchResult, ki ustreza ChatMessage iz Skypea.
        /// </summary>
        public SearchResult(ChatMessage message)
        {
            _chatTopic = message.Chat.Topic;
            _chatName = message.ChatName;
            _msgBody = message.Body;
            _msgSender = message.Sender.FullName;

            if (_chatTopic == "")
            {
                _chatTopic = "Unnamed chat";
            }
        }
		
		public string ChatTopic
		{
			get
			{
                return _chatTopic;
			}
		}
		
		public string ChatName
		{
			get
			{
                return _chatName;
			}
		}
		
		public string MessageBody
		{
			get
			{
				return _msgBody;
			}
		}
		
		public string MessageSender
		{
			get
			{
				return _msgSender;
			}
		}

        public override string ToString()
        {
            // For example, sender "A", topic "Unnamed chat" and body "hi" give "A in Unnamed
            // chat:", then a blank line, then "hi".
            return string.Format("{0} in {1}:\r\n\r\n{2}", MessageSender, ChatTopic, MessageBody);
        }
    }
}
