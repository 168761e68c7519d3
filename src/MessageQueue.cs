using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Threading;
using ZaldaVel.CyviVioLoggerService;
using ZaldaVel.CyviVioUriFetcherService;

namespace ZaldaVel
{
	delegate void ConnectionStatusChangeHandler(Object sender, ConnectionStatus status);
	
	/// <summary>
	/// Vsebuje nit, ki pošlje sporočila v čakalni vrsti storitvi za beleženje.
	/// </summary>
	class MessageQueue
	{
		/// <summary>
		/// The queue holds SkypeChatMessage and SkypeChatParameters objects. An object of any other
		/// type is dequeued without a service call and still reports Ok. It is synchronized, as
		/// callers enqueue on their own threads while the worker dequeues.
		/// </summary>
		Queue _messageQueue = Queue.Synchronized(new Queue());
		
		Thread _messageLoopThread;
		
		// Status storitve
        private ConnectionStatus _serviceStatus = ConnectionStatus.Unknown;
        
        // Možnost, da nit pošilja sporočila v bazo
        private bool _paused;
        
        // Povezava z bazo sporočil
        private CyviVioLoggerService.CyviVioLogger _logService;
        private CyviVioUriFetcherService.CyviVioUriFetcher _uriFetcher;
		
		// Povezava z "Connection changed event" aplikacije
		public event ConnectionStatusChangeHandler ServiceConnectionChanged;

        public MessageQueue(CyviVioLoggerService.CyviVioLogger logService,
                            CyviVioUriFetcherService.CyviVioUriFetcher uriFetcher)
		{
			_logService = logService;
            _uriFetcher = uriFetcher;
			_paused = false;
			
			// Inicializiraj nit, ki pošlilja sporočila iz čakalne vrste
			_messageLoopThread = new Thread(this.MessageLoopWorker);
			// A background thread does not keep the process alive after the forms close.
			_messageLoopThread.IsBackground = true;
			_messageLoopThread.Start();
		}
		

		public void Start()
		{
			_paused = false;
		}
		
		
		public void Pause()
		{
			_paused = true;
		}

		public void AddNewMessage(Object message)
		{
			_messageQueue.Enqueue(message);
		}
		
		/// <summary>
		/// Redno preverja čakalno vrsto in pošilja sporočila, ki jih vsebuje storitvi.
		/// </summary>
		void MessageLoopWorker()
		{
			while(true) 
	        {
				// Počakaj 100ms
				Thread.CurrentThread.Join(100);
				
				while (_messageQueue.Count > 0)
				{
					Object message = _messageQueue.Dequeue();
					
					// While paused, dequeued messages are discarded, not kept for later.
					if (_paused == false)
					{
                        ConnectionStatus oldStatus = _serviceStatus;
						ConnectionStatus newStatus = SendMessageToLogServiceAndFixLogServiceUriIfPossible(message);

						switch (newStatus)
						{
							case ConnectionStatus.Ok:
							case ConnectionStatus.FetcherBad:
								_serviceStatus = newStatus;
								break;
							// Bad means the send failed and the fetcher answered, with the URL already
							// in use or a new one. The message is sent once more, and that second
							// result becomes the status.
							case ConnectionStatus.Bad:
								_serviceStatus = SendMessageToLogServiceAndFixLogServiceUriIfPossible(message);
								break;
						}

						// An Unknown result falls through the switch and leaves _serviceStatus
						// unchanged. Handlers run on this worker thread, and only when the status
						// changes.
						if (oldStatus != _serviceStatus)
						{
							if (ServiceConnectionChanged != null)
							{
								ServiceConnectionChanged(this, _serviceStatus);
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// On a WebException the fetcher is asked for the current URL. A different URL replaces
		/// _logService.Url. Either way the result is Bad, so the message is sent again, and a
		/// fetcher failure yields FetcherBad. Other exceptions are appended to errlog.txt in the
		/// working directory and yield Unknown.
		/// </summary>
		ConnectionStatus SendMessageToLogServiceAndFixLogServiceUriIfPossible(Object message)
		{
			ConnectionStatus status = ConnectionStatus.Unknown;
			try
			{
				if (message is SkypeChatMessage)
				{
					_logService.AddNewMessage((SkypeChatMessage)message);
				}
				else if (message is SkypeChatParameters)
				{
					_logService.SetChatParameters((SkypeChatParameters)message);
				}
                status = ConnectionStatus.Ok;
            }
			catch (WebException)
			{
                try
                {
                    String url = _uriFetcher.GetSkymemWebServiceUri();
                    status = ConnectionStatus.Bad;
                    if (_logService.Url != url)
                    {
                        _logService.Url = url;
                    }
                }
                catch (WebException)
                {
                    status = ConnectionStatus.FetcherBad;
                }
            }
            catch (Exception e)
            {
                File.AppendAllText("errlog.txt", e.Message + "\r\n");
            }
			return status;
		}

		~MessageQueue()
		{
			Close();
		}
		
		
		public void Close()
		{
			_messageLoopThread.Abort();
		}
	}
}
