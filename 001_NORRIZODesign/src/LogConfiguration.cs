using System;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics;
using Microsoft.Win32;
using System.Threading;
using System.Security;

namespace NORRIZO.Design
{
    /// <summary>
    /// Encapsulates System.Diagnostics logging configuration. Configurations are grouped via name, for example, 
    /// two LogConfiguration objects with the same name will have the same writers, switches and trace sources.
    /// Only one LogConfiguration object will be initialized per distinct name, the extra references to an existing, 
    /// distinctly named object will be returned instead of current a new one being created. 
    /// </summary>
    internal class LogConfiguration
    {
        #region members
        
        /// <summary>
        /// Registry key for the Diagnostic settings. 
        /// </summary>
        private const string RegistrySettingsKey = @"SOFTWARE\Microsoft\NORRIZO\Diagnostics";
        
        /// <summary>
        /// Name for the level switch value.
        /// </summary>
        private const string levelName = "Level"; 
        
        /// <summary>
        /// Name for the textfile trace listener location. 
        /// </summary>
        private const string textFileName = "TextFile";

        /// <summary>
        /// Name of the text writer listener. 
        /// </summary>
        private const string textWriterName = "NORRIZO.Diagnostics.TextWriter";

        /// <summary>
        /// Dictionary of active loggers. 
        /// </summary>
        private static Dictionary<string, LogConfiguration> ActiveLoggers = new Dictionary<string, LogConfiguration>();

        /// <summary>
        /// Flag representing if the source should only use registry switch settings. 
        /// </summary>
        private bool useRegistryOnly;

        /// <summary>
        /// Flag representing if the registry hive was set. 
        /// </summary>
        private bool registryHiveSet;

        /// <summary>
        /// Accessible Windows registry hive. 
        /// </summary>
        private RegistryHive accessibleHive = RegistryHive.LocalMachine;

        /// <summary>
        /// Name of this logger. 
        /// </summary>
        private string name;

        /// <summary>
        /// Trace source object. 
        /// </summary>
        private TraceSource traceSource;

        /// <summary>
        /// Watcher for app configuration. 
        /// </summary>
        private ConfigTraceSwitchWatcher appConfigWatcher;

        /// <summary>
        /// Watcher for registry updates. 
        /// </summary>
        private ConfigTraceRegistryWatcher registryWatcher; 
        #endregion

        #region construction
        /// <summary>
        /// Creates a new log configuration object.  If a similiarly named configuration already exists,
        /// then it won't create a new object, instead it will return the existing one. 
        /// This is to avoid duplicate listeners and switches being added. 
        /// </summary>
        /// <param name="sourceName">Name of the log source</param>
        /// <returns>LogConfiguration object</returns>
        public static LogConfiguration GetInstance(string sourceName)
        {
            LogConfiguration newInstance = null;

            // The check and the add happen under one lock so two threads asking for the same new
            // name cannot both create an instance.
            lock (ActiveLoggers)
            {
                if (ActiveLoggers.ContainsKey(sourceName))
                {
                    newInstance = ActiveLoggers[sourceName];
                }
                else
                {
                    // The constructor runs inside the lock and waits up to 10 seconds for the
                    // registry watcher, so other callers of GetInstance can block that long.
                    newInstance = new LogConfiguration(sourceName);
                    ActiveLoggers.Add(sourceName, newInstance);
                }
            }

            return newInstance;
        }


        /// <summary>
        /// Shuts down the LogConfiguration. 
        /// </summary>
        public void Uninitialize()
        {
            lock (ActiveLoggers)
            {
                // After removal, a later GetInstance with the same name builds a new instance.
                ActiveLoggers.Remove(name);
            }

            AppDomain.CurrentDomain.UnhandledException -= new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            String sessionStatus = String.Format("Closing logging session: Name:\"{2}\", Time:{0}, Dll:{1}", DateTime.Now, Assembly.GetEntryAssembly(), this.name);
            this.traceSource.TraceData(TraceEventType.Critical, 0, sessionStatus);

            StopAppConfigurationWatcher();
            this.registryWatcher.Uninitialize(); 
        }


