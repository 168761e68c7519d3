using System;
using System.IO;
using System.Windows.Forms;

namespace ZaldaVel.Utility
{
    class UserStartUpFolder
    {
        public void SetApplicationShortcutState(bool show, string pathToApplication)
        {
            // The shortcut is named after the application file without its extension, e.g.
            // "C:\x\App.exe" gives "App". An existing shortcut gets a false update before the
            // final call with show.
            if (Link.Exists(Environment.SpecialFolder.Startup, Path.GetFileNameWithoutExtension(pathToApplication)))
            {
                Link.Update(Environment.SpecialFolder.Startup, pathToApplication,
                    Path.GetFileNameWithoutExtension(pathToApplication), false);
            }

            Link.Update(Environment.SpecialFolder.Startup, pathToApplication,
                Path.GetFileNameWithoutExtension(pathToApplication), show);
        }
    }
}
