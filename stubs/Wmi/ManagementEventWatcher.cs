// Stand-in for WMI's registry events (System.Management), which Mono does not implement: only the
// members that NORRIZO.Design's ConfigTraceRegistryWatcher uses. A RegistryTreeChangeEvent query
// is watched as the folder in which Mono keeps that registry tree (MONO_REGISTRY_PATH, else
// /etc/mono/registry), and every change below it raises EventArrived.
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    /// <summary>
    /// A WQL event query.
    /// </summary>
    public class EventQuery
    {
        internal readonly string QueryString;

        public EventQuery(string language, string query)
        {
            QueryString = query;
        }
    }

    /// <summary>
    /// Arguments of an event that arrived.
    /// </summary>
    public class EventArrivedEventArgs : EventArgs
    {
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    /// <summary>
    /// Raises EventArrived while started, each time the registry tree named by the query's Hive and
    /// RootPath changes.
    /// </summary>
    public class ManagementEventWatcher
    {
        private readonly EventQuery query;
        private FileSystemWatcher watcher;

        public ManagementEventWatcher(EventQuery query)
        {
            this.query = query;
        }

        public event EventArrivedEventHandler EventArrived;

        public void Start()
        {
            if (Condition("Hive") != "HKEY_LOCAL_MACHINE")
            {
                throw new NotSupportedException("Only HKEY_LOCAL_MACHINE is watched: " + query.QueryString);
            }
            // Mono keeps each key as a folder, named in lower case, below the hive's folder.
            string store = Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") ?? "/etc/mono/registry";
            string path = Condition("RootPath").Replace(@"\\", "/").ToLowerInvariant();
            watcher = new FileSystemWatcher(Path.Combine(store, "LocalMachine", path));
            watcher.IncludeSubdirectories = true;
            watcher.Changed += OnChanged;
            watcher.Created += OnChanged;
            watcher.Deleted += OnChanged;
            watcher.Renamed += OnChanged;
            watcher.EnableRaisingEvents = true;
        }

        public void Stop()
        {
            if (watcher != null)
            {
                watcher.Dispose();
                watcher = null;
            }
        }

        private string Condition(string name)
        {
            return Regex.Match(query.QueryString, name + @"\s*=\s*'([^']*)'").Groups[1].Value;
        }

        private void OnChanged(object sender, FileSystemEventArgs e)
        {
            EventArrivedEventHandler handler = EventArrived;
            if (handler != null)
            {
                handler(this, new EventArrivedEventArgs());
            }
        }
    }
}