        /// <summary>
        /// Constructor for LogConfiguration. 
        /// </summary>
        /// <param name="sourceName">Name of the source.</param>
        private LogConfiguration(string sourceName)
        {
            name = sourceName;
            
            // Subscribe to all unhandled exceptions
            AppDomain.CurrentDomain.UnhandledException +=new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            // Error is the starting level until the registry gives one.
            this.traceSource = new TraceSource(name, SourceLevels.Error);

            // Default state for the trace source.
            Trace.AutoFlush = true;

            // Setup the registy watcher. 
            registryWatcher = new ConfigTraceRegistryWatcher(RegistryHive.LocalMachine, RegistrySettingsKey);
            // The watcher is started on a pool thread and waited for up to 10 seconds, so a slow
            // or hung WMI call cannot block this constructor indefinitely.
            ThreadPool.QueueUserWorkItem(new WaitCallback(registryWatcher.Initialize));
            registryWatcher.WaitForInitComplete(10000); // Wait for 10 seconds.
            // The handler is attached only after the wait, so a change raised during start-up is
            // not passed on.
            registryWatcher.RegistryChanged += new ConfigTraceRegistryWatcher.RegistryUpdated(OnRegistryUpdate); 

            // Try to update register logging options. 
            UpdateLoggingOptions(RegistryHive.CurrentUser);
            // LocalMachine is read second, so values found there override those from CurrentUser
            // and it is the hive used for later refreshes.
            UpdateLoggingOptions(RegistryHive.LocalMachine);

            // No registry hive, report error. 
            if (!registryHiveSet)
            {
                String error = "Warning: Unable to access registry to update Diagnostic settings";                
                Trace.WriteLine(error);
            }

            // No configuration file watcher if we're only using the registry for trace controls.
            if (!useRegistryOnly)
            {
                // Created only when neither hive has the settings key; otherwise
                // UpdateLoggingOptions has already decided to use the registry only.
                appConfigWatcher = new ConfigTraceSwitchWatcher();
            }

            // Start of logging session. 
            String sessionStatus = String.Format("New logging session: Name:\"{2}\", Time:{0}, Dll:{1}", DateTime.Now, Assembly.GetEntryAssembly(), this.name);
            this.traceSource.TraceData(TraceEventType.Critical, 0, sessionStatus);
        }
        #endregion


        #region public properties
        /// <summary>
        /// Gets the underlying trace source.
        /// </summary>
        public TraceSource TracingSource
        {
            get
            {
                return traceSource;
            }
        }        
        #endregion
        
        #region event handlers
        /// <summary>
        /// Event handler for registry updates
        /// </summary>
        void OnRegistryUpdate()
        {
            // Live updates reread only the hive that last opened successfully.
            if (this.registryHiveSet)
            {
                UpdateLoggingOptions(this.accessibleHive);
            }
            else
            {
                String warning = "Warning: Unable to access registry to update Diagnostic settings.";                
                Trace.WriteLine(warning);
            }
        }        
        #endregion


