using System;
using System.Management;
using Microsoft.Win32;
using System.Diagnostics;
using System.Threading;

namespace NORRIZO.Design
{
    /// <summary>
    /// ConfigTraceRegistryWatcher uses System.Management Windows Management Infrastructure events to watch for registry key updates
    /// to update trace configurations.
    /// </summary>
    internal class ConfigTraceRegistryWatcher
    {
        #region members

        /// <summary>
        /// A basic WMI registry query event. 
        /// </summary>
        private const string regQueryFormat = @"SELECT * FROM RegistryTreeChangeEvent WHERE Hive='{0}' AND RootPath='{1}'";

        /// <summary>
        /// A manual reset event that may be signalled when initialization has completed. 
        /// </summary>
        private ManualResetEvent initComplete;
        
        /// <summary>
        /// System.Management registry event watcher. 
        /// </summary>
        private ManagementEventWatcher eventWatcher;
        
        /// <summary>
        /// System.Management registry query. 
        /// </summary>
        private EventQuery regEventQuery;
        
        /// <summary>
        /// The path to the registry hive. 
        /// </summary>
        private string regKeyPath;
        
        /// <summary>
        /// The registry update event
        /// </summary>
        public delegate void RegistryUpdated();
        
        /// <summary>
        /// The registry hive. 
        /// </summary>
        private RegistryHive regHive = RegistryHive.LocalMachine;
        #endregion


        #region construction
        /// <summary>
        /// Initializes a new instance of the ConfigTraceRegistryWatcher class
        /// </summary>
        /// <param name="hive">RegistryHive</param>
        /// <param name="path">Path to the registry hive</param>
        public ConfigTraceRegistryWatcher(RegistryHive hive, string path)
        {
            // Starts unsignalled so WaitForInitComplete blocks until Initialize has run on the
            // worker thread.
            this.initComplete = new ManualResetEvent(false);
            this.regHive = hive;
            this.regKeyPath = path;
        }
        #endregion


        #region public methods
        /// <summary>
        /// Callback for initializing ConfigTraceRegistryWatcher, it must be set to this signature to be registered with a
        /// ThreadPool.QueueUserWorkItem. 
        /// </summary>
        /// <param name="unused">Unused</param>
        public void Initialize(object unused)
        {
            try
            {
                // The key is created before the query is built because a tree-change query over a
                // key that does not exist cannot be registered.
                CreateRegistryKey(regHive, regKeyPath);
                // WQL string literals treat a backslash as an escape, so a path like SOFTWARE\A
                // becomes SOFTWARE\\A in the query text.
                string modifiedKeyPath = ModifyKeyPath(regKeyPath);
                // Only LocalMachine maps to a hive name; any other hive yields an empty string and
                // the query then names no real hive.
                string hiveAsString = HiveToString(regHive);

                // The path goes into the query unescaped apart from backslashes, so a path
                // containing a single quote would break the WQL text.
                string regQuery = String.Format(regQueryFormat, hiveAsString, modifiedKeyPath);
                regEventQuery = new EventQuery("WQL", regQuery);
                eventWatcher = new ManagementEventWatcher(regEventQuery);
                // Handlers are attached before Start so that no event is lost between starting and
                // subscribing.
                eventWatcher.EventArrived += new EventArrivedEventHandler(eventWatcher_EventArrived);
                eventWatcher.Start();
            }
            catch (Exception)
            {
                String warning = "Warning: Unable to monitor registry to update Diagnostic settings";
                Trace.WriteLine(warning);
            }
            finally
            {
                // Signalled in finally so a waiter is released whether or not the watcher started,
                // and never has to wait out its full timeout because of an error.
                this.initComplete.Set();
            }
        }


        /// <summary>
        /// Shuts down the registry watcher
        /// </summary>
        public void Uninitialize()
        {
            // eventWatcher is still null if Initialize failed before creating it or has not run
            // yet.
            if (eventWatcher != null)
            {
                eventWatcher.Stop();
            }
        }


        /// <summary>
        /// Blocks the calling thread until initialization has completed, for example:
        /// <example>
        /// <code>
        /// ThreadPool.QueueUserWorkItem(new WaitCallback(watcher.Initialize)); 
        /// watcher.WaitForInitComplete();
        /// </code>
        /// </example>
        /// </summary>
        /// <param name="timeout">Timeout value in milliseconds.</param>
        public void WaitForInitComplete(int timeout)
        {
            // The result is ignored, so on timeout the caller goes on with the watcher possibly
            // not yet started.
            this.initComplete.WaitOne(timeout, false);
        }


        /// <summary>
        /// Event that occurs when the registry is updated. 
        /// </summary>
        public event RegistryUpdated RegistryChanged;
        #endregion


        #region private methods
        /// <summary>
        /// A string representation of the registry hive.
        /// </summary>
        /// <param name="regHive">RegistryHive</param>
        /// <returns>String representation of the registry hive.</returns>
        private static string HiveToString(RegistryHive regHive)
        {
            // Stays empty for any hive other than LocalMachine; debug builds also assert.
            string result = String.Empty;
            switch (regHive)
            {
                case RegistryHive.LocalMachine:
                    result = "HKEY_LOCAL_MACHINE";
                    break;
                default:
                    Debug.Assert(false);
                    break;
            }
            return result;
        }

        /// <summary>
        /// Replaces the single backslash with a double backslash for WQL. 
        /// </summary>
        /// <param name="regKeyPath">The path to the registry key</param>
        /// <returns>The registry path has a double backlash</returns>
        private static string ModifyKeyPath(string regKeyPath)
        {
            return regKeyPath.Replace(@"\", @"\\");
        }


        /// <summary>
        /// Creates the registry key for the HKLM. 
        /// </summary>
        /// <param name="regHive">The registry hive. </param>
        /// <param name="regKeyPath">The path to the registry key</param>
        private static void CreateRegistryKey(RegistryHive regHive, string regKeyPath)
        {
            try
            {
                // The default view opens the hive on the local machine.
                RegistryKey rootKey = RegistryKey.OpenBaseKey(regHive, RegistryView.Default);
                rootKey.CreateSubKey(regKeyPath, RegistryKeyPermissionCheck.ReadSubTree).Close();
                rootKey.Close();
            }
            catch (Exception e)
            {
                Trace.WriteLine(String.Format("Unabled to access registry hive {0}", HiveToString(regHive)));
                Trace.WriteLine(e);
            }
        }
        #endregion


        #region event handlers
        /// <summary>
        /// Callback for System.Management ManagementEventWatcher. 
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">EventArguments</param>
        private void eventWatcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            // The event is raised on a WMI thread, not the thread that subscribed.
            if (RegistryChanged != null)
            {
                RegistryChanged();
            }
        }
        #endregion
    }
}
