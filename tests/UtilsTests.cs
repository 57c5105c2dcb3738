/*
 * Tests ManagingDirector's settings file, tag reading, routing of TCP replies to handler modules,
 * password masking in the log, and manager-API mode. Each test starts from a fresh director over
 * the shared Settings.xml built by TestSupport.NewDirector. Network tests point the director at a
 * Listener with SetAddressAndPort before any Send. Replies are routed by their Own tag to a
 * dynamically created RecordingManager, whose Received list records what arrives.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MAMInfoHash;
using MultiMAMConfigurationTool.Utils;
using Xunit;

namespace MultiMAMConfigurationTool.Tests
{
    public class UtilsTests
    {
        /// <summary>
        /// Settings section that holds logon values such as DefaultUserName and IP.
        /// </summary>
        private const string LogonSection = "MultiMAMConfigurationTool.LogonDataManager";

        [Fact]
        public void SettingsAreCreatedWithDefaultsThenWrittenAddedAndReadBack()
        {
            using (var director = TestSupport.NewDirector())
            {
                Assert.True(File.Exists(TestSupport.SettingsFile));
                // With no file present, the director creates one holding defaults such as
                // DefaultUserName 1000 and IncludeHeaderVisible Yes; a key never written returns
                // the caller's default.
                Assert.Equal("1000", director.GetSetting(LogonSection, "DefaultUserName", ""));
                Assert.Equal("Yes", director.GetSetting("GUI", "IncludeHeaderVisible", ""));
                Assert.Equal("none", director.GetSetting(LogonSection, "IP", "none"));
                Assert.False(director.UseManagerConnections);

                Assert.True(director.WriteSetting(LogonSection, "DefaultUserName", "1234"));
                Assert.False(director.WriteSetting(LogonSection, "IP", "127.0.0.1"));
                Assert.True(director.AddNewSetting(LogonSection, "IP", "127.0.0.1", true));
                Assert.False(director.AddNewSettingIfNotExist(LogonSection, "IP", "127.0.0.2", true));
                Assert.True(director.AddNewSettingIfNotExist("GUI", "Theme", "Dark", true));
                // Quotes, ampersand and angle brackets must survive the write and come back
                // unchanged when the file is reloaded.
                Assert.True(director.WriteSetting("GUI", "Theme", "\"Tom\" & <Jerry>"));
            }
            // This second director is built without NewDirector, so it reads the file the first
            // one wrote and the values are checked after a reload.
            using (var director = new ManagingDirector())
            {
                Assert.Equal("1234", director.GetSetting(LogonSection, "DefaultUserName", ""));
                Assert.Equal("127.0.0.1", director.GetSetting(LogonSection, "IP", ""));
                Assert.Equal("\"Tom\" & <Jerry>", director.GetSetting("GUI", "Theme", ""));
            }
        }

        [Fact]
        public void AnExistingSettingsFileGetsMissingDefaultsAndKeepsItsValues()
        {
            // An existing file keeps its own values, such as DefaultUserName 77, while missing
            // defaults are added and saved to disk, as the file check after disposal shows.
            using (var director = TestSupport.NewDirector(
                "<Settings><GUI /><" + LogonSection + "><DefaultUserName Value=\"77\" /></" + LogonSection + "></Settings>"))
            {
                Assert.Equal("77", director.GetSetting(LogonSection, "DefaultUserName", ""));
                Assert.Equal("Yes", director.GetSetting("GUI", "IncludeHeaderVisible", ""));
            }
            Assert.Contains("IncludeHeaderVisible", File.ReadAllText(TestSupport.SettingsFile));
            // A settings file that is not well-formed XML makes the director's constructor throw
            // XmlException.
            Assert.Throws<System.Xml.XmlException>(() => TestSupport.NewDirector("<Settings>"));
        }

        [Fact]
        public void GetTagReadsTagsUnderStOnly()
        {
            using (var director = TestSupport.NewDirector())
            {
                const string reply = "<St><Cmd>MLOGIN_RESP</Cmd><Desc>Tom & Jerry</Desc><Alls><All1><SLog>5</SLog></All1></Alls></St>";
                // Paths are read relative to the St root, so a nested path like Alls/All1/SLog
                // works. A different root, a truncated document or an empty string each give the
                // caller's default.
                Assert.Equal("MLOGIN_RESP", director.GetTag(reply, Commands.TagCommand, "x"));
                Assert.Equal("Tom & Jerry", director.GetTag(reply, Commands.TagDescription, "x"));
                Assert.Equal("5", director.GetTag(reply, "Alls/All1/SLog", "x"));
                // TagSubLogin gives the default here, so it does not name the nested SLog path in
                // this reply.
                Assert.Equal("x", director.GetTag(reply, Commands.TagSubLogin, "x"));
                Assert.Equal("x", director.GetTag("<Other><Cmd>A</Cmd></Other>", Commands.TagCommand, "x"));
                Assert.Equal("x", director.GetTag("<St><Cmd>", Commands.TagCommand, "x"));
                Assert.Equal("x", director.GetTag("", Commands.TagCommand, "x"));
            }
        }

        [Fact]
        public void TcpRepliesAreRoutedToTheHandlerNamedByTheirOwnTag()
        {
            using (var server = new Listener())
            using (var director = TestSupport.NewDirector())
            {
                var handler = (RecordingManager)director.CreateDynamicManager("Tests", "MultiMAMConfigurationTool.RecordingManager");
                // An unknown class name yields null instead of throwing.
                Assert.Null(director.CreateDynamicManager("Tests", "MultiMAMConfigurationTool.NoSuchManager"));
                // The program's own assembly holds WPF types that cannot load here; its managers are still found.
                Assert.Contains(ObjectFactory.GetInheritedImplementationsAndAssemblies(typeof(Manager)),
                    i => i.ClassName == typeof(LogonDataManager).FullName);
                director.SetAddressAndPort(server.Address);

                // The Own tag names the handler by its short class name, and the reply reaches
                // RecordingManager as the full raw text.
                server.Reply = frame => "<St><Cmd>X_RESP</Cmd><Own>RecordingManager</Own></St>";
                director.Send("<St><Cmd>X_REQ</Cmd></St>");
                Assert.Equal("W<St><Cmd>X_REQ</Cmd></St>\n", server.NextFrame());
                Assert.Equal(new[] { "<St><Cmd>X_RESP</Cmd><Own>RecordingManager</Own></St>" }, handler.Received);

                // A reply naming another owner, or no owner at all, reaches no handler, so
                // Received stays at one entry.
                server.Reply = frame => "<St><Cmd>X_RESP</Cmd><Own>Someone</Own></St>";
                director.Send("<St/>");
                server.Reply = frame => "<St><Cmd>X_RESP</Cmd></St>";
                director.Send("<St/>");
                Assert.Single(handler.Received);

                // Data-manager messages are addressed by full class name and arrive as
                // message:data; an unknown name is dropped without throwing.
                director.SendMessageToDataManager("MultiMAMConfigurationTool.RecordingManager", "Hello", "data");
                director.SendMessageToDataManager("MultiMAMConfigurationTool.Nobody", "Hello", "data");
                Assert.Equal("Hello:data", handler.Received[1]);

                // After Closedown, the handler receives no further replies even when Own names it.
                handler.Closedown();
                server.Reply = frame => "<St><Cmd>X_RESP</Cmd><Own>RecordingManager</Own></St>";
                director.Send("<St/>");
                Assert.Equal(2, handler.Received.Count);
            }
        }

        [Fact]
        public void PasswordsAreMaskedInWhatIsLogged()
        {
            using (var server = new Listener())
            using (var director = TestSupport.NewDirector())
            {
                var log = TestSupport.CaptureLog();
                director.SetAddressAndPort(server.Address);
                // The server must get the real password, while every logged message shows it
                // replaced by eight asterisks.
                director.Send("<St><Cmd>MLOGIN_REQ</Cmd><MLog>1000</MLog><Pwd>s3cret</Pwd></St>");
                Assert.Contains("s3cret", server.NextFrame());
                var messages = log.Messages();
                Assert.Contains(messages, m => m.Contains("<Pwd>********</Pwd>"));
                Assert.DoesNotContain(messages, m => m.Contains("s3cret"));
            }
        }

        [Fact]
        public void ManagerModeSendsThroughTheManagerApiWithTheLoginFromMAMInfoHash()
        {
            var loginFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dat");
            // The login file is written with InfoHasher from the login and password strings, which
            // LoadManagerDetails reads back into the private login and password fields.
            File.WriteAllBytes(loginFile, new InfoHasher().Encrypt(new List<string> { "99", "manager-pw" }));
            using (var server = new Listener())
            using (var director = TestSupport.NewDirector(
                "<Settings><Protocol Value=\"Manager\" ConnectionDetailsFile=\"" + loginFile + "\" /></Settings>"))
            {
                Assert.True(director.UseManagerConnections);
                var handler = (RecordingManager)director.CreateDynamicManager("Tests", "MultiMAMConfigurationTool.RecordingManager");

                Assert.True(director.LoadManagerDetails());
                Assert.Equal(99, TestSupport.Field<int>(director, "_managerLogin"));
                Assert.Equal("manager-pw", TestSupport.Field<string>(director, "_managerPassword"));
                director.SetAddressAndPort(server.Address);
                // In manager mode the request still reaches the server framed as W, XML and
                // newline, and the reply is routed by Own as in plain TCP mode; PingManager then
                // returns 0.
                server.Reply = frame => "<St><Cmd>GET_MDATA_RESP</Cmd><Own>RecordingManager</Own><MLog>1000</MLog></St>";
                director.Send("<St><Cmd>GET_MDATA_REQ</Cmd><MLog>1000</MLog></St>");
                Assert.Equal("W<St><Cmd>GET_MDATA_REQ</Cmd><MLog>1000</MLog></St>\n", server.NextFrame());
                Assert.Equal(new[] { "<St><Cmd>GET_MDATA_RESP</Cmd><Own>RecordingManager</Own><MLog>1000</MLog></St>" }, handler.Received);
                Assert.Equal(0, director.PingManager());

                // A manager login the server side refuses stops the send.
                Assert.False(director.LoginToMaster(0, "manager-pw"));
                director.Send("<St/>");
                Assert.Single(handler.Received);
            }
            // A non-numeric login in the file makes LoadManagerDetails return false; here the
            // protocol value is written in lowercase.
            File.WriteAllBytes(loginFile, new InfoHasher().Encrypt(new List<string> { "not-a-number", "pw" }));
            using (var director = TestSupport.NewDirector("<Settings><Protocol Value=\"manager\" ConnectionDetailsFile=\"" + loginFile + "\" /></Settings>"))
                Assert.False(director.LoadManagerDetails());
            File.Delete(loginFile);
        }
    }
}
