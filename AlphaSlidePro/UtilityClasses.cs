using System;
using System.Diagnostics;
using System.IO;

namespace AlphaSlidePro
{
    public static class UtilityClasses
    {
        // The app's own folder for its settings file; Xamarin.Essentials' FileSystem is not used.
        public static string SettingFolder
        {
            get
            {
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "AlphaSlidePro");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        public static void Log(string message)
        {
            Debug.WriteLine(message);
        }

        // The text after the last separator in line, or null when line holds none.
        public static string getLastOctet(string line, string separator)
        {
            int index = line.LastIndexOf(separator, StringComparison.Ordinal);
            return index < 0 ? null : line.Substring(index + separator.Length);
        }
    }
}
