using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace ZaldaVel
{
	/// <summary>
	/// Hrani in upravlja z nastavitvami CyviVio aplikacije.
	/// </summary>
	class Configuration : IConfiguration
	{
		const string FileName = "Configuration.xml";
		/// <summary>
		/// The default constructor resolves Configuration.xml against the current working
		/// directory.
		/// </summary>
		string _fileName = FileName;
		
		bool _startWithWindows;
		
		string _selectedGroup;
		
		string _linkDownloadSkype;

        XmlDocument _xml;

        public Configuration()
        {
            _selectedContacts = new List<string>();
            // Only the URL starts as an empty string. The other strings stay null until Load or a
            // setter assigns them.
            _webServiceUrl = "";
        }

        public Configuration(string directoryPath)
        {
            _fileName = Path.Combine(directoryPath, FileName);
            _selectedContacts = new List<string>();
            _webServiceUrl = "";
        }

        /// <summary>
        /// Seznam izbranih stikov.
        /// </summary>
		IList<string> _selectedContacts;
		/// <summary>
		/// The setter replaces the reference. Load always swaps in a new list, so lists held
		/// elsewhere stop tracking the configuration.
		/// </summary>
		public IList<string> SelectedContacts
		{
			get
			{
				return _selectedContacts;
			}
			set
			{
				_selectedContacts = value;
			}
		}
		
		string _webServiceUrl;
		
		/// <summary>
		/// URL do storitve CyviVioLoggerService.
		/// </summary>
		public string WebServiceUrl
		{
			get
			{
				return _webServiceUrl;
			}
			set
			{
				_webServiceUrl = value;
			}
		}
		
		string _webServiceFetcherUrl;

        /// <summary>
        /// URL do storitve CyviVioUriFetcherService
        /// </summary>
        public string WebServiceFetcherUrl
		{
			get
			{
				return _webServiceFetcherUrl;
			}
			set
			{
				_webServiceFetcherUrl = value;
			}
		}
		
		string _notifyMessageOn;
		
		/// <summary>
		/// Sporočilo "Named chat on"
		/// </summary>
		public string NotifyMessageOn
		{
			get
			{
				return _notifyMessageOn;
			}
			set
			{
				_notifyMessageOn = value;
			}
		}
		
		string _notifyMessageOff;
		
		/// <summary>
		/// Sporočilo "Named chat off"
		/// </summary>
		public string NotifyMessageOff
		{
			get
			{
				return _notifyMessageOff;
			}
			set
			{
				_notifyMessageOff = value;
			}
		}
		
		
		/// <summary>
		/// Izbrana grupa v Skypeu.
		/// </summary>
		public string SelectedGroup
		{
			get
			{
				return _selectedGroup;
			}
			set
			{
				_selectedGroup = value;
			}
		}

		/// <summary>
		/// Povezava, s katere se prenese Skype.
		/// </summary>
		public string LinkSkypeDownload
		{
			get
			{
				return _linkDownloadSkype;
			}
			set
			{
				_linkDownloadSkype = value;
			}
		}
		
		public bool StartWithWindows
		{
			get
			{
				return _startWithWindows;
			}
			set
			{
                _startWithWindows = value;
			}
		}


		/// <summary>
		/// An element missing from the file keeps the field's current value. The exceptions are
		/// StartWithWindows, which becomes false, and SelectedContacts, which becomes an empty
		/// list.
		/// </summary>
		public void Load()
		{
			LoadXmlDocument();

            ReadSimpleElement(ref _webServiceUrl, "/Configuration/WebService");
            ReadSimpleElement(ref _webServiceFetcherUrl, "/Configuration/WebServiceFetcher");
            ReadSimpleElement(ref _linkDownloadSkype, "/Configuration/LinkSkypeDownload");
            ReadSimpleElement(ref _notifyMessageOn, "/Configuration/NotificationMessage/On");
            ReadSimpleElement(ref _notifyMessageOff, "/Configuration/NotificationMessage/Off");
            ReadSimpleElement(ref _selectedGroup, "/Configuration/SelectedGroup");
            ReadSimpleElementBool(ref _startWithWindows, "/Configuration/StartWithWindows");

            ReadSelectedContacts();
		}

        /// <summary>
        /// Naloži datoteko Configuration.xml v pomnilnik.
        /// </summary>
        private void LoadXmlDocument()
        {
			_xml = new XmlDocument();
			// With no resolver, the document does not fetch external DTDs or entities while
			// loading.
			_xml.XmlResolver = null;
            // With no file present, Save writes the current in-memory values, so the Load below
            // reads back those defaults.
            if (!File.Exists(_fileName))
            {
                Save();
            }
			_xml.Load(_fileName);
        }

        /// <summary>
        /// Prebere podan niz elementa.
        /// </summary>
        /// <param name="elementData">Niz, do katerega se zapiše element</param>
        /// <param name="xpath">XPath na podan element</param>
        private void ReadSimpleElement(ref string elementData, string xpath)
        {
            XmlNode node = _xml.SelectSingleNode(xpath);
            if (node != null)
            {
                // An empty element yields "", which does overwrite the field.
                elementData = node.InnerText;
            }
        }

        /// <summary>
        /// Prebere izbrane kontakte
        /// </summary>
        private void ReadSelectedContacts()
        {
            _selectedContacts = new List<string>();
            XmlNodeList nodes = _xml.SelectNodes("/Configuration/SelectedContacts/SkypeContact");

            foreach (XmlNode node in nodes)
            {
                _selectedContacts.Add(node.InnerText);
            }
        }

        private void ReadSimpleElementBool(ref bool elementData, string xpath)
        {
            string value = "";
            ReadSimpleElement(ref value, xpath);
            // Only the exact lowercase "true", as written by WriteSimpleElementBool, reads as
            // true. "True" or "1" read as false.
            elementData = (value == "true");
        }

        XmlTextWriter _xmlWriter;
		
		/// <summary>
		/// Each Save rewrites the whole file. Null strings are written as empty elements, which
		/// Load reads back as empty strings.
		/// </summary>
		public void Save()
		{
			WriteXmlDocumentHeading();

            WriteSimpleElement("WebService", _webServiceUrl);
            WriteSimpleElement("WebServiceFetcher", _webServiceFetcherUrl);
            WriteSimpleElement("LinkSkypeDownload", _linkDownloadSkype);

            // The wrapper element must match the /Configuration/NotificationMessage/On and /Off
            // paths read by Load.
            _xmlWriter.WriteStartElement("NotificationMessage");
            WriteSimpleElement("On", _notifyMessageOn);
            WriteSimpleElement("Off", _notifyMessageOff);
            _xmlWriter.WriteEndElement();

            WriteSimpleElement("SelectedGroup", _selectedGroup);
            WriteSimpleElementBool("StartWithWindows", _startWithWindows);

            WriteSelectedContacts();

            WriteXmlDocumentEnding();
		}

        /// <summary>
        /// Zapiše začetek datoteke Configuration.xml
        /// </summary>
        private void WriteXmlDocumentHeading()
        {
            _xmlWriter = new XmlTextWriter(_fileName, Encoding.UTF8);
            _xmlWriter.Formatting = Formatting.Indented;

            _xmlWriter.WriteStartDocument();
            _xmlWriter.WriteStartElement("Configuration");
        }

        private void WriteSimpleElement(string elementName, string elementData)
        {
            _xmlWriter.WriteStartElement(elementName);
            _xmlWriter.WriteString(elementData);
            _xmlWriter.WriteEndElement();
        }

        private void WriteSimpleElementBool(string elementName, bool elementData)
        {
            string tempData = "false";
            if (elementData)
            {
                tempData = "true";
            }
            WriteSimpleElement(elementName, tempData);
        }

        /// <summary>
        /// Zapiše seznam izbranih kontaktov
        /// </summary>
        private void WriteSelectedContacts()
        {
            _xmlWriter.WriteStartElement("SelectedContacts");
            foreach (String contact in _selectedContacts)
            {
                _xmlWriter.WriteStartElement("SkypeContact");
                _xmlWriter.WriteString(contact);
                _xmlWriter.WriteEndElement();
            }
            _xmlWriter.WriteEndElement();
        }

        private void WriteXmlDocumentEnding()
        {
            _xmlWriter.WriteEndElement();
            // Close flushes the output and releases the file for the next Load.
            _xmlWriter.Close();
        }
	}
}
