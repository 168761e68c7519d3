using System;
using System.IO;

namespace ZaldaVel.Utility
{
    /// <summary>
    /// A shortcut in a special folder, kept as an Internet Shortcut (.url) file that points at the program.
    /// </summary>
    static class Link
    {
        static string PathOf(Environment.SpecialFolder folder, string name)
        {
            string directory = Environment.GetFolderPath(folder);
            if (directory == "")
            {
                // Mono names no Startup folder: take the one that Windows keeps under the roaming application data.
                directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "Microsoft", "Windows", "Start Menu", "Programs", folder.ToString());
            }
            return Path.Combine(directory, name + ".url");
        }

        public static bool Exists(Environment.SpecialFolder folder, string name)
        {
            return File.Exists(PathOf(folder, name));
        }

        /// <summary>
        /// Creates the shortcut to targetPath when create is true, otherwise removes it.
        /// </summary>
        public static void Update(Environment.SpecialFolder folder, string targetPath, string name, bool create)
        {
            string path = PathOf(folder, name);
            if (create)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, "[InternetShortcut]\r\nURL=" + new Uri(targetPath).AbsoluteUri + "\r\n");
            }
            else if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
    }
}
