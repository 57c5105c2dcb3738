/*
 * Checks two model types. AllocationData stores its money properties as strings reformatted to two
 * decimals and raises PropertyChanged on every set. ConnectionsDictionary renames entries under
 * new keys, updates connection status, and relays each connection's PropertyChanged to its own
 * subscribers.
 */
using System;
using System.Collections.Generic;
using MultiMAMConfigurationTool.Models;
using Xunit;

namespace MultiMAMConfigurationTool.Tests
{
    public class ModelTests
    {
        [Fact]
        public void AllocationMoneyIsFormattedAndEverySetIsNotified()
        {
            var data = new AllocationData();
            var changed = new List<string>();
            data.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            // Worked values: 1234.5 becomes 1,234.50, -0.005 becomes -0.01 and null becomes 0.00.
            // Setting Balance again to an equal value still raises an event, so the list holds
            // Balance twice.
            data.Balance = "1234.5";
            data.Equity = "-0.005";
            data.FreeMargin = null;
            data.Balance = "1234.50";
            data.Excluded = 2;
            Assert.Equal("1,234.50", data.Balance);
            Assert.Equal("-0.01", data.Equity);
            Assert.Equal("0.00", data.FreeMargin);
            Assert.Equal(new[] { "Balance", "Equity", "FreeMargin", "Balance", "Excluded" }, changed);
            // Text that is not a number makes the setter throw FormatException.
            Assert.Throws<System.FormatException>(() => data.Margin = "n/a");
        }

        [Fact]
        public void ConnectionsAreRenamedAndTheirStatusChanged()
        {
            var connections = new ConnectionsDictionary();
            var connection = new Connection { ConnectionName = "127.0.0.1:443", ConnectionState = "Not connected" };
            connections.Add(connection.ConnectionName, connection);
            var changes = new List<string>();
            connections.PropertyChanged += (s, e) => changes.Add(((Connection)s).ConnectionName + ":" + e.PropertyName);

            // Renaming to the same name and renaming an unknown key both raise nothing; only the
            // real rename below produces the ConnectionName event.
            connections.ChangeConnectionName("127.0.0.1:443", "127.0.0.1:443");
            connections.ChangeConnectionName("unknown", "x");
            connections.ChangeConnectionName("127.0.0.1:443", "10.1.1.1:4430");
            Assert.Same(connection, connections["10.1.1.1:4430"]);
            Assert.False(connections.ContainsKey("127.0.0.1:443"));
            connections.Add("taken", new Connection { ConnectionName = "taken" });
            // A rename onto an existing key throws and leaves the entry under its old key with its
            // old name.
            Assert.Throws<ArgumentException>(() => connections.ChangeConnectionName("10.1.1.1:4430", "taken"));
            Assert.Same(connection, connections["10.1.1.1:4430"]);
            Assert.Equal("10.1.1.1:4430", connection.ConnectionName);

            connections.ChangeConnectionStatus("10.1.1.1:4430", "Invalid Server");
            // Setting the same status twice still notifies twice, while an unknown key is ignored
            // without an event.
            connections.ChangeConnectionStatus("10.1.1.1:4430", "Invalid Server");
            connections.ChangeConnectionStatus("unknown", "Logged on");
            Assert.Equal("Invalid Server", connection.ConnectionState);
            Assert.Equal(new[] { "10.1.1.1:4430:ConnectionName", "10.1.1.1:4430:ConnectionState", "10.1.1.1:4430:ConnectionState" }, changes);
        }
    }
}
