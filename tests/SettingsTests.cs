using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;
using ZaldaVel.Utility;

namespace ZaldaVel.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SavedSettingsAreReadBackAtTheNextStart()
        {
            string folder = Path.Combine(Hosts.Folder, "settings");
            Directory.CreateDirectory(folder);
            Configuration saved = new Configuration(folder);
            // Port 1 is never contacted; only the text has to come back unchanged.
            saved.WebServiceUrl = "http://127.0.0.1:1/logger";
            saved.WebServiceFetcherUrl = "http://127.0.0.1:1/fetcher";
            saved.NotifyMessageOn = "on {0}";
            saved.NotifyMessageOff = "off {0}";
            saved.SelectedGroup = "Work";
            saved.StartWithWindows = true;
            saved.SelectedContacts.Add("bob");
            saved.Save();

            // A second instance over the same folder, so the values come from disk and not from
            // memory.
            IConfiguration loaded = new Configuration(folder);
            loaded.Load();

            Assert.Equal("http://127.0.0.1:1/logger", loaded.WebServiceUrl);
            Assert.Equal("http://127.0.0.1:1/fetcher", loaded.WebServiceFetcherUrl);
            Assert.Equal("on {0}", loaded.NotifyMessageOn);
            Assert.Equal("off {0}", loaded.NotifyMessageOff);
            Assert.Equal("Work", loaded.SelectedGroup);
            Assert.True(loaded.StartWithWindows);
            Assert.Equal(new[] { "bob" }, loaded.SelectedContacts);
        }

        [Fact]
        public void StartWithWindowsCreatesAndRemovesTheShortcut()
        {
            UserStartUpFolder startUp = new UserStartUpFolder();
            // The program file need not exist; the shortcut is named after the file name without
            // its extension.
            string program = Path.Combine(Hosts.Folder, "ZaldaVelShortcutTest.exe");

            startUp.SetApplicationShortcutState(true, program);
            Assert.True(Link.Exists(Environment.SpecialFolder.Startup, "ZaldaVelShortcutTest"));

            startUp.SetApplicationShortcutState(false, program);
            Assert.False(Link.Exists(Environment.SpecialFolder.Startup, "ZaldaVelShortcutTest"));
        }

        [Fact]
        public void SkypeIsFoundThroughTheRegistryAndStarted()
        {
            string skype = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/Skype/bin/Skype"));
            // SkypeApplicationInfo finds the stub through this value under the current user's key.
            Registry.CurrentUser.CreateSubKey(@"Software\Skype\Phone").SetValue("SkypePath", skype);
            SkypeApplicationInfo info = new SkypeApplicationInfo();
            Assert.True(info.IsSkypeInstalled());

            // Expects no process named Skype to be running before the start.
            Assert.False(info.IsSkypeStarted());
            info.StartSkype();
            Assert.True(Hosts.WaitFor(info.IsSkypeStarted));
            // Every process named Skype is killed so the next run again starts with none running.
            foreach (Process process in Process.GetProcessesByName("Skype"))
            {
                process.Kill();
            }
        }
    }
}
