// Stand-in for the Windows Script Host's COM library (IWshRuntimeLibrary), which no
// package registry serves and which needs Windows. It holds only what installTasks calls:
// WshShellClass.CreateShortcut and IWshShortcut. Save writes the shortcut as plain
// "Name=value" lines at its path instead of the binary .lnk format.
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string Description { get; set; }
        string WorkingDirectory { get; set; }
        string Hotkey { get; set; }
        string IconLocation { get; set; }
        void Save();
    }

    public class WshShellClass
    {
        public object CreateShortcut(string PathLink)
        {
            return new WshShortcut(PathLink);
        }
    }

    class WshShortcut : IWshShortcut
    {
        private string strPath;

        internal WshShortcut(string PathLink)
        {
            strPath = PathLink;
        }

        public string TargetPath { get; set; }
        public string Description { get; set; }
        public string WorkingDirectory { get; set; }
        public string Hotkey { get; set; }
        public string IconLocation { get; set; }

        public void Save()
        {
            File.WriteAllLines(strPath, new string[] { "TargetPath=" + TargetPath, "Description=" + Description,
                "WorkingDirectory=" + WorkingDirectory, "Hotkey=" + Hotkey, "IconLocation=" + IconLocation });
        }
    }
}
