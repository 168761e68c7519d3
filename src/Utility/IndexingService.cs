using System;
using System.IO;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.QueryParsers.Classic;
using Lucene.Net.Search;
using SKYPE4COMLib;
using System.Collections.Generic;
using System.Threading;

namespace ZaldaVel.Utility
{
    class IndexingService
    {
        Thread _messageLoopThread;
        Thread _reindexThread;

        /// <summary>
        /// The same analyzer serves writing and query parsing, so query terms are tokenised like
        /// the indexed text.
        /// </summary>
        StandardAnalyzer _standardAnalyzer = new StandardAnalyzer(Lucene.Net.Util.LuceneVersion.LUCENE_48);
        Queue<SearchResult> _messageQueue = new Queue<SearchResult>();
        // Held by the worker's first merge and each batch, a search, and a reindex until its new
        // directory stands.
        object _indexLock = new object();
        QueryParser _queryParser;
        string _indexDirectoryPath;
        bool _pauseDequeing;

        internal delegate void IndexingStartedHandler(int chatCount);
        internal delegate void IndexingProgressHandler();
        internal delegate void IndexingFinishedHandler();

        public event IndexingStartedHandler IndexingStarted;
        public event IndexingProgressHandler IndexingProgress;
        public event IndexingFinishedHandler IndexingFinished;
        
        public IndexingService(string indexDirectoryPath)
        {
            _indexDirectoryPath = indexDirectoryPath;
            // Unqualified query terms search MessageBody. Other fields need an explicit prefix
            // such as ChatTopic:word.
            _queryParser = new QueryParser(Lucene.Net.Util.LuceneVersion.LUCENE_48, "MessageBody", _standardAnalyzer);

            if (IndexDirectoryExists() == false || IndexIsEmpty())
            {
                CreateNewIndexDirectory();
            }

            _messageLoopThread = new Thread(this.MessageLoopWorker);
            _messageLoopThread.SetApartmentState(ApartmentState.STA);
            _messageLoopThread.IsBackground = true;
            _messageLoopThread.Start();
        }

        public void AddNewMessage(SearchResult message)
        {
            lock (_messageQueue)
            {
                _messageQueue.Enqueue(message);
            }
        }
        
        /// <summary>
        /// Redno preverja čakalno vrsto in dodaja sporočila, ki jih vsebuje, v indeks.
        /// </summary>
        void MessageLoopWorker()
        {
            // Ko se program zažene se indeks obseže toliko kolikor se je urinil ko je bil ugasnjen.
            // Če je bilo veliko sporočil v indeksu nadaljevanje z work-em lahko povzroči veliko spominsko prenapako.
            IndexWriter writer;
            // A reindex clicked meanwhile waits until this merge is done.
            lock (_indexLock)
            {
                writer = new IndexWriter(Lucene.Net.Store.FSDirectory.Open(_indexDirectoryPath), new IndexWriterConfig(Lucene.Net.Util.LuceneVersion.LUCENE_48, _standardAnalyzer) { OpenMode = OpenMode.APPEND });
                // The constructor has already ensured the directory holds an index, so opening with
                // OpenMode.APPEND succeeds here.
                writer.ForceMerge(1);      // seems to be the thing that prevents crush after 24 hours run
                writer.Dispose();
            }

            int loopStep = 0;       // Določuje ali se izvede optimizacija indeksa ali ne
            
            while(true) 
	        {
                // This polls the queue every 50 ms.
                Thread.CurrentThread.Join(50);

                lock (_indexLock)
                {
                    // During a reindex nothing is dequeued. Queued messages wait and go into the new
                    // index afterwards.
                    if (IsReindexInProgress == false)
                    {
                        try
                        {
                            // "Dequeing" is not paused
                            if (_messageQueue.Count > 0)
                            {
                                writer = new IndexWriter(Lucene.Net.Store.FSDirectory.Open(_indexDirectoryPath), new IndexWriterConfig(Lucene.Net.Util.LuceneVersion.LUCENE_48, _standardAnalyzer) { OpenMode = OpenMode.APPEND });
                                try
                                {
                                    while (_messageQueue.Count > 0)
                                    {
                                        SearchResult message;
                                        lock (_messageQueue)
                                        {
                                            message = _messageQueue.Dequeue();
                                        }
                                        AddMessageToIndex(message, writer);

                                        loopStep++;
                                    }
                                    // loopStep counts messages across batches and is only checked after a
                                    // batch. Example: batches of 40, 40 and 30 trigger an optimize after
                                    // the third (110), and the counter resets to 0.
                                    if (loopStep >= 100)
                                    {
                                        loopStep = 0;
                                        writer.ForceMerge(1);
                                    }
                                }
                                finally
                                {
                                    // Closed after a failure too, so its write lock is released and
                                    // what was added is kept.
                                    writer.Dispose();
                                }
                            }
                        }
                        catch (IOException)
                        {
                        }
                    }
                }
            }
		}

        private void AddMessageToIndex(SearchResult message, IndexWriter indexWriter)
        {
            // Pauses 1 ms per message.
            Thread.CurrentThread.Join(1);
            Document doc = new Document();
            doc.Add(new TextField("MessageBody", message.MessageBody, Field.Store.YES));
            doc.Add(new TextField("ChatName", message.ChatName, Field.Store.YES));
            doc.Add(new TextField("ChatTopic", message.ChatTopic, Field.Store.YES));
            doc.Add(new TextField("MessageSender", message.MessageSender, Field.Store.YES));

            indexWriter.AddDocument(doc);
        }

