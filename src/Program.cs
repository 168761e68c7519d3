using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace ZaldaVel
{
	static class Program
	{
		/// <summary>
		/// Preveri Skype, naloži nastavitve in odpre glavno okno.
		/// </summary>
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			IConfiguration configuration = new Configuration(Application.StartupPath);
			configuration.Load();

			SkypeApplicationInfo skypeInfo = new SkypeApplicationInfo();
			if (!skypeInfo.IsSkypeInstalled())
			{
				if (MessageBox.Show("Skype is not installed. Open its download page?\r\n" + configuration.LinkSkypeDownload,
					"CyviVio", MessageBoxButtons.YesNo) == DialogResult.Yes)
				{
					Process.Start(configuration.LinkSkypeDownload);
				}
				return;
			}
			if (!skypeInfo.IsSkypeStarted())
			{
				skypeInfo.StartSkype();
			}

			Application.Run(new MainForm(configuration, Application.StartupPath));
		}
	}
}
