/*
 * Keeps connections keyed by name and lets callers rename them or change their state while raising
 * PropertyChanged. The key must track each Connection's ConnectionName, so renaming removes the
 * entry and re-adds it under the new key. Events carry the affected Connection as sender, not the
 * dictionary, and name which of the two properties changed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace MultiMAMConfigurationTool.Models
{
    public sealed class ConnectionsDictionary : Dictionary<string, Connection>, INotifyPropertyChanged
    {
        /// <summary>
        /// Property names reported in PropertyChangedEventArgs by the methods below.
        /// </summary>
        public const string PropertyConnectionName = "ConnectionName";
        public const string PropertyConnectionState = "ConnectionState";
        public const string PropertyUserId = "UserID";
        public const string PropertyUserSettings = "UserSettings";

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        public void ChangeConnectionName(string connectionName, string newName)
        {
            if (connectionName == null) { throw new ArgumentNullException("connectionName"); }
            if (newName == null) { throw new ArgumentNullException("newName"); }

            // An unknown name is ignored silently rather than thrown.
            if (!ContainsKey(connectionName)) { return; }

            var dictionaryValue = this[connectionName];
            // Renaming to the current name does nothing and raises no event.
            if (dictionaryValue.ConnectionName == newName) { return; }

            // A name already in use is refused before anything changes, so no connection is lost.
            if (ContainsKey(newName)) { throw new ArgumentException("A connection with this name already exists", "newName"); }

            // need to remove the key (as key = connectionName) before updating the value within and adding it back to the 
            // dictionary with a new key
            Remove(connectionName);
            dictionaryValue.ConnectionName = newName;
            Add(newName, dictionaryValue);
            // Raised only once the entry is back under its new key, so handlers can look it up by
            // newName.
            OnPropertyChanged(dictionaryValue, PropertyConnectionName);
        }

        public void ChangeConnectionStatus(string connectionName, string newState)
        {
            if (connectionName == null) { throw new ArgumentNullException("connectionName"); }
            if (newState == null) { throw new ArgumentNullException("newState"); }

            // Unknown names are ignored; a known one is updated and notified even when the state
            // is unchanged.
            if (!ContainsKey(connectionName)) { return; }

            var dictionaryValue = this[connectionName];
            dictionaryValue.ConnectionState = newState;
            OnPropertyChanged(dictionaryValue, PropertyConnectionState);
        }

        #region Private Methods

        /// <summary>
        /// The sender is the Connection, so handlers must cast it to find which entry changed.
        /// </summary>
        private void OnPropertyChanged(Connection connectionObj, string property)
        {
            if (connectionObj == null) { throw new ArgumentNullException("connectionObj"); }
            if (property == null) { throw new ArgumentNullException("property"); }

            if (PropertyChanged != null)
            {
                PropertyChanged(connectionObj, new PropertyChangedEventArgs(property));
            }
        }

        #endregion
    }
}
