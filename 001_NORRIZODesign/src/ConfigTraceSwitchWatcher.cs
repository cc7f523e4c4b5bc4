using System;
using System.IO;
using System.Threading; 
using System.Diagnostics; 
using System.Text.RegularExpressions;

namespace NORRIZO.Design
{
    /// <summary>
    /// Watches the configuration file for changes and updates the trace settings.  
    /// </summary>
    public class ConfigTraceSwitchWatcher
    {
        /// <summary>
        /// FileSystemWatcher object
        /// </summary>
        private FileSystemWatcher watcher;

        /// <summary>
        /// The application configuration file
        /// </summary>
        private string appConfigFile; 


        /// <summary>
        /// Initializes a new instance of the ConfigTraceSwitchWatcher class. 
        /// </summary>
        public ConfigTraceSwitchWatcher()
        {
            // The path keeps its casing, as the folder must exist to be watched; the comparison in
            // watcher_Changed ignores case, so the casing of e.FullPath does not matter.
            this.appConfigFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile; 
            // Removes the host-process suffix so the watched name matches the real application
            // configuration file.
            this.appConfigFile = Regex.Replace(this.appConfigFile, @"\.VSHOST", "", RegexOptions.IgnoreCase); 
            this.Initialize();
        }
        
        /// <summary>
        /// Initializes a new instance of the ConfigTraceSwitchWatcher class. 
        /// </summary>
        /// <param name="fileName">Path to the file in question</param>
        public ConfigTraceSwitchWatcher(string fileName)
        {
            this.appConfigFile = fileName; 
            this.Initialize(); 
        }


        /// <summary>
        /// Close the FileSystemWatcher. 
        /// </summary>
        public void Close()
        {
            // Stopping event raising before dropping the reference keeps a late event from
            // reaching watcher_Changed with a null appConfigFile.
            this.watcher.EnableRaisingEvents = false;
            this.watcher = null; 
            this.appConfigFile = null; 
        }


        /// <summary>
        /// Creates the FileSystemWatcher and sets the event handlers. 
        /// </summary>
        private void Initialize()
        {
            // An empty path would make the watcher directory empty and FileSystemWatcher would
            // reject it.
            if (this.appConfigFile == null || this.appConfigFile.Length == 0)
            {
                throw new ArgumentException("appConfigFile"); 
            }

            // The whole directory is watched, so events for every file in it arrive and
            // watcher_Changed must filter by name.
            string directory = Path.GetDirectoryName(this.appConfigFile); 
            this.watcher = new FileSystemWatcher(directory);
            this.watcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName;
            this.watcher.Changed += new FileSystemEventHandler(watcher_Changed);
            this.watcher.Deleted += new FileSystemEventHandler(watcher_Changed);
            // Deleted and Created are also routed here so that replacing the file, not only
            // editing it, triggers a refresh.
            this.watcher.Created += new FileSystemEventHandler(watcher_Changed);
            this.watcher.EnableRaisingEvents = true;
        }


        /// <summary>
        /// Event handler for modification of the configuration file. 
        /// </summary>
        /// <param name="sender">object that sent the event</param>
        /// <param name="e">File Systen arguments</param>
        void watcher_Changed(object sender, FileSystemEventArgs e)
        {
            // Only changes to the configuration file itself count; other files in the same
            // directory are ignored.
            if (String.Compare(this.appConfigFile, e.FullPath, true, Thread.CurrentThread.CurrentCulture) == 0)            
            {
                // Trace.Refresh rereads the trace settings in the configuration file; one save may
                // raise several events and refresh more than once.
                Trace.Refresh();
            }            
        }
    }
}
