using System;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace ZaldaVel.CyviVioLoggerService
{
    /// <summary>
    /// SOAP client of the chat logger service (document/literal).
    /// </summary>
    [WebServiceBinding(Name = "CyviVioLoggerSoap", Namespace = "http://tempuri.org/")]
    public class CyviVioLogger : SoapHttpClientProtocol
    {
        [SoapDocumentMethod("http://tempuri.org/AddNewMessage")]
        public void AddNewMessage(SkypeChatMessage message)
        {
            this.Invoke("AddNewMessage", new object[] { message });
        }

        [SoapDocumentMethod("http://tempuri.org/SetChatParameters")]
        public void SetChatParameters(SkypeChatParameters parameters)
        {
            this.Invoke("SetChatParameters", new object[] { parameters });
        }

        [SoapDocumentMethod("http://tempuri.org/GetChatUri")]
        public string GetChatUri(string chatName)
        {
            object[] results = this.Invoke("GetChatUri", new object[] { chatName });
            return (string)results[0];
        }
    }

    public class SkypeChatMessage
    {
        public string ChatName;
        public string Sender;
        public string Body;
        public DateTime Time;
    }

    public class SkypeChatParameters
    {
        public string ChatName;
        public string Topic;
    }
}
