/*
 * Loads torrent adapter plugins by reflection from an Adapters folder beside this assembly,
 * selects one by name and initializes it with connection settings. A single lazily created manager
 * holds the cached adapter list and the current adapter. After Start, a timer raises
 * TorrentsUpdated on each tick. Start must run before UpdateTimer is set, because that setter uses
 * the timer Start creates.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.IO;

namespace mp_torrent.BackEnd
{
    /// <summary>
    /// Connection and folder settings that SetCurrentTorrentAdapter passes to the chosen adapter's
    /// Init.
    /// </summary>
    public class TorrentAdapterSettings
    {
        public string Name { get; set; }
        public string Address { get; set; }
        public int Port { get; set; }
        public bool Ssl { get; set; }
        public bool SslTrustAll { get; set; }
        public string SslTrustKey { get; set; }
        public string Folder { get; set; }
        public bool UseAuth { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string DownloadFolder { get; set; }

        public TorrentAdapterSettings(string name, string address, int port, bool ssl, bool sslTrustAll, string sslTrustKey, string folder, bool useAuthentication, string username, string password, string downloadFolder)
        {
            Name = name;
            Address = address;
            Port = port;
            Ssl = ssl;
            SslTrustAll = sslTrustAll;
            SslTrustKey = sslTrustKey;
            Folder = folder;
            UseAuth = useAuthentication;
            Username = username;
            Password = password;
            DownloadFolder = downloadFolder;
        }
    }

    public class TorrentAdaptersManager
    {
        static NLog.Logger logger = LogManager.GetCurrentClassLogger();
        private static TorrentAdaptersManager instance;
        /// <summary>
        /// Stays null until GetAdaptersList first runs. After that it is reused, so plugins are
        /// loaded only once.
        /// </summary>
        private List<ITorrentAdapter> adapterList = null;
        /// <summary>
        /// Replaced on every SetCurrentTorrentAdapter call, including with null when no name
        /// matches.
        /// </summary>
        private ITorrentAdapter currentAdapter = null;

        public event TorrentAdded TorrentAdded;
        public event TorrentRemoved TorrentRemoved;
        public event TorrentsUpdated TorrentsUpdated;

        private System.Timers.Timer _updateTimer;
        private System.ComponentModel.BackgroundWorker _bgWorker;

        /// <summary>
        /// Constructor
        /// </summary>
        private TorrentAdaptersManager()
        {
        }

        /// <summary>
        /// The instance is created on first access and the same one is returned afterwards.
        /// </summary>
        public static TorrentAdaptersManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new TorrentAdaptersManager();
                }
                return instance;
            }
        }

        public void Start()
        {
            logger.Info("Starting torrent adapter utils");
            try
            {
                // The interval is in milliseconds, so this fires about once a second. Elapsed runs
                // on a thread-pool thread, not the caller's thread.
                _updateTimer = new System.Timers.Timer(1000);
                _updateTimer.Elapsed += _updateTimer_Elapsed;
                _updateTimer.Start();
            }
            catch (Exception e)
            {
                logger.ErrorException("Error setting up timer", e);
            }
        }

        /// <summary>
        /// Write-only interval in milliseconds. Stop and Start restart the countdown with the new
        /// value, for example 5000 gives one update every five seconds.
        /// </summary>
        public double UpdateTimer
        {
            set 
            {
                _updateTimer.Stop();
                _updateTimer.Interval = value;
                _updateTimer.Start();
            }
        }

        /// <summary>
        /// Forwards each tick as an argument-free TorrentsUpdated event. Exceptions from handlers
        /// are logged so they don't escape the timer callback.
        /// </summary>
        private void _updateTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                if (TorrentsUpdated != null)
                {
                    TorrentsUpdated();
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException("Error in update timer elapsed", ex);
            }
        }
        
        /// <summary>
        /// Register all assemblies in folder Adapters
        /// </summary>
        public List<ITorrentAdapter> GetAdaptersList()
        {
            if (adapterList == null)
            {
                string assemblyFolder = Path.GetDirectoryName(Assembly.GetAssembly(typeof(TorrentAdaptersManager)).Location);
                // A backslash separator is appended directly, so the path has the Windows form.
                assemblyFolder += "\\Adapters";
                var assemblyList = new List<Assembly>();

                // Only .dll files at the top level of the folder are loaded. If the folder is
                // missing, GetFiles throws and adapterList stays null.
                foreach (var file in Directory.GetFiles(assemblyFolder, "*.dll"))
                {
                    assemblyList.Add(Assembly.LoadFile(file));
                }

                var type2 = typeof(ITorrentAdapter);
                // Matches every concrete class in the loaded assemblies that implements
                // ITorrentAdapter. The interface itself is excluded because interfaces count as
                // abstract.
                var types2 =
                    from assembly in assemblyList
                    from assemblyType in assembly.GetTypes()
                    where type2.IsAssignableFrom(assemblyType) && !assemblyType.IsAbstract
                    select assemblyType;

                adapterList = new List<ITorrentAdapter>();
                foreach (var t in types2)
                {
                    // Creates one instance per matching class, using its parameterless constructor;
                    // abstract classes and interfaces were left out above.
                    adapterList.Add((ITorrentAdapter)Activator.CreateInstance(t));
                }
            }

           return adapterList;
        }

        public ITorrentAdapter SetCurrentTorrentAdapter(string name, TorrentAdapterSettings settings)
        {
            logger.Info("Setting current torrent adapter.");
            if (adapterList == null)
                GetAdaptersList();
            // Takes the first adapter whose GetName is exactly equal to name, using a
            // case-sensitive string comparison.
            currentAdapter = adapterList.Find(adapt => adapt.GetName().Equals(name));
            // Init is called only on a match. Otherwise null is returned and any previous adapter
            // is dropped.
            if (currentAdapter != null)
                currentAdapter.Init(settings);
            return currentAdapter;
        }

        /// <summary>
        /// Returns null until SetCurrentTorrentAdapter has found an adapter.
        /// </summary>
        public ITorrentAdapter GetCurrentTorrentAdapter()
        {
            return currentAdapter;
        }
    }
}
