using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace ZaldaVel
{
	/// <summary>
	/// Preverja, ali je skype nameščen in ali teče.
	/// </summary>
	class SkypeApplicationInfo
	{
		string _skypePath;
		
		public SkypeApplicationInfo()
		{
			// This reads HKCU\Software\Skype\Phone, value SkypePath. Any missing key leaves
			// _skypePath null, so IsSkypeInstalled returns false.
			RegistryKey RegKey = Registry.CurrentUser.OpenSubKey("Software");
			if (RegKey == null)
			{
				return;
			}
			
			RegKey = RegKey.OpenSubKey("Skype");
			if (RegKey == null)
			{
				return;
			}
			
			RegKey = RegKey.OpenSubKey("Phone");
			if (RegKey == null)
			{
				return;
			}
			
			_skypePath = (string)RegKey.GetValue("SkypePath");
		}

		public bool IsSkypeInstalled()
		{
			if (_skypePath == null)
			{
				return false;
			}
			
			if (File.Exists(_skypePath))
			{
				return true;
			}
			
			return false;
		}

		public bool IsSkypeStarted()
		{
			// This matches processes named exactly "Skype", with no extension. It is true if at
			// least one is running.
			return (Process.GetProcessesByName("Skype").Length > 0);
		}

		public void StartSkype()
		{
			Process.Start(_skypePath);
		}
	}
}
