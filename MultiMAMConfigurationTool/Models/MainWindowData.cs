/*
 * Holds the window's title and version text for binding; each setter returns early when the new
 * string equals the current one, so PropertyChanged fires only on a real change.
 */
using System.ComponentModel;

namespace MultiMAMConfigurationTool.Models
{
    internal class MainWindowData : INotifyPropertyChanged
    {
        private string title = string.Empty;
        private string version = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Title
        {
            get { return title; }
            set
            {
                // Ordinal string equality, so setting the same title twice raises one event; null
                // versus empty counts as a change.
                if (title == value)
                    return;

                title = value;
                Notify("Title");
            }
        }

        public string Version
        {
            get { return version; }
            set
            {
                if (version == value)
                    return;

                version = value;
                Notify("Version");
            }
        }

        public void Notify(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName)) return;
            if (PropertyChanged == null) return;

            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
