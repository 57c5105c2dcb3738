// Stand-in for the Windows Script Host's shell object: CreateShortcut returns a shortcut that Save writes to its
// file. The file is a plain "Name=value" list of the shortcut's target, description and icon, not a shell link.
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string Description { get; set; }
        string IconLocation { get; set; }
        void Save();
    }

    public class WshShell
    {
        /// <summary>Opens the shortcut at path, with the values already saved there; nothing is written until Save.</summary>
        public object CreateShortcut(string path)
        {
            var shortcut = new Shortcut { FullName = path };
            if (File.Exists(path))
            {
                foreach (string line in File.ReadAllLines(path))
                {
                    string[] pair = line.Split(new[] { '=' }, 2);
                    if (pair[0] == "TargetPath") shortcut.TargetPath = pair[1];
                    if (pair[0] == "Description") shortcut.Description = pair[1];
                    if (pair[0] == "IconLocation") shortcut.IconLocation = pair[1];
                }
            }
            return shortcut;
        }

        private sealed class Shortcut : IWshShortcut
        {
            public string FullName;
            public string TargetPath { get; set; } = string.Empty;
            public string Description { get; set; } = string.Empty;
            public string IconLocation { get; set; } = string.Empty;

            public void Save()
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FullName)));
                File.WriteAllLines(FullName, new[] { "TargetPath=" + TargetPath, "Description=" + Description, "IconLocation=" + IconLocation });
            }
        }
    }
}
