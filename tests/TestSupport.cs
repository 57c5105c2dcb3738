using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using log4net;
using log4net.Appender;
using log4net.Config;
using MultiMAMConfigurationTool.Utils;
using Xunit;

// The program's settings file, its static TCP client and its log are shared, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MultiMAMConfigurationTool
{
    /// <summary>A handler module that records what the director routes to it.</summary>
    public class RecordingManager : Manager
    {
        public override string ClassName => "MultiMAMConfigurationTool.RecordingManager";

        public readonly List<string> Received = new List<string>();

        public override void ProcessMessage(string data) => Received.Add(data);

        public override void ReceiveMessageFromDataManager(string message, object data) => Received.Add(message + ":" + data);
    }
}

namespace MultiMAMConfigurationTool.Tests
{
    internal static class TestSupport
    {
        /// <summary>Where ManagingDirector keeps Settings.xml.</summary>
        public static readonly string SettingsFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Multiple Allocation Manager", "Settings.xml");

        /// <summary>A director as Program.Main builds it, over the given settings file content (null: no file).</summary>
        public static ManagingDirector NewDirector(string settingsXml = null)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
            File.Delete(SettingsFile);
            if (settingsXml != null)
                File.WriteAllText(SettingsFile, settingsXml);
            return new ManagingDirector();
        }

        /// <summary>Collects what the program logs from now on.</summary>
        public static MemoryAppender CaptureLog()
        {
            var appender = new MemoryAppender();
            BasicConfigurator.Configure(LogManager.GetRepository(typeof(DotNetLibraries.Logging.Logger).Assembly), appender);
            return appender;
        }

        public static string[] Messages(this MemoryAppender log) => log.GetEvents().Select(e => e.RenderedMessage).ToArray();

        /// <summary>Runs a call that reaches PostMessageToUI, which fails here only as WPF's assembly cannot load.</summary>
        public static void ReachesPostMessageToUI(Action call)
        {
            var e = Assert.Throws<FileNotFoundException>(call);
            Assert.StartsWith("PresentationFramework", e.FileName);
        }

        public static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        /// <summary>The port of a loopback address where nothing listens.</summary>
        public static string ClosedAddress()
        {
            using (var listener = new Listener())
                return listener.Address;
        }
    }
}
