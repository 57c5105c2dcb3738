/*
 * The entry point builds a ManagingDirector, one WPF Application and the main window, then runs
 * the message loop until the window closes. Any exception is logged rather than rethrown, and the
 * director is always disposed and closed at the end.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;

namespace MultiMAMConfigurationTool
{
    public static class Program
    {
        /// <summary>
        /// The logger is named after the Program type.
        /// </summary>
        static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        static Application app;
        static MainWindowV2 window;

        /// <summary>
        /// Show a dialog to install VC++ redist if the MT4Manager wrapper threw a file not found
        /// </summary>
        /// <param name="err"></param>
        static void ShowVCRedistMissingDialog(string err = "")
        {
            // Choosing Yes opens the download page with the system's default handler; choosing No
            // does nothing more.
            var result = MessageBox.Show("Required DLL could not be loaded. Have you installed Visual C++ 2013 (x86) Redistributable.\nGo to download page now?\nERROR: " + err, "Microsoft Visual C++ 2013 (x86) Missing", MessageBoxButton.YesNo, MessageBoxImage.Error);
            if (result == MessageBoxResult.Yes)
            { System.Diagnostics.Process.Start("https://www.microsoft.com/en-gb/download/details.aspx?id=40784"); }
        }

        /// <summary>
        /// WPF needs the UI thread to be a single-threaded apartment.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            Utils.ManagingDirector mDirector = null;
            try
            {
                mDirector = new Utils.ManagingDirector();

                // An existing Application is reused, since WPF allows only one per AppDomain. Any
                // earlier window is closed and replaced.
                if (app == null)
                {
                    app = new Application();
                }
                if (window != null)
                {
                    window.Close();
                    window = null;
                }

                window = new MainWindowV2(mDirector);

                // Run is skipped if the window is already closed, so control drops straight to the
                // finally block.
                if (!window.IsClosed)
                {
                    app.Run(window);
                }
            }
            catch (FileNotFoundException e)
            {
                // The dialog appears only when the missing file's message names the wrapper. Every
                // FileNotFoundException is still logged below.
                if(e.Message.Contains("MT4ManagerWrapper"))
                {
                    ShowVCRedistMissingDialog(e.Message);
                }
                // With an inner exception, the inner one is logged as an error. Otherwise the
                // outer message is logged as fatal, and the exception argument passed is null.
                if (e.InnerException != null)
                {
                    log.Error("Program::Exception: InnerException - ", e.InnerException);
                }
                else
                {
                    log.Fatal(e.Message, e.InnerException);
                }
            }
            catch (Exception e)
            {
                if (e.InnerException != null)
                {
                    log.Error("Program::Exception: InnerException - ", e.InnerException);
                }
                else
                {
                    log.Fatal(e.Message, e.InnerException);
                }
            }
            finally
            {
                // mDirector stays null only if its constructor threw. Dispose is called before
                // Close.
                if (mDirector != null)
                {
                    mDirector.Dispose();
                    mDirector.Close();
                }
            }
        }
    }
}