        public bool IndexDirectoryExists()
        {
            return Directory.Exists(_indexDirectoryPath);
        }

        public bool IndexIsEmpty()
        {
            // Only files directly in the index directory are counted.
            return (Directory.GetFiles(_indexDirectoryPath).Length == 0);
        }

        /// <summary>
        /// The whole directory is deleted, then an empty index is created with OpenMode.CREATE.
        /// </summary>
        private void CreateNewIndexDirectory()
        {
            if (IndexDirectoryExists())
            {
                Directory.Delete(_indexDirectoryPath, true);
            }

            Directory.CreateDirectory(_indexDirectoryPath);

            IndexWriter indexWriter = new IndexWriter(Lucene.Net.Store.FSDirectory.Open(_indexDirectoryPath), new IndexWriterConfig(Lucene.Net.Util.LuceneVersion.LUCENE_48, _standardAnalyzer) { OpenMode = OpenMode.CREATE });
            indexWriter.Dispose();
        }

        public void ReindexAllMessagesInSkypeHistoryAsync()
        {
            // A second call while a reindex runs returns without starting another thread.
            if (_pauseDequeing == true)
            {
                // Reindex already in progress
                return;
            }
            _pauseDequeing = true;

            _reindexThread = new Thread(this.ReindexAllMessagesInSkypeHistory);
            // The Skype COM object is created on this thread, hence the STA apartment.
            _reindexThread.SetApartmentState(ApartmentState.STA);
            _reindexThread.Start();
        }

        public void ReindexAllMessagesInSkypeHistory()
        {
            // The reindex must wait because the directory is deleted below. An open writer or
            // searcher would otherwise lose its files. The lock waits for a batch or a search that
            // holds it, and keeps new ones out until the directory is made anew.
            lock (_indexLock)
            {
                _pauseDequeing = true;      // stop removing messages from the queue

                CreateNewIndexDirectory();
            }

            IndexWriter indexWriter = new IndexWriter(Lucene.Net.Store.FSDirectory.Open(_indexDirectoryPath), new IndexWriterConfig(Lucene.Net.Util.LuceneVersion.LUCENE_48, _standardAnalyzer) { OpenMode = OpenMode.CREATE });
            try
            {
                Skype skype = new Skype();

                if (IndexingStarted != null)
                {
                    // Progress is raised once per chat, so its count equals this chatCount. All three
                    // events run on the reindex thread.
                    IndexingStarted(skype.Chats.Count);
                }

                foreach (Chat chat in skype.Chats)
                {
                    foreach (ChatMessage message in chat.Messages)
                    {
                        AddMessageToIndex(new SearchResult(message), indexWriter);
                    }
                    if (IndexingProgress != null)
                    {
                        IndexingProgress();
                    }
                }

                indexWriter.ForceMerge(1);
            }
            finally
            {
                // Also after a failure, so the write lock is released and new messages are
                // indexed again.
                indexWriter.Dispose();

                // The flag is cleared before IndexingFinished, so handlers already see
                // IsReindexInProgress as false.
                _pauseDequeing = false;
            }

            if (IndexingFinished != null)
            {
                IndexingFinished();
            }
        }
        
        /// Search for a specific word, return document collection        
        public Document[] SearchFor(string query)
        {
            // Searches take turns with the worker's batches and with the start of a reindex.
            Monitor.Enter(_indexLock);
            IndexReader reader = null;
            try
            {
                Query q = _queryParser.Parse(query);

                reader = DirectoryReader.Open(Lucene.Net.Store.FSDirectory.Open(_indexDirectoryPath));
                IndexSearcher searcher = new IndexSearcher(reader);
                TopDocs hits = searcher.Search(q, Math.Max(1, reader.MaxDoc));

                // Every hit is loaded at once, so a broad query loads all matching documents.
                Document[] documents = new Document[hits.ScoreDocs.Length];

                for (int i = 0; i < hits.ScoreDocs.Length; i++)
                {
                    documents[i] = searcher.Doc(hits.ScoreDocs[i].Doc);
                }

                return documents;
            }
            catch (Lucene.Net.QueryParsers.Classic.ParseException)
            {
                // A query that cannot be parsed gives no results instead of an exception.
                return new Document[0];     // Razen ko je samo '-' se ni pretvoril v '"-"'
            }
            catch (IOException)
            {
                return new Document[0];
            }
            finally
            {
                // The reader is closed and the lock released on every path, including failures, so
                // a waiting reindex is not blocked.
                if (reader != null)
                {
                    reader.Dispose();
                }
                Monitor.Exit(_indexLock);
            }
        }

        public bool IsReindexInProgress
        {
            get
            {
                return _pauseDequeing;
            }
        }

		~IndexingService()
		{
			Close();
		}
		
		
		public void Close()
		{
			if (_messageLoopThread != null)
            {
                _messageLoopThread.Abort();
            }
			
            if (_reindexThread != null)
            {
                _reindexThread.Abort();
            }
		}
	}
}
