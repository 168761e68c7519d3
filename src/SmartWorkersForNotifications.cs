using System;
using System.Collections.Generic;
using SKYPE4COMLib;
using System.Net;
using ZaldaVel.CyviVioLoggerService;
using ZaldaVel.CyviVioUriFetcherService;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Collections;

namespace ZaldaVel
{
    delegate void SendNotifyOnInvokedHandler(SkypeFriend friend, string chatUri);
    delegate void NotificationSentHandler(string chatName);

    class SmartWorkersForNotifications
    {
        // Client can request notifications and subscribe its events

        // Public members

        event ConnectionStatusChangeHandler _serviceConnectionChangedHandler;
        public event ConnectionStatusChangeHandler ServiceConnectionChanged
        {
            add { _serviceConnectionChangedHandler += value; }
            remove { _serviceConnectionChangedHandler-= value; }
        }

        event NotificationSentHandler _notificationSentHandler;
        public event NotificationSentHandler NotificationSent
        {
            add { _notificationSentHandler += value; }
            remove { _notificationSentHandler -= value; }
        }

        // Members
        Thread _messageLoopThread = null;
        SendNotifyOnInvokedHandler _callSendNotifyOn;
        CyviVioLogger _logService;
        CyviVioUriFetcher _uriFetcher;

        ConnectionStatus _serviceStatus = ConnectionStatus.Unknown;


        // Synchronized: requests are enqueued on the callers' threads while the worker dequeues.
        Queue _messageQueue= Queue.Synchronized(new Queue());

        // Constructor

        public SmartWorkersForNotifications(SendNotifyOnInvokedHandler callSendNotifyOn, CyviVioLogger logService, CyviVioUriFetcher uriFetcher)
        {
            _callSendNotifyOn = callSendNotifyOn;
            _logService = logService;
            _uriFetcher = uriFetcher;
            _messageLoopThread = new Thread( new ThreadStart(MessageLoopWorker) );
            // Events and the notify callback run on this background STA thread, not the UI thread.
            // Being a background thread, it does not keep the process alive.
            _messageLoopThread.SetApartmentState(ApartmentState.STA);
            _messageLoopThread.IsBackground = true;
            _messageLoopThread.Start();
        }

        // Members

        public void RequestNotification(object o)
        {
            _messageQueue.Enqueue(o);
        }

        // Private

        private void MessageLoopWorker() // request notifications and notify fresh/changed clients 
        {
            while (true)
            {
                // Join on the current thread waits 100 ms between queue checks and keeps pumping
                // COM messages while waiting.
                System.Threading.Thread.CurrentThread.Join(100);
                while (_messageQueue.Count > 0)
                {
                    object obj = _messageQueue.Dequeue();
                    ConnectionStatus oldStatus = _serviceStatus;
                    ConnectionStatus newStatus = SendNotificationAndGetChatUriAndFixLogServiceUriIfPossible(obj);
                    switch (newStatus)
                    {
                        case ConnectionStatus.Ok:
                        case ConnectionStatus.FetcherBad:
                            _serviceStatus = newStatus;
                            break;
                        // A Bad result, also given when the fetcher supplied a new address, gets one
                        // retry, and whatever the retry returns is stored, Bad included. Unknown
                        // matches no case, so the stored status stays as it was.
                        case ConnectionStatus.Bad:
                            _serviceStatus = SendNotificationAndGetChatUriAndFixLogServiceUriIfPossible(obj);
                            break;
                    }

                    // Listeners hear only real changes, not every request.
                    if (oldStatus != _serviceStatus && _serviceConnectionChangedHandler!=null)
                    {
                        _serviceConnectionChangedHandler(this, _serviceStatus);
                    }
                }
            }
        }

        private ConnectionStatus SendNotificationAndGetChatUriAndFixLogServiceUriIfPossible(object obj) // returns Bad if logging service connection is bad
        {
            ConnectionStatus serviceStatus= ConnectionStatus.Unknown;
            try
            {
                // Any other object skips the service call and still counts as Ok.
                if (obj is FriendArrayXChatName)
                {
                    FriendArrayXChatName notificationRequest = (FriendArrayXChatName)obj;
                    string chatUri = _logService.GetChatUri(notificationRequest.ChatName);
                    foreach (SkypeFriend skypeFriend in notificationRequest.Friends)
                    {
                        // If a later send throws WebException, friends already notified may be
                        // notified again when the request is retried.
                        _callSendNotifyOn(skypeFriend, chatUri);
                    }
                }
                serviceStatus = ConnectionStatus.Ok;
            }
            catch (WebException)
            {
                try
                {
                    string serviceUri = _uriFetcher.GetSkymemWebServiceUri();
                    // Bad also when the address is new, so that the request is retried there.
                    serviceStatus= ConnectionStatus.Bad;
                    if (_logService.Url != serviceUri)
                        _logService.Url = serviceUri;
                }
                catch (WebException)
                {
                    // The fetcher could not be reached either, so the address stays unchanged.
                    serviceStatus= ConnectionStatus.FetcherBad;
                }
            }
            catch (Exception ex)
            {

                // Other failures, callback ones included, are appended to errlog.txt in the
                // current directory, and the result stays Unknown.
                File.AppendAllText("errlog.txt", ex.Message + "\r\n");
            }

            // Raised only after a chat request went through the service without error.
            if (serviceStatus == ConnectionStatus.Ok && _notificationSentHandler!=null && obj is FriendArrayXChatName)
            {
                FriendArrayXChatName notificationRequest = (FriendArrayXChatName)obj;
                _notificationSentHandler(notificationRequest.ChatName);
            }

            return serviceStatus;
        }

        ~SmartWorkersForNotifications()
        {
            Close();
        }

        /// <summary>
        /// Stops the loop; requests still queued are never sent.
        /// </summary>
        public void Close()
        {
            _messageLoopThread.Abort();
        }
    }
}
