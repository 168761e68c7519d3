using System.Collections.Generic;

namespace ZaldaVel
{
	/// <summary>
	/// Nastavitve aplikacije, kot jih vidi glavno okno.
	/// </summary>
	interface IConfiguration
	{
		IList<string> SelectedContacts { get; set; }
		string WebServiceUrl { get; set; }
		string WebServiceFetcherUrl { get; set; }
		string NotifyMessageOn { get; set; }
		string NotifyMessageOff { get; set; }
		string SelectedGroup { get; set; }
		string LinkSkypeDownload { get; set; }
		bool StartWithWindows { get; set; }
		void Load();
		void Save();
	}
}
