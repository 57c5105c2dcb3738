/*
 * Code-behind for the main configuration window, which signs a user in, shows a summary of the
 * selected master account and keeps that summary current from data manager messages. The director
 * constructor loads the icons and the optional banner, then calls Initialize, which sets the data
 * contexts, shows the modal logon dialog and, on success, adds one master tab and requests the
 * master details. Replies come back through HandleDataManagerMessage, which writes into the static
 * _masterSummary, rebuilds the title and can show a balance mismatch marker. Refresh and initial
 * loading run data manager calls on BackgroundWorker threads; a failed refresh restarts the
 * application through Logout. A menu action forces a rebuild of the Windows icon cache by ending
 * Explorer, deleting cache files and starting Explorer again, after creating or updating a Start
 * menu shortcut.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

using System.Runtime.InteropServices;

using log4net;
using Elviria_UIT.Controls;
using Elviria_UIT.ViewModels;
using IWshRuntimeLibrary;
using Microsoft.Windows.Controls;
using MultiMAMConfigurationTool.Models;
using MultiMAMConfigurationTool.Utils;

using MessageBox = System.Windows.MessageBox;
using Image = System.Windows.Controls.Image;
using File = System.IO.File;

namespace MultiMAMConfigurationTool
{
	/// <summary>
	/// Interaction logic for MainWindowV2.xaml
	/// </summary>
	public sealed partial class MainWindowV2 : WpfBaseWindow
	{
		#region Fields (2) 

		/// <summary>
		/// Set only by the constructor that takes a director; the parameterless constructor leaves
		/// both fields null.
		/// </summary>
		AboutBox_ViewModel aboutInfo;
		AboutBox aboutBox;

		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Becomes the window's DataContext in Initialize, which fills Version; Title is rebuilt
		/// from Version on every summary response.
		/// </summary>
		private readonly MainWindowData _mainWindowData = new MainWindowData();

		/// <summary>
		/// Static, so every instance of this window shares one summary, and the static
		/// PopulateSummaryDetails can write to it; it is also the DataContext of
		/// gridMasterOverview.
		/// </summary>
		private static readonly SummaryDetails _masterSummary = new SummaryDetails();

		#endregion Fields 
		#region Constructors (2) 

		/// <summary>
		/// Builds only the XAML tree; Initialize is not called, so there is no logon, no data
		/// context and no data manager.
		/// </summary>
		public MainWindowV2()
		{
			InitializeComponent();
		}

		/// <summary>
		/// InitializeComponent must run before LoadApplicationImage because that method writes to
		/// the named ApplicationImage element. Initialize comes last because it blocks on the modal
		/// logon dialog.
		/// </summary>
		public MainWindowV2(ManagingDirector director) 
		{
			if (director == null)
			{
				throw new ArgumentNullException("director");
			}

			InitializeComponent();

			// The about box is created before the icon block so that both windows can be given the
			// same icon.
			aboutInfo = new AboutBox_ViewModel(false, new System.Collections.Generic.List<string>() { "All icons made by Freepik (http://www.freepik.com/) from http://www.flaticon.com" });
			aboutBox = new AboutBox(aboutInfo);

			try
			{
				// Combining with an absolute base directory gives an absolute path, so the Uri is
				// absolute. Any failure to load the icon is ignored, and the default icon is kept.
				Uri iconUri = new Uri(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "applicationIcon.ico"), UriKind.Absolute);

				//UI Icon
				base.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(iconUri);

				//About Box Icon
				aboutBox.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(iconUri);
			}
			catch (Exception) { }

			// A failure here is only logged; construction continues and the logon still happens.
			try
			{
				LoadApplicationImage();
			}
			catch (Exception e)
			{
				log.Error("Error loading white label images: " + e.Message);
			}

			Initialize(director);
		}

		/// <summary>
		/// Shows the 185x65 banner only when the file exists and is not empty; otherwise a height
		/// of 0 hides the image area. A zero-byte file therefore gives a height of 0, the same as a
		/// missing file.
		/// </summary>
		private void LoadApplicationImage()
		{
			string fp = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "ApplicationImage_185x65.png");
			if (File.Exists(fp))
			{
				FileInfo info = new FileInfo(fp);
				long size = info.Length;
				if (size > 0)
				{
					ApplicationImage.Height = 65;
					// The converter builds an ImageSource from the path string; the as-cast yields
					// null if the result is some other type.
					ApplicationImage.Source = new System.Windows.Media.ImageSourceConverter().ConvertFromString(fp) as System.Windows.Media.ImageSource;
				}
				else
					ApplicationImage.Height = 0;
			}
			else
				ApplicationImage.Height = 0;
		}

		#endregion Constructors 
		#region Properties (4) 

		public override string DataManagerClassName
		{
			get { return "MultiMAMConfigurationTool.MainWindowDataManager"; }
		}

		/// <summary>
		/// Set to true by Initialize when the logon dialog is not confirmed, so that callers can
		/// tell that no session was opened.
		/// </summary>
		public bool IsClosed { get; set; }

		public override string Name
		{
			get { return "MultiMAMConfigurationTool.MainWindow"; }
		}

		#endregion Properties 
		#region Methods (28) 

		// Public Methods (9) 

		public MainWindowDataManager GetDataManager()
		{
			// Returns null when DataManager is of another type; every caller in this class
			// dereferences the result at once.
			return DataManager as MainWindowDataManager;
		}

		/// <summary>
		/// Both arguments are required, so a message with a null payload throws before the switch
		/// is reached, even for a known type.
		/// </summary>
		public override void HandleDataManagerMessage(string type, object data)
		{
			if (type == null)
			{
				throw new ArgumentNullException("type");
			}
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}

			switch (type)
			{
				case "SummaryDetailsResponse":
					SummaryDetails details = data as SummaryDetails;
					if (details != null)
					{
						PopulateSummaryDetails(details);
					}

					// This runs even when the payload is not a SummaryDetails, so the title then
					// uses whatever login the shared summary already holds. The formatted title
					// becomes "login - Config Tool (v.version)", the same after every refresh.
					_mainWindowData.Title = string.Format(CultureInfo.InvariantCulture, "{0} - Config Tool (v.{1})", _masterSummary.Login, _mainWindowData.Version);

					//send rule to AllocationsDataManager
					GetDataManager().Director.SendMessageToDataManager(string.Format(CultureInfo.InvariantCulture, "{0}.{1}", GetDataManager().Assembly, "AllocationsDataManager"), "UpdateAllocationRule", _masterSummary.AllocationRule);
					break;
				// Item1 is taken as the total and Item2 as the inactive count, so active = Item1 -
				// Item2; for (10, 3) the labels become inactive "3" and active "7".
				case "UpdateActiveInactiveLabels":
					Tuple<int, int> values = data as Tuple<int, int>;

					if (values != null)
					{
						_masterSummary.InactiveClients = values.Item2.ToString(CultureInfo.InvariantCulture);
						_masterSummary.ActiveClients = (values.Item1 - values.Item2).ToString(CultureInfo.InvariantCulture);
					}

					break;
				// The balance is stored as text first, so the summary shows the new value even if
				// the check below fails.
				case "UpdateMasterBalance":
					_masterSummary.MasterBalance = data.ToString();

					//reset balance mismatch image
					Main_BalanceMismatch_BtnImg.Visibility = Visibility.Hidden;

					//check balances
					try
					{
						// Convert.ToDecimal parses with the current culture; text it cannot parse
						// ends in the FormatException branch, and the marker stays hidden.
						decimal masterBalance = Convert.ToDecimal(_masterSummary.MasterBalance);

						// With no tab selected, or a selected item of another type, selectedMaster
						// is null; the general catch then logs the NullReferenceException as a
						// warning.
						MasterTabItemV2 selectedMaster = (MasterTabControl.SelectedItem as MasterTabItemV2);
						decimal accumulatedBalances = selectedMaster.AllocationsUserControlList.GetDataManager().RetrieveSumOfSubAccounts();

						//compare master balance to accumulated balances
						if (masterBalance != accumulatedBalances)
						{
							log.Info("Sum of sub balances (" + accumulatedBalances + ") does not match Master balance (" + masterBalance + ")");
							Main_BalanceMismatch_BtnImg.Visibility = Visibility.Visible;
						}
					}
					catch (FormatException formatEx)
					{
						log.Warn(string.Format(CultureInfo.InvariantCulture, formatEx.Message));
					}
					catch (OverflowException overflowEx)
					{
						log.Warn(string.Format(CultureInfo.InvariantCulture, overflowEx.Message));
					}
					catch (Exception e)
					{
						log.Warn(string.Format(CultureInfo.InvariantCulture, e.Message));
					}
					break;
				// An unknown type is only logged; the window state is not changed.
				default:
					log.Warn(string.Format(CultureInfo.InvariantCulture, "Unknown Message from Data Manager: {0}", type));
					break;
			}
		}

		public override void Initialize(ManagingDirector md)
		{
			if (md == null)
			{
				throw new ArgumentNullException("md");
			}

			// The base initialization runs first; GetDataManager, which is used further down, goes
			// through the DataManager that the base class holds.
			base.Initialize(md);

			DataContext = _mainWindowData;
			gridMasterOverview.DataContext = _masterSummary;

			//fetch configuration assembly version for footer display
			Version version = System.Reflection.Assembly.GetEntryAssembly().GetName().Version;
			_mainWindowData.Version = string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}.{3}", version.Major, version.Minor, version.Build, version.Revision);

			_mainWindowData.Title = string.Format(CultureInfo.InvariantCulture, "Config Tool (v.{0})", _mainWindowData.Version);

			LogOnV2 logOn = new LogOnV2(md);
			// ShowDialog returns a bool?, so both false and null take the else branch and mark the
			// window as closed.
			if (logOn.ShowDialog() == true)
			{
				gridMasterOverview.DataContext = _masterSummary; 

				MasterTabItemV2 newItem = new MasterTabItemV2(md);
				// FindResource throws if the key is missing; the as-cast leaves the style null if
				// the resource is not a Style.
				newItem.Style = FindResource("CustomTabItem") as Style;

				MasterTabControl.Items.Add(newItem);

				// The reply to this request reaches HandleDataManagerMessage as a
				// SummaryDetailsResponse, where the title gains the login.
				GetDataManager().GetMasterDetails();
			}
			else
				IsClosed = true;
		}

		public override void Shutdown()
		{
			base.Shutdown();
		}

		/// <summary>
		/// Order: this window shuts down, then the WPF application, then the base closing logic
		/// runs.
		/// </summary>
		public override void WindowOnClosing()
		{
			Shutdown();
			Application.Current.Shutdown();
			base.WindowOnClosing();
		}

		// Private Methods (19) 

		private static void PopulateSummaryDetails(SummaryDetails details)
		{
			if (details == null)
			{
				throw new ArgumentNullException("details");
			}

			_masterSummary.Login = details.Login;
			_masterSummary.UserName = details.UserName;
			_masterSummary.ClientGroup = details.ClientGroup;
			_masterSummary.DepositCurrency = details.DepositCurrency;
			_masterSummary.ActiveClients = details.ActiveClients;
			_masterSummary.InactiveClients = details.InactiveClients;
			_masterSummary.MasterBalance = details.MasterBalance;
			_masterSummary.AllocationRule = details.AllocationRule;
		}

		/// <summary>
		/// Pressing a toolbox image dims it to 0.75; the mouse-up and mouse-leave handlers set it
		/// back to 1. A sender that is not an Image makes the fade method fail on null.
		/// </summary>
		private void Main_Toolbox_BtnImg_MouseDown(object sender, MouseButtonEventArgs e)
		{
			Main_Toolbox_ImageFadeOut(sender as Image);
		}

		private void Main_Toolbox_ImageFadeOut(Image actionImage)
		{
			actionImage.Opacity = 0.75;
		}

		private void Main_Toolbox_ImageFadeIn(Image actionImage)
		{
			actionImage.Opacity = 1;
		}

		private void Main_LogOnNewMaster_BtnImg_MouseUp(object sender, MouseButtonEventArgs e)
		{
			Main_LogOnNewMaster_MouseUp(sender as Image);
		}

		private void Main_LogOnNewMaster_MouseUp(Image actionImage)
		{
			Main_Toolbox_ImageFadeIn(actionImage);
		}

		private void Main_LogOutNewMaster_BtnImg_MouseUp(object sender, MouseButtonEventArgs e) 
		{
			Main_LogOutNewMaster_MouseUp(sender as Image);
		}

		private void Main_LogOutNewMaster_MouseUp(Image actionImage)
		{
			Main_Toolbox_ImageFadeIn(actionImage);
		}

		private void Main_AddClient_BtnImg_MouseUp(object sender, MouseButtonEventArgs e)
		{
			Main_AddClient_MouseUp(sender as Image);
		}

		private void Main_AddClient_MouseUp(Image actionImage)
		{
			Main_Toolbox_ImageFadeIn(actionImage);
		}

		private void Main_RemoveClient_BtnImg_MouseUp(object sender, MouseButtonEventArgs e)
		{
			Main_RemoveClient_MouseUp(sender as Image);
		}

		private void Main_RemoveClient_MouseUp(Image actionImage)
		{
			Main_Toolbox_ImageFadeIn(actionImage);
		}

		/// <summary>
		/// Starts a full refresh straight away; the image's opacity is not changed here.
		/// </summary>
		private void Main_ManualRefresh_BtnImg_MouseUp(object sender, MouseButtonEventArgs e)
		{
			FullRefresh();
		}

		private void Main_ManualRefresh_MouseUp(Image actionImage)
		{
			Main_Toolbox_ImageFadeIn(actionImage);

			FullRefresh();
		}

		/// <summary>
		/// Runs five data manager calls on a worker thread in a fixed order: master details,
		/// allocations, clear sub orders, clear master orders, fetch master orders. The clears run
		/// before the fetch so old orders do not stay next to new ones. errorLogout is captured by
		/// both delegates; DoWork writes it, and RunWorkerCompleted reads it only after DoWork has
		/// finished.
		/// </summary>
		private void FullRefresh()
		{
			bool errorLogout = false;
			BackgroundWorker bw = new BackgroundWorker();

			bw.DoWork += new DoWorkEventHandler(
				delegate(object o, DoWorkEventArgs ea)
				{
					try
					{
						GetDataManager().GetMasterDetails();
						GetDataManager().GetAllocationDetails();
						GetDataManager().ClearSubOrders();
						GetDataManager().ClearMasterOrders();
						GetDataManager().GetMasterOrders();
					}
					catch (Exception e)
					{
						// This message box is shown from the worker thread, before the completed
						// handler runs.
						MessageBox.Show("An error occured during the refresh and the MAM needs to close. The error has been logged.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
						log.Error("MainWindow::Refresh Exception: ", e);
						errorLogout = true;
					}
				});

			bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
				delegate(object o, RunWorkerCompletedEventArgs ea)
				{
					// Both IsBusy and Logout touch the UI, so this work is marshalled to the
					// window's dispatcher.
					Dispatcher.Invoke((Action)(() =>
					{
						mainBusyIndicator.IsBusy = false;
						if (errorLogout)
						{
							Logout();
						}
					}));
				});

			// The busy indicator is turned on before the worker starts and turned off only in the
			// completed handler, whether the refresh worked or failed.
			mainBusyIndicator.IsBusy = true;
			bw.RunWorkerAsync();
		}

		/// <summary>
		/// Opens the button's context menu anchored to the button; a sender that is not a Button
		/// gives a null reference here.
		/// </summary>
		private void Main_Configure_BtnImg_MouseUp(object sender, MouseButtonEventArgs e)
		{
			Button _thisButton = sender as Button;

			ContextMenu contextMenu = _thisButton.ContextMenu;
			contextMenu.PlacementTarget = _thisButton;

			contextMenu.IsOpen = true;
		}

		private void Main_Configure_MouseUp(Image actionImage)
		{
			Main_Toolbox_ImageFadeIn(actionImage);

			ContextMenu contextMenu = actionImage.ContextMenu;
			contextMenu.PlacementTarget = actionImage;
			contextMenu.IsOpen = true;
		}

		private void Main_About_BtnImg_MouseUp(object sender, MouseButtonEventArgs e)
		{
			Main_About_MouseUp(sender as Image);
		}

		private void Main_About_MouseUp(Image actionImage)
		{
			Main_Toolbox_ImageFadeIn(actionImage);
		}

		private void Main_Close_BtnImg_MouseUp(object sender, MouseButtonEventArgs e)
		{
			CloseUI(false);
		}

		private void Main_Close_MouseUp(Image actionImage)
		{
			Main_Toolbox_ImageFadeIn(actionImage);

			CloseUI(false);
		}

		private void Main_Logout_BtnImg_MouseUp(object sender, MouseButtonEventArgs e)
		{
			Logout();
		}

		/// <summary>
		/// Closes this window, starts a new process from the same executable, then ends the current
		/// application, which works as a restart to the logon dialog.
		/// </summary>
		private void Logout()
		{
			CloseUI(true); //close mainwindow

			System.Diagnostics.Process.Start(Application.ResourceAssembly.Location); //restart app

			Application.Current.Shutdown();
		}

		private void Main_Toolbox_BtnImg_MouseLeave(object sender, MouseEventArgs e)
		{
			Main_Toolbox_MouseLeave(sender as Image);
		}

		private void Main_Toolbox_MouseLeave(Image actionImage)
		{
			Main_Toolbox_ImageFadeIn(actionImage);
		}

		/// <summary>
		/// Loads allocations and master orders once the window is shown; master details are already
		/// requested in Initialize. Master orders are cleared before they are fetched, as in
		/// FullRefresh.
		/// </summary>
		private void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
		{
			var bw = new BackgroundWorker();

			// Exceptions thrown here are not caught inside the worker. BackgroundWorker hands them
			// to RunWorkerCompleted through ea.Error, which that handler logs and shows after the
			// indicator is cleared.
			bw.DoWork += new DoWorkEventHandler(
				delegate(object o, DoWorkEventArgs ea)
				{
					GetDataManager().GetAllocationDetails();

					GetDataManager().ClearMasterOrders();
					GetDataManager().GetMasterOrders();
				});

			bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
				delegate(object o, RunWorkerCompletedEventArgs ea)
				{
					Dispatcher.Invoke((Action)(() =>
					{
						mainBusyIndicator.IsBusy = false;
					}));
					WpfBaseUserControl.ReportWorkerError(ea.Error, "The allocations or master orders could not be loaded.");
				});

			mainBusyIndicator.IsBusy = true;
			bw.RunWorkerAsync();
		}

		/// <summary>
		/// Asks first, with No as the default button; nothing is changed unless the user answers
		/// Yes. Any exception outside the inner try blocks reaches the outer catch and is shown to
		/// the user.
		/// </summary>
		private void CreateShortcuts_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				MessageBoxResult result = MessageBox.Show("To perform a full refresh of MAM icons, all other applications must be closed." + Environment.NewLine +
				                                          "You will also be required to restart this PC to complete the process." + Environment.NewLine +
														  "Please consult with your network administrator before continuing." + Environment.NewLine +
				                                          "Do you want to continue?", "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);

				if (result == MessageBoxResult.Yes)
				{
					// AddShortcut catches and reports its own errors, so the icon cache steps
					// below run even when the shortcut could not be written.
					AddShortcut();

					// Three places are checked: the cache file under local application data, the
					// same file name under the older Local Settings folder, and the Explorer
					// folder below it.
					string iconCacheDB = "IconCache.db";

					//app data
					string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
					string appDataIconCache = Path.Combine(localAppData, iconCacheDB);

					string appData = "C:\\Users\\" + Environment.UserName + "\\Local Settings";
					string xpAppDataIconCache = Path.Combine(appData, iconCacheDB);

					string explorerAppData = Path.Combine(appData, "Microsoft", "Windows", "Explorer");

					bool deletedItem = false;

					//close and reopen explorer.exe to free icons
					using (Process explorerProc = Process.Start("taskkill", "/F /IM explorer.exe"))
					{
						explorerProc.WaitForExit(2000);
					}
					Thread.Sleep(5000);

					//https://msdn.microsoft.com/en-us/library/windows/desktop/bb762118(v=vs.85).aspx
					try
					{
						// Only the returned value is logged; the cache files are deleted whatever
						// the result.
						int results = MainWindowV2.SHChangeNotify(0x08000000, 0x1000, IntPtr.Zero, IntPtr.Zero);
						log.Info("Icon cache: SHChangeNotify Result = " + results);
                    }
					catch (Exception notifyEx)
					{
						log.Error("Error running SHChangeNotify: " + notifyEx.Message);
					}

					//check app data folder for files to delete
					if (File.Exists(appDataIconCache))
					{
						// A failure deleting this file, or the file at the older location, is
						// logged as for the files below, so Explorer is still restarted.
						try
						{
							File.Delete(appDataIconCache);
							Thread.Sleep(250);

							log.Info("Deleting: " + appDataIconCache);
							deletedItem = true;
						}
						catch (Exception deleteEx)
						{
							log.Error("Error deleting icon db: " + deleteEx.Message);
						}
					}
					else
					{
						log.Info("IconCache Path: " + appDataIconCache + " not found.");
					}
					
					//check app data for xp folder for files to delete
					if (File.Exists(xpAppDataIconCache))
					{
						try
						{
							File.Delete(xpAppDataIconCache);
							Thread.Sleep(250);

							log.Info("Deleting: " + xpAppDataIconCache);
							deletedItem = true;
						}
						catch (Exception deleteEx)
						{
							log.Error("Error deleting icon db: " + deleteEx.Message);
						}
					}
					else
					{
						log.Info("IconCache Path: " + xpAppDataIconCache + " not found.");
					}

					//check explorer folder for files to delete
					if (Directory.Exists(explorerAppData))
					{
						//search for 
						// IconCache.db
						// "{someuniqueguid}.IconCache.db"
						// "{someuniqueguid}.TileCache.db"
						foreach (string item in Directory.EnumerateFiles(explorerAppData))
						{
							//check if filename only contains IconCache, ThumbCache, or TileCache
							if (Path.GetFileName(item).ToLower().StartsWith("iconcache") ||
								Path.GetFileName(item).ToLower().StartsWith("thumbcache") ||
								Path.GetFileName(item).ToLower().StartsWith("tilecache"))
							{
								try
								{
									File.Delete(item);
									Thread.Sleep(250);

									log.Info("Deleting: " + item);
									deletedItem = true;
								}
								catch (Exception deleteEx)
								{
									log.Error("Error deleting icon db: " + deleteEx.Message);
								}
							}
						}
					}
					else
					{
						log.Info("IconCache Path: " + explorerAppData + " not found.");
					}

					//restart explorer
					using (Process.Start(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "explorer.exe")))
					{
					}
					Thread.Sleep(250);

					// When nothing was deleted the outcome is only logged, and the user sees no
					// message.
					if (deletedItem)
					{
						log.Info("Icon cache refreshed.");
						MessageBox.Show("Icons refreshed. This PC may need restarting for the changes to take affect. Please consult with your network administrator before restarting.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
					}
					else
					{
						log.Info("No IconCache items found. Can't refresh icons.");
					}
				}
			}
			catch (Exception ex)
			{
				log.Error("Error updating icons: " + ex.Message);
				MessageBox.Show("Error updating icons: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Returns the last backslash-separated part of the path, that is, the folder name when it
		/// is given a directory. "C:\Apps\Tool" and "C:\Apps\Tool\" both give "Tool", because empty
		/// entries are dropped. An empty string gives "", and any exception, such as a null
		/// argument, also gives "".
		/// </summary>
		private static string GetParentDirectory(string file)
		{
			try
			{
				string[] subPaths = file.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);

				if (subPaths.Length > 0)
				{
					return subPaths[subPaths.Length - 1];
				}
				else
				{
					return "";
				}
			}
			catch (Exception) { return ""; }
		}

		private void ShowAboutBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// Show opens the about box without a modal loop, so the main window stays usable.
			aboutBox.Show();
		}

        //creates link in common start menu folder
        private static void AddShortcut()
		{
			// Builds the executable path from the base directory and the application domain's
			// friendly name. The shortcut is handled only when the folder holding the executable
			// has a name ending with the executable's name without extension. An existing link
			// gets only its icon updated; a missing link is created only if the user agrees. Every
			// failure path logs the problem and shows a message box.
			try
			{
				//check exe path
				string exePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AppDomain.CurrentDomain.FriendlyName);

				if (File.Exists(exePath))
				{
					//check product name
					string productName = System.IO.Path.GetFileNameWithoutExtension(exePath);
					// For an executable at C:\Apps\Tool\Tool.exe, productName and fileDescription
					// are both "Tool", the check passes, and the link path becomes
					// <CommonStartMenu>\Programs\Tool\Tool.lnk.
					string fileDescription = GetParentDirectory(System.IO.Path.GetDirectoryName(exePath));

					if (fileDescription.EndsWith(productName))
					{
						string commonStartMenu = Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu);

						//create shell object
						if (Directory.Exists(commonStartMenu))
						{
							string linkFile = Path.Combine(commonStartMenu, "Programs", fileDescription, productName + ".lnk");

							//check if link exists
							if (File.Exists(linkFile))
							{
								string iconPath = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "applicationIcon.ico");

								//check icon path
								if (File.Exists(iconPath))
								{
									WshShell shellObj = new WshShell();

									// CreateShortcut returns a link object for this path whether
									// or not the file exists; nothing is written until Save is
									// called.
									IWshShortcut link = (IWshShortcut)shellObj.CreateShortcut(linkFile);
									link.IconLocation = iconPath;
									link.Save();
								}
								else
								{
									log.Error("Path to icon not valid: " + iconPath);
									MessageBox.Show("Path to icon not valid: " + iconPath, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
								}
							}
							else
							{
								log.Info("Shortcut: " + linkFile + " does not exist - Creating new shortcut");
								MessageBoxResult result = System.Windows.MessageBox.Show("Start menu shortcut does not exist. Would you like to create it? NOTE: This link will need to be removed manually if " +
																							 "application is uninstalled.", "Create Start Menu Shortcut", MessageBoxButton.YesNo, MessageBoxImage.Question);

								if (result == MessageBoxResult.Yes)
								{
									string iconPath = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "applicationIcon.ico");

									//check icon path
									if (File.Exists(iconPath))
									{
										WshShell shellObj = new WshShell();

										IWshShortcut link = (IWshShortcut)shellObj.CreateShortcut(linkFile);
										// A new link gets a target, a description and an icon,
										// while an existing link above keeps its target and only
										// has its icon replaced.
										link.TargetPath = exePath;
										link.Description = "Shortcut to " + fileDescription + " generated by application.";
										link.IconLocation = iconPath;
										link.Save();
									}
									else
									{
										log.Error("Path to icon not valid: " + iconPath);
										MessageBox.Show("Path to icon not valid: " + iconPath, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
									}
								}
							}
						}
						else
						{
							log.Error("Path to common start menu items not valid: " + commonStartMenu);
							MessageBox.Show("Path to common start menu items not valid: " + commonStartMenu, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
						}
					}
					else
					{
						log.Error("Product name (" + fileDescription + ") does not end with 'Multiple Allocation Manager'");
						MessageBox.Show("Product name (" + fileDescription + ") does not end with 'Multiple Allocation Manager'", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
					}
				}
				else
				{
					log.Error("Path to exe not valid: " + exePath);
					MessageBox.Show("Path to exe not valid: " + exePath, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
			catch (Exception e)
			{
				log.Error("Error occured when attempting to fix shortcut: " + e.Message);
				MessageBox.Show("Error occured when attempting to fix shortcut: " + e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}
		}

		#endregion Methods 

		#region DLL IMPORTS

		/// <summary>
		/// Declared with an int return so that CreateShortcuts_Click has a value to log after the
		/// call.
		/// </summary>
		[DllImport("Shell32.dll")]
		static extern int SHChangeNotify(int eventId, int flags, IntPtr item1, IntPtr item2);
		#endregion
	}
}
