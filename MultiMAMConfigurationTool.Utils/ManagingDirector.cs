/*
 * Central hub that loads an XML settings file, keeps the registered Manager objects keyed by class
 * name, and passes messages between them and a server. The constructor loads or creates the
 * settings file, attaches to the TCP socket's DataReceived event, and reads
 * /Settings/Protocol/@Value to choose the transport. When that value is "manager" in any case,
 * Send sends each message through the MT4Manager connection, logging in first, and passes the
 * reply to the same handler the socket uses; otherwise Send writes to the socket. For each
 * incoming text, the handler reads St/Own, adds the prefix "MultiMAMConfigurationTool." and hands
 * the text to the matching manager's ProcessMessage. Settings live at Settings/section/setting,
 * with the value stored in a Value attribute.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.XPath;
using DotNetLibraries.Logging;
using Elviria.MT4Net;
using MAMInfoHash;
using Path = System.IO.Path;

namespace MultiMAMConfigurationTool.Utils
{
    /// <summary>
    /// Close shuts the socket down and sets it to null. After that, Dispose returns at once;
    /// otherwise Dispose detaches the handler and disposes the socket.
    /// </summary>
    public sealed class ManagingDirector:IDisposable
    {
        public ManagingDirector() : this( string.Empty ) { }

        /// <summary>
        /// If the directory is absent, this calls CreateDirectory up to 10 times, sleeping 100 ms
        /// after each call, until the directory appears, so it waits about one second at most. Any
        /// exception ends the attempts quietly. The result is whether the directory exists at the
        /// end, so a directory that already exists returns true without any call.
        /// </summary>
        private bool TryCreateDirectory( string directory )
        {
            if ( !Directory.Exists( directory ) )
            {
                try
                {
                    int attempts    = 0;
                    int maxAttempts = 10;
                    do
                    {
                        Directory.CreateDirectory( directory );
                        Thread.Sleep( 100 );
                        attempts++;
                    } while ( attempts < maxAttempts && !Directory.Exists( directory ) );
                }
                catch ( Exception )
                {
                }
            }

            return Directory.Exists( directory );
        }

        /// <summary>
        /// The order of these steps matters. The logger starts before anything logs, and the
        /// settings document must be loaded before GetSetting and CheckUsingManagerPlugin read it.
        /// LoadXml rethrows on a malformed file, so construction fails in that case.
        /// </summary>
        public ManagingDirector( string directory )
        {
            Logger.Initialize();

            // WorkingDirectory is called on the MT4Manager only when this folder exists or could
            // be created.
            string myAppData = "C:\\ProgramData\\Multiple Allocation Manager";
            if ( TryCreateDirectory( myAppData ) )
            {
                _manager.WorkingDirectory( myAppData );
            }

            MasterLogin = string.Empty;

            if ( !string.IsNullOrEmpty( directory ) )
            {
                _strSettingsFileName = System.IO.Path.Combine( directory, "Settings.xml" );
            }
            else
            {
                _strSettingsFileName = System.IO.Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "Settings.xml" );
            }
            // The path used for loading and saving is the Multiple Allocation Manager folder under
            // the common application data folder, for example C:\ProgramData\Multiple Allocation
            // Manager\Settings.xml.
            _strSettingsFileName =
                System.IO.Path.Combine( System.Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData ), "Multiple Allocation Manager",
                    "Settings.xml" );


            Logger.LogInfo( "Settings Filename = " + _strSettingsFileName );

            // Loads the file, or creates it with default sections when it does not exist, which
            // also sets _xmlDoc.
            LoadXml( _strSettingsFileName );
            _socket.Initialize( this );
            string strJournalDebugLevel = GetSetting( "System", "GlobalJournalLevel", "Debug" );
            // Socket replies go through the same routing that Send uses for replies from the
            // manager connection.
            _socket.DataReceived     += SocketDataReceived;

            _useManagerConnection = CheckUsingManagerPlugin();
        }

        /// <summary>
        /// Returns true only when /Settings/Protocol has a Value attribute equal to "manager",
        /// ignoring case. A missing attribute, any other value, or any exception, such as having no
        /// loaded document, selects the socket transport.
        /// </summary>
        private bool CheckUsingManagerPlugin()
        {
            try
            {
                XmlNode nd = _xmlDoc.SelectSingleNode( "/Settings/Protocol/@Value" );
                if ( nd == null )
                {
                    Logger.LogInfo( "Protocol type setting not found in settings file. Taking Telnet as the default." );
                    return false;
                }

                Logger.LogInfo( "Protocol type would be: " + nd.Value );

                return nd.Value.ToLower().Equals( "manager" );
            }
            catch ( Exception e )
            {
                Logger.LogError( "Error reading setting for protocol version: " + e.Message );
                return false;
            }
        }

        public static string MachineName => Dns.GetHostName();

        public string MasterLogin { get; set; }

        /// <summary>
        /// Returns an empty string when there is no entry assembly, as when the code is hosted from
        /// unmanaged code. Otherwise it returns the simple assembly name, without version or
        /// culture.
        /// </summary>
        public static string ProgramName
        {
            get
            {
                Assembly ea = Assembly.GetEntryAssembly();
                return ea == null ? string.Empty : ea.GetName().Name;
            }
        }

        /// <summary>
        /// This is the file version from the entry assembly's version resource, not its assembly
        /// version. It is empty when there is no entry assembly.
        /// </summary>
        public static string ProgramVersion
        {
            [SecurityCritical]
            get
            {
                Assembly ea = Assembly.GetEntryAssembly();

                if ( ea == null )
                {
                    return string.Empty;
                }

                FileVersionInfo fvi = FileVersionInfo.GetVersionInfo( ea.Location );
                return fvi.FileVersion;
            }
        }

        /// <summary>
        /// A non-empty override is returned as it is. Otherwise this returns the entry assembly's
        /// folder, cut at the last backslash of its location: C:\App\Tool.exe gives C:\App. A
        /// location with no backslash is returned whole.
        /// </summary>
        public string WorkingDirectory
        {
            get
            {
                if ( !string.IsNullOrEmpty( WorkingDirectoryOverride ) )
                {
                    return WorkingDirectoryOverride;
                }

                Assembly ea = Assembly.GetEntryAssembly();

                return !ea.Location.Contains( "\\" ) ? ea.Location : ea.Location.Substring( 0, ea.Location.LastIndexOf( '\\' ) );
            }
        }

        public string WorkingDirectoryOverride { get; set; } = null;

        /// <summary>
        /// Keyed by Manager.ClassName. Every add, remove, lookup and dispatch in this class takes
        /// _locker first. Replies reach a manager only when its ClassName has the form
        /// "MultiMAMConfigurationTool.&lt;owner&gt;".
        /// </summary>
        private readonly Dictionary<string, Manager> _dictManagers = new Dictionary<string, Manager>();

        private readonly string _strSettingsFileName = "Settings.xml";
        /// <summary>
        /// Static, so one lock is shared by every ManagingDirector instance.
        /// </summary>
        private static readonly object _locker = new object();
        /// <summary>
        /// Null until LoadXml loads or creates the file, and null again after Close. While it is
        /// null, GetSetting returns the default and WriteSetting returns false, but AddNewSetting
        /// and AddNewSettingIfNotExist return true without adding anything.
        /// </summary>
        private                 XmlDocument      _xmlDoc = null;
        private                 TcpSocket        _socket = new TcpSocket();
        private MT4Manager _manager = new MT4Manager();

        /// <summary>
        /// Ignores null. Otherwise it calls Closedown, which logs and removes the manager from its
        /// own Director's dictionary.
        /// </summary>
        public static void DestroyManager( Manager mgr )
        {
            if ( mgr != null )
            {
                mgr.Closedown();
            }
        }

        /// <summary>
        /// Appends &lt;setting Value="value"/&gt; under the first element named section found at
        /// any depth, and creates that section under the root when none exists. It does not look
        /// for an existing setting, so two calls create duplicates, and GetSetting then reads the
        /// first. The section name is used as an XPath step, so it must be a valid element name.
        /// </summary>
        public bool AddNewSetting( string section, string setting, string value, bool saveToDisk )
        {
            if ( section == null )
            {
                throw new ArgumentNullException( nameof(section) );
            }
            if ( setting == null )
            {
                throw new ArgumentNullException( nameof(setting) );
            }
            if ( value == null )
            {
                throw new ArgumentNullException( nameof(value) );
            }

            bool retVal = true;
            if ( _xmlDoc != null )
            {
                XmlElement xeRoot = _xmlDoc.DocumentElement;
                if ( xeRoot != null )
                {
                    XmlNode xSection = xeRoot.SelectSingleNode( "descendant::" + section ) ?? xeRoot.AppendChild( _xmlDoc.CreateElement( section ) );

                    if ( xSection != null )
                    {
                        XmlElement xeSetting = _xmlDoc.CreateElement( setting );
                        XmlAttribute xaValue = _xmlDoc.CreateAttribute( "Value" );
                        xaValue.Value = value;
                        xeSetting.Attributes.SetNamedItem( xaValue );

                        xSection.AppendChild( xeSetting );

                        if ( saveToDisk )
                        {
                            _xmlDoc.Save( _strSettingsFileName );
                        }
                    }
                    else
                    {
                        retVal = false;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Use this to ensure that the setting exist and is left untouched 
        /// if it already exist
        /// </summary>
        /// <param name="section">section where the value is located</param>
        /// <param name="setting">name of the value</param>
        /// <param name="value">the value we want</param>
        /// <param name="saveToDisk">bool that says whether we should save the file</param>
        public bool AddNewSettingIfNotExist( string section, string setting, string value, bool saveToDisk )
        {
            if ( section == null )
            {
                throw new ArgumentNullException( nameof(section) );
            }
            if ( setting == null )
            {
                throw new ArgumentNullException( nameof(setting) );
            }
            if ( value == null )
            {
                throw new ArgumentNullException( nameof(value) );
            }

            bool retVal = true;
            if ( _xmlDoc != null )
            {
                // The path is relative to the root, so with a Settings root it is the same
                // location GetSetting reads. Here false means the setting already exists and was
                // left unchanged, not that anything failed.
                XmlNode exists = _xmlDoc.DocumentElement.SelectSingleNode( string.Format( "{0}/{1}", section, setting ) );

                if ( exists != null )
                {
                    return false;
                }

                XmlElement xeRoot = _xmlDoc.DocumentElement;
                if ( xeRoot != null )
                {
                    XmlNode xSection = xeRoot.SelectSingleNode( "descendant::" + section ) ?? xeRoot.AppendChild( _xmlDoc.CreateElement( section ) );

                    if ( xSection != null )
                    {
                        XmlElement xeSetting = _xmlDoc.CreateElement( setting );
                        XmlAttribute xaValue = _xmlDoc.CreateAttribute( "Value" );
                        xaValue.Value = value;
                        xeSetting.Attributes.SetNamedItem( xaValue );

                        xSection.AppendChild( xeSetting );

                        if ( saveToDisk )
                        {
                            _xmlDoc.Save( _strSettingsFileName );
                        }
                    }
                    else
                    {
                        retVal = false;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// After this call the settings methods act as if no document were loaded, and Dispose
        /// returns early.
        /// </summary>
        public void Close()
        {
            _xmlDoc = null;
            _socket.Shutdown();
            _socket = null;
        }

        /// <summary>
        /// Builds the type name as "className, assembly", so ("MultiMAMConfigurationTool.Utils",
        /// "MultiMAMConfigurationTool.Utils.Manager") resolves
        /// "MultiMAMConfigurationTool.Utils.Manager, MultiMAMConfigurationTool.Utils". It returns
        /// null when the type cannot be found, and the cast throws when the type is not a Manager.
        /// </summary>
        public Manager CreateDynamicManager( string assembly, string className )
        {
            if ( assembly == null )
            {
                throw new ArgumentNullException( nameof(assembly) );
            }
            if ( className == null )
            {
                throw new ArgumentNullException( nameof(className) );
            }

            var mgr = (Manager) ObjectFactory.CreateInstance( assembly, className );
            if ( mgr == null )
            {
                return null;
            }
            // Director is assigned before Initialize and LoadSettings run, so overrides of both
            // can call back into this object.
            mgr.Director = this;
            lock ( _locker )
            {
                // Only the first instance for a class name is registered. A second instance is
                // still initialized and returned but gets no routed messages, and its Closedown
                // would remove the first one, because removal goes by class name.
                if ( !_dictManagers.ContainsKey( className ) )
                {
                    _dictManagers.Add( className, mgr );
                }
            }
            // Initialize and LoadSettings run outside the lock.
            mgr.Initialize();
            mgr.LoadSettings();
            return mgr;
        }

        public void Dispose()
        {
            // Close has already shut the socket down and released it.
            if ( _socket == null )
            {
                return;
            }
            _socket.DataReceived -= SocketDataReceived;
            _socket.Dispose();
        }

        public string GetSetting( Manager mgr, string setting )
        {
            return GetSetting( mgr, setting, string.Empty );
        }

        /// <summary>
        /// The manager's ClassName is its section name, for example
        /// Settings/MultiMAMConfigurationTool.Utils.Manager/&lt;setting&gt;.
        /// </summary>
        public string GetSetting( Manager mgr, string setting, string defaultValue )
        {
            return GetSetting( mgr.ClassName, setting, defaultValue );
        }

        /// <summary>
        /// Reads the Value attribute of the first element at Settings/section/setting. It returns
        /// defaultValue, or an empty string if null was passed, when there is no document or no
        /// such element. An element that exists but has no Value attribute yields an empty string,
        /// not the default.
        /// </summary>
        public string GetSetting( string section, string setting, string defaultValue )
        {
            if ( section == null )
            {
                throw new ArgumentNullException( nameof(section) );
            }
            if ( setting == null )
            {
                throw new ArgumentNullException( nameof(setting) );
            }
            if ( defaultValue == null )
            {
                defaultValue = string.Empty;
            }

            if ( _xmlDoc != null )
            {
                XPathNavigator xpn = _xmlDoc.CreateNavigator();
                xpn.MoveToRoot();

                var sb = new StringBuilder();
                sb.Append( "Settings/" ).Append( section ).Append( "/" ).Append( setting );

                XPathNodeIterator xpni = xpn.Select( sb.ToString() );

                if ( xpni.MoveNext() && xpni.Current != null && xpni.Current.NodeType == XPathNodeType.Element )
                {
                    return xpni.Current.GetAttribute( "Value", string.Empty );
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Parses the text and returns the content of the first St/setting element; for
        /// &lt;St&gt;&lt;Own&gt;LogonDataManager&lt;/Own&gt;&lt;/St&gt; with setting Own, it
        /// returns LogonDataManager. The content is the joined text of the element and all its
        /// descendants. Null or empty input, a missing element, or malformed XML, which is logged,
        /// gives defaultValue.
        /// </summary>
        public string GetTag( string xml, string setting, string defaultValue )
        {
            if ( string.IsNullOrEmpty( xml ) )
            {
                return defaultValue;
            }

            try
            {
                var xdResponse = new XmlDocument();
                // No DTDs or external entities are resolved while the message is parsed.
                xdResponse.XmlResolver = null;

                // Every & is rewritten as &amp; before parsing, so a bare ampersand inside a value
                // is read as text.
                xdResponse.LoadXml( xml.Replace( "&", "&amp;" ) );
                XPathNavigator xpn = xdResponse.CreateNavigator();
                xpn.MoveToRoot();

                var sb = new StringBuilder();

                //all tags must reside in the St structure.
                //this is the difference between having
                //tags like Description and what we have
                sb.Append( Commands.TagStart + "/" ).Append( setting );

                XPathNodeIterator xpni = xpn.Select( sb.ToString() );

                if ( xpni.MoveNext() && xpni.Current != null && xpni.Current.NodeType == XPathNodeType.Element && xpni.Current.Value != null )
                {
                    return xpni.Current.Value;
                }
            }
            catch ( XmlException e )
            {
                Logger.LogException( "XMLException encountered in method GetTag", e );
            }

            return defaultValue;
        }

        /// <summary>
        /// Removes whatever instance is registered under mgr.ClassName, which may be a different
        /// object than mgr. An unknown name is ignored.
        /// </summary>
        public void RemoveManager( Manager mgr )
        {
            if ( mgr == null )
            {
                throw new ArgumentNullException( nameof(mgr) );
            }
            Logger.LogInfo( string.Format( CultureInfo.InvariantCulture, "{0} being removed from MD list", mgr.ClassName ) );

            lock ( _locker )
            {
                if ( _dictManagers.ContainsKey( mgr.ClassName ) )
                {
                    _dictManagers.Remove( mgr.ClassName );
                }
            }
        }

        /// <summary>
        /// On the manager transport, every call connects and logs in again with the stored login
        /// and password, set by LoginToMaster or LoadManagerDetails. The reply then goes to
        /// SocketDataReceived synchronously, on the caller's thread. A failed login or an empty
        /// reply is logged, and the message is dropped. On the socket transport, any reply comes
        /// back later through the DataReceived event.
        /// </summary>
        public void Send( string message )
        {
            if ( message == null )
            {
                throw new ArgumentNullException( nameof(message) );
            }
            if ( _useManagerConnection )
            {
                if ( EnsureManagerLogin( _managerLogin, _managerPassword ) )
                {
                    var response = _manager.GenericExternalStringCommand( message );
                    if ( string.IsNullOrEmpty( response ) )
                    {
                        Logger.LogError(
                            "MT4ManagerExtensions.GenericExternalStringCommand returned null or empty: This may mean Manager Connection is dropped." );
                        return;
                    }
                    SocketDataReceived( this, new SocketEventArgs( response ) );
                }
            }
            else
            {
                _socket.Send( message );
            }
        }

        public int PingManager()
        {
            return Convert.ToInt32( _manager.Ping() );
        }

        public bool TestConnect()
        {
            return _manager.Connect( "127.0.0.1:443" );
        }

        public bool TestManagerLogin()
        {
            return _manager.Login( 99, "MANAGER_PASSWORD" );
        }


        /// <summary>
        /// SetAddressAndPort must be called first, because the first log line calls ToString on
        /// _address. The method returns false at the first step that fails, either connecting or
        /// logging in.
        /// </summary>
        private bool EnsureManagerLogin( int managerLogin, string managerPassword )
        {
            Logger.LogError( "EnsureManagerLogin() _address=" + _address.ToString() );

            if ( !_manager.Connect( _address ) )
            {
                Logger.LogError( "_manager.Connect(" + _address.ToString() + ") Failed: Connection details probably incorrect" );
                return false;
            }

            bool loginAttempt = _manager.Login( managerLogin, managerPassword );
            Logger.LogError( "EnsureManagerLogin() managerLoginAttempt=" + loginAttempt.ToString() );
            if ( !loginAttempt )
            {
                Logger.LogError( "EnsureManagerLogin() Manager Login failed. Is Manager login/password correct?" );
                return false;
            }
            return true;
        }

        /// <summary>
        /// Calls the receiving method of the manager whose ClassName equals recipientManager,
        /// synchronously and while _locker is held. That method must therefore not wait on another
        /// thread that needs the same lock. An empty or unregistered name is logged and ignored.
        /// </summary>
        public void SendMessageToDataManager( string recipientManager, string message, object data )
        {
            Logger.LogError( "SendMessageToDataManager() recipientManager = " + recipientManager );
            Logger.LogError( "SendMessageToDataManager() message = " + message );
            Logger.LogError( "SendMessageToDataManager() data = " + data.ToString() );

            if ( string.IsNullOrEmpty( recipientManager ) )
            {
                Logger.LogError( "RecipientManager cannot be null or empty" );
                return;
            }

            lock ( _locker )
            {
                if ( !_dictManagers.ContainsKey( recipientManager ) )
                {
                    Logger.LogError( string.Format( CultureInfo.InvariantCulture, " Manager {0} not found in manager collection", recipientManager ) );
                    return;
                }
                _dictManagers[recipientManager].ReceiveMessageFromDataManager( message, data );
            }
        }

        /// <summary>
        /// Stores the address for the manager connection and passes the same string to the socket,
        /// so both transports aim at the same server. Call this before Send or LoginToMaster on the
        /// manager transport.
        /// </summary>
        public void SetAddressAndPort( string address )
        {
            if ( address == null )
            {
                throw new ArgumentNullException( nameof(address) );
            }

            Logger.LogInfo( "SetAddressAndPort: address = " + address );
            _address = address;
            _socket.SetAddressAndPort( address );
        }

        public bool WriteSetting( Manager mgr, string setting, string value )
        {
            if ( mgr == null )
            {
                throw new ArgumentNullException( nameof(mgr) );
            }
            if ( setting == null )
            {
                throw new ArgumentNullException( nameof(setting) );
            }
            if ( value == null )
            {
                throw new ArgumentNullException( nameof(value) );
            }

            // The manager's ClassName serves as the section name.
            return WriteSetting( mgr.ClassName, setting, value );
        }

        /// <summary>
        /// Replaces only an existing Settings/section/setting element with &lt;setting
        /// Value="..."/&gt; and saves the file at once. The value is escaped by
        /// SecurityElement.Escape, so a&lt;b is stored as a&amp;lt;b. Other attributes and children
        /// of the old element are lost. It returns false when there is no document or the setting
        /// is missing, so a new setting needs AddNewSetting first.
        /// </summary>
        public bool WriteSetting( string section, string setting, string value )
        {
            if ( section == null )
            {
                throw new ArgumentNullException( nameof(section) );
            }
            if ( setting == null )
            {
                throw new ArgumentNullException( nameof(setting) );
            }
            if ( value == null )
            {
                throw new ArgumentNullException( nameof(value) );
            }

            if ( _xmlDoc != null )
            {
                XPathNavigator xpn = _xmlDoc.CreateNavigator();
                xpn.MoveToRoot();

                var sb = new StringBuilder();
                sb.Append( "Settings/" ).Append( section ).Append( "/" ).Append( setting );

                XPathNodeIterator xpni = xpn.Select( sb.ToString() );

                if ( xpni.MoveNext() && xpni.Current != null && xpni.Current.NodeType == XPathNodeType.Element )
                {
                    XPathNavigator xpnRow = xpni.Current;
                    XPathNavigator xpnNew = xpni.Current;
                    if ( xpnNew != null )
                    {
                        xpnNew.OuterXml = string.Format( CultureInfo.InvariantCulture, "<{0} Value=\"{1}\"/>", setting, SecurityElement.Escape( value ) );
                        xpnRow.ReplaceSelf( xpnNew );
                        _xmlDoc.Save( _strSettingsFileName );
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Starts with a declaration and an empty Settings root, adds an empty
        /// MultiMAMConfigurationTool.LogonDataManager section, and saves. It then adds
        /// DefaultUserName=1000 to that section and GUI/IncludeHeaderVisible=Yes, saving after each
        /// addition. It returns true only when both additions succeed.
        /// </summary>
        private bool CreateSettingsFile( string fileName )
        {
            if ( fileName == null )
            {
                throw new ArgumentNullException( nameof(fileName) );
            }

            // Create the XML document.
            _xmlDoc = new XmlDocument();
            XmlDeclaration newChild = _xmlDoc.CreateXmlDeclaration( "1.0", "utf-8", null );
            XmlElement     xeRoot   = _xmlDoc.CreateElement( "Settings" );
            // The declaration is inserted while there is no root yet; with a null reference node,
            // InsertBefore appends, so the declaration ends up before the Settings element.
            _xmlDoc.InsertBefore( newChild, _xmlDoc.DocumentElement );
            _xmlDoc.AppendChild( xeRoot );

            XmlElement xeData = _xmlDoc.CreateElement( "MultiMAMConfigurationTool.LogonDataManager" );
            if ( _xmlDoc.DocumentElement != null )
            {
                _xmlDoc.DocumentElement.PrependChild( xeData );
            }
            _xmlDoc.Save( fileName );

            bool bUsers       = AddNewSetting( "MultiMAMConfigurationTool.LogonDataManager", "DefaultUserName", "1000",          true );
            bool bGuiInclHead = AddNewSetting( "GUI",                                       "IncludeHeaderVisible", "Yes", true );

            if ( bGuiInclHead && bUsers )
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// An existing file is loaded without a resolver, and any missing defaults are then added
        /// and saved. A load failure is logged and rethrown. A missing file is created instead, and
        /// a false result from creating it is only logged.
        /// </summary>
        private void LoadXml( string file )
        {
            if ( file == null )
            {
                throw new ArgumentNullException( nameof(file) );
            }

            if ( File.Exists( file ) )
            {
                // Clear the xmlDocument object
                try
                {
                    _xmlDoc = new XmlDocument();
                    _xmlDoc.XmlResolver = null;
                    _xmlDoc.Load( file );
                    EnsureDefaultSettings();
                }
                catch ( Exception ex )
                {
                    string sMessage = string.Format( CultureInfo.InvariantCulture,
                        "An error was detected loading our XML file.  The XML is probably malformed: {0}", ex.Message );
                    Logger.LogException( sMessage, ex );
                    throw;
                }
            }
            else
            {
                bool bCreated = CreateSettingsFile( file );
                if ( !bCreated )
                {
                    string sMessage = string.Format( CultureInfo.InvariantCulture, "XML settings file not found {0}", file );
                    Logger.LogError( sMessage );
                }
            }
        }

        /// <summary>
        /// Adds GUI/IncludeHeaderVisible=Yes only when a loaded file lacks it, and saves at once;
        /// an existing value is kept as it is.
        /// </summary>
        private void EnsureDefaultSettings()
        {
            AddNewSettingIfNotExist( "GUI", "IncludeHeaderVisible", "Yes", true );
        }

        /// <summary>
        /// Every reply passes through here. The St/Own text names the recipient:
        /// &lt;St&gt;&lt;Own&gt;LogonDataManager&lt;/Own&gt;...&lt;/St&gt; goes to the manager
        /// registered as MultiMAMConfigurationTool.LogonDataManager, whose ProcessMessage receives
        /// the whole text. A missing owner, an owner of Unknown, or an unregistered name is logged,
        /// and the reply is dropped.
        /// </summary>
        private void SocketDataReceived( object dataObject, SocketEventArgs e )
        {	
            if ( e == null )
            {
                Logger.LogException( "ArgumentNullException thrown", new ArgumentNullException( nameof(e) ) );
                return;
            }

            // SocketEventArgs stores null for both null and empty data, so both cases reach the
            // throw below.
            string m = e.ToString();

            if ( m == null )
            {
                throw new ArgumentNullException( nameof(dataObject) );
            }
            Logger.LogInfo( m );

            string owner = GetTag( m, Commands.TagOwner, Commands.TagUnknown );
            if ( owner == null || owner == Commands.TagUnknown )
            {
                Logger.LogError( string.Format( CultureInfo.InvariantCulture, "Owner Tag {0} not found in response message", owner ) );
                return;
            }
            owner = string.Format( CultureInfo.InvariantCulture, "MultiMAMConfigurationTool.{0}", owner );

            lock ( _locker )
            {
                if ( !_dictManagers.ContainsKey( owner ) )
                {
                    Logger.LogError( string.Format( CultureInfo.InvariantCulture, "Owner Tag {0} not found in manager collection", owner ) );
                    return;
                }
                // ProcessMessage runs while _locker is held. A manager that calls RemoveManager or
                // CreateDynamicManager from inside it takes the lock again on the same thread,
                // which Monitor allows.
                _dictManagers[owner].ProcessMessage( m );
            }
        }

        /// <summary>
        /// These credentials are used by Send for every login on the manager transport. They are
        /// set by LoginToMaster or LoadManagerLoginDetails.
        /// </summary>
        private int _managerLogin;
        private string _managerPassword;
        
        /// <summary>
        /// The credentials are always stored. On the socket transport this returns true without
        /// connecting to anything; on the manager transport it returns the result of a real connect
        /// and login.
        /// </summary>
        public bool LoginToMaster( int managerLogin, string managerPassword )
        {
            _managerLogin    = managerLogin;
            _managerPassword = managerPassword;
            if ( !_useManagerConnection )
            {
                return true;
            }
            return EnsureManagerLogin( managerLogin, managerPassword );
        }

        /// <summary>
        /// Set once, in the constructor, from the settings file.
        /// </summary>
        private bool _useManagerConnection = false;
        public bool UseManagerConnections
        {
            get { return _useManagerConnection; }
        }
        /// <summary>
        /// Null until SetAddressAndPort is called.
        /// </summary>
        private string _address;
        public bool LoadManagerDetails()
        {
            return LoadManagerLoginDetails();
        }

        private bool LoadManagerLoginDetails()
        {
            try
            {
                string inputFileName = "connectionInfo.dat";
                XmlNode nd = _xmlDoc.SelectSingleNode( "/Settings/Protocol/@ConnectionDetailsFile" );
                if ( nd == null )
                {
                    Logger.LogInfo( "Connection details file not provided. Default one would be checked" + inputFileName );
                }
                else
                {
                    inputFileName = nd.Value;
                }

                Logger.LogInfo( "Connection details file: " + inputFileName );
                if ( MAMInfoHasher.ReadLoginAndPassword( Path.Combine( AppDomain.CurrentDomain.BaseDirectory, inputFileName ), out int login,
                         out string password ) )
                {
                    _managerLogin    = login;
                    _managerPassword = password;
                    Logger.LogInfo( "Successfully updated Manager login and password" );
                    return true;
                }
                else
                {
                    Logger.LogError( "Failed to load login and password" );
                }

            }
            catch ( Exception e )
            {
                Logger.LogError( "Error reading manager connection details: " + e.Message );
            }
            return false;
        }
        
    }

    /// <summary>
    /// Holds one received text. Null or empty input is stored as null, so ToString returns null in
    /// both cases.
    /// </summary>
    public class SocketEventArgs : EventArgs
    {
        private readonly string _data;

        public SocketEventArgs( string data )
        {
            if ( !string.IsNullOrEmpty( data ) )
            {
                _data = data;
            }
        }

        public override string ToString()
        {
            return _data;
        }
    }
}