        #region private methods
        /// <summary>
        /// Reads the registry hives for configuration information. 
        /// </summary>
        /// <param name="hive">Hive to read</param>
        private void UpdateLoggingOptions(RegistryHive hive)
        {
            bool logLevelUpdate = false;
            string textFile = null;
            int newLevel = 0;
            RegistryKey perfKey = null;

            try
            {
                // The root key is opened even when the settings subkey is missing; only the
                // subkey's presence switches to registry-only mode.
                RegistryKey rootKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default);

                // Check for valid openings of specified hive. 
                if (rootKey != null)
                {
                    registryHiveSet = true;
                    accessibleHive = hive;

                    perfKey = rootKey.OpenSubKey(RegistrySettingsKey);
                    rootKey.Close();

                    // Logging options are set in the registry. 
                    if (perfKey != null)
                    {
                        // Once the key exists, the configuration file watcher is stopped for the
                        // rest of the session.
                        useRegistryOnly = true;
                        StopAppConfigurationWatcher();                        

                        if (perfKey.GetValue(levelName) != null)
                        {
                            // The value must be a DWORD; any other type makes the cast throw, and
                            // the level and file are then not applied for this hive.
                            newLevel = (int)perfKey.GetValue(levelName);
                            logLevelUpdate = true;
                        }

                        if (perfKey.GetValue(textFileName) != null)
                        {
                            textFile = (perfKey.GetValue(textFileName)) as string;
                        }

                        // The key is closed before the listeners change, so a failing listener
                        // cannot leave it open.
                        perfKey.Close();

                        if (logLevelUpdate)
                        {
                            traceSource.Switch.Level = SourceLevelFromNumber(newLevel);
                        }

                        if (textFile != null)
                        {
                            // The old listener is closed first, so that its file is free for a new one.
                            if (traceSource.Listeners[textWriterName] != null)
                            {
                                traceSource.Listeners[textWriterName].Close();
                            }

                            // An empty TextFile value removes the file listener; a missing value
                            // leaves it as it is.
                            if (textFile == string.Empty)
                            {
                                traceSource.Listeners.Remove(textWriterName);
                            }
                            else
                            {
                                // The old listener is removed first so that each update leaves
                                // only one listener with this name.
                                traceSource.Listeners.Remove(textWriterName);
                                traceSource.Listeners.Add(new TextWriterTraceListener(textFile, textWriterName));
                            }
                        }
                    }
                }
            }
            catch (SecurityException)
            {
                // If we were explicitly denied access, report error. 
                if (hive == RegistryHive.CurrentUser)
                {
                    string warning = String.Format("Warning: Unable to open registry hive HKCU, due to a security exception; logging can not be controlled via registry.");
                    Trace.WriteLine(warning);                    
                }
            }
            catch (Exception)
            {
                if (perfKey != null)
                {
                    perfKey.Close();
                }

                // If there was another reason that we couldn't open the registry hive, report that error. 
                if (hive == RegistryHive.CurrentUser)
                {
                    string warning = String.Format("Warning: Unable to open registry hive HKCU; logging can not be controlled via registry.");
                    Trace.WriteLine(warning);                    
                }
            }
        }
        

        /// <summary>
        /// Stops the app configuration watcher. 
        /// </summary>
        private void StopAppConfigurationWatcher()
        {
            if (appConfigWatcher != null)
            {
                appConfigWatcher.Close(); 
                appConfigWatcher = null;
            }
        }
        

        /// <summary>
        /// Numeric to SourceLevel converter.
        /// This magic number bit mask is part of the registry interface. 
        /// </summary>
        /// <param name="newLevel">Numeric source level</param>
        /// <returns>Correct SourceLevels enumeration value</returns>
        private SourceLevels SourceLevelFromNumber(int newLevel)
        {
            // Numbers not listed fall through to All, so an unknown value turns on full tracing
            // rather than none.
            SourceLevels levels = SourceLevels.All;
            switch (newLevel)
            {
                case -1:
                    levels = SourceLevels.All;
                    break;

                case 0:
                    levels = SourceLevels.Off;
                    break;

                case 1:
                    levels = SourceLevels.Critical;
                    break;

                // Each number is the sum of the flags of that level and all more severe ones: 3 =
                // Critical 1 + Error 2, 7 adds Warning 4, 15 adds Information 8, 31 adds Verbose
                // 16.
                case 3:
                    levels = SourceLevels.Error;
                    break;

                case 15:
                    levels = SourceLevels.Information;
                    break;

                case 7:
                    levels = SourceLevels.Warning;
                    break;

                case 31:
                    levels = SourceLevels.Verbose;
                    break;

                case 0xFF00:
                    levels = SourceLevels.ActivityTracing;
                    break;

                default:
                    levels = SourceLevels.All;
                    break;
            }

            return levels;
        }


        /// <summary>
        /// Catch all unhandled exceptions in the host AppDomain
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Unhandled exception arguments</param>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // This is only logged; the process goes on ending just as it would without this
            // handler.
            this.traceSource.TraceData(TraceEventType.Critical, 0, "An unhandled exception has occurred.", e.ExceptionObject);
        }

        private LogConfiguration()
        {
        }
        #endregion
    }
}
