/*
 * Plain data classes for XmlSerializer that hold the plugin's settings: back-end connection and
 * login values, lists of site types and protocols, TV series name translations with default
 * separators and formats, remote sites with local and remote folders, and GUI sorting and
 * visibility options. Every list property creates an empty list on first read, so its getter never
 * returns null, even after null was assigned. XmlElement attributes on the list properties make
 * each item a repeated element directly under its parent, with no wrapping container element.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

namespace mp_torrent.Settings.Data
{
    /// <summary>
    /// Back-end connection settings. Each value is written as a separate element named after its
    /// property. Port is held as text, so nothing here checks that it is numeric.
    /// </summary>
    public class SettingsGeneral
    {
        string __BackEnd;
        string __Address;
        string __Port;
        bool __Ssl;
        /// <summary>
        /// SslTrustAll and SslTrustKey are stored alongside Ssl as independent values; nothing in
        /// this class ties them together.
        /// </summary>
        bool __SslTrustAll;
        string __SslTrustKey;
        string __Folder;
        bool __UseAuth;
        string __Username;
        string __Password;
        /// <summary>
        /// DonwloadFolder is a separate value from Folder. The property name is also the XML
        /// element name, so renaming it would stop values in existing files from loading into it.
        /// </summary>
        string __DonwloadFolder;

        public string BackEnd
        {
            get { return __BackEnd; }
            set { __BackEnd = value; }
        }
        public string Address
        {
            get { return __Address; }
            set { __Address = value; }
        }
        public string Port
        {
            get { return __Port; }
            set { __Port = value; }
        }
        public bool Ssl
        {
            get { return __Ssl; }
            set { __Ssl = value; }
        }
        public bool SslTrustAll
        {
            get { return __SslTrustAll; }
            set { __SslTrustAll = value; }
        }
        public string SslTrustKey
        {
            get { return __SslTrustKey; }
            set { __SslTrustKey = value; }
        }
        public string Folder
        {
            get { return __Folder; }
            set { __Folder = value; }
        }
        public bool UseAuth
        {
            get { return __UseAuth; }
            set { __UseAuth = value; }
        }
        public string Username
        {
            get { return __Username; }
            set { __Username = value; }
        }
        public string Password
        {
            get { return __Password; }
            set { __Password = value; }
        }
        public string DonwloadFolder
        {
            get { return __DonwloadFolder; }
            set { __DonwloadFolder = value; }
        }
    }

    /// <summary>
    /// Container for the site type list, serialized as repeated SiteTypes elements.
    /// </summary>
    public class SettingsSiteTypes
    {
        [XmlIgnore]
        private List<SiteType> _SiteTypes;

        [XmlElement("SiteTypes")]
        public List<SiteType> SiteTypes
        {
            // Assigning null stores null, and the getter then replaces it with a new empty list on
            // the next read.
            set
            {
                if (_SiteTypes == null)
                    this._SiteTypes = new List<SiteType>();

                this._SiteTypes = value;

            }
            get
            {
                if (_SiteTypes == null)
                    this._SiteTypes = new List<SiteType>();

                return _SiteTypes;

            }
        }
    }

    /// <summary>
    /// One entry of the site type list: a code paired with a description.
    /// </summary>
    public class SiteType
    {
        string __SiteTypeCode;
        string __SiteTypeDescription;

        public string SiteTypeCode
        {
            get { return __SiteTypeCode; }
            set { __SiteTypeCode = value; }
        }
        public string SiteTypeDescription
        {
            get { return __SiteTypeDescription; }
            set { __SiteTypeDescription = value; }
        }
    }

    /// <summary>
    /// Same lazy list pattern as SettingsSiteTypes, with each ProtocolType written as a Protocol
    /// element.
    /// </summary>
    public class SettingsProtocols
    {
        [XmlIgnore]
        private List<ProtocolType> _Protocol;

        /// <summary>
        /// Assigning null behaves as in SiteTypes: the next read of the getter yields a fresh empty
        /// list.
        /// </summary>
        [XmlElement("Protocol")]
        public List<ProtocolType> Protocol
        {
            set
            {
                if (_Protocol == null)
                    this._Protocol = new List<ProtocolType>();

                this._Protocol = value;

            }
            get
            {
                if (_Protocol == null)
                    this._Protocol = new List<ProtocolType>();

                return _Protocol;

            }
        }
    }

    /// <summary>
    /// Protocol code and description pair, listed by SettingsProtocols.
    /// </summary>
    public class ProtocolType
    {
        string __ProtocolCode;
        string __ProtocolDescription;

        public string ProtocolCode
        {
            get { return __ProtocolCode; }
            set { __ProtocolCode = value; }
        }
        public string ProtocolDescription
        {
            get { return __ProtocolDescription; }
            set { __ProtocolDescription = value; }
        }
    }

    /// <summary>
    /// Default separator, season format and episode format, plus per-series entries listed as
    /// TVSeriesTranslation elements.
    /// </summary>
    public class SettingsTVSeries
    {
        string __DefaultSeparator;
        string __DefaultSeasonFormat;
        string __DefaultEpisodeFormat;
        [XmlIgnore]
        private List<TVSeries> _TVseries;
        public string DefaultSeparator
        {
            get { return __DefaultSeparator; }
            set { __DefaultSeparator = value; }
        }
        public string DefaultSeasonFormat
        {
            get { return __DefaultSeasonFormat; }
            set { __DefaultSeasonFormat = value; }
        }
        public string DefaultEpisodeFormat
        {
            get { return __DefaultEpisodeFormat; }
            set { __DefaultEpisodeFormat = value; }
        }

        /// <summary>
        /// The element name differs from the property name, so XML files must use
        /// TVSeriesTranslation for each item.
        /// </summary>
        [XmlElement("TVSeriesTranslation")]
        public List<TVSeries> TVseries
        {
            set
            {
                if (_TVseries == null)
                    this._TVseries = new List<TVSeries>();

                this._TVseries = value;

            }
            get
            {
                if (_TVseries == null)
                    this._TVseries = new List<TVSeries>();

                return _TVseries;

            }
        }
    }

    /// <summary>
    /// One translation entry that pairs OriginalName with ModifiedName, with its own separator and
    /// formats stored next to the defaults held in SettingsTVSeries.
    /// </summary>
    public class TVSeries
    {
        string __OriginalName;
        string __ModifiedName;
        string __Separator;
        string __SeasonFormat;
        string __EpisodeFormat;

        public string OriginalName
        {
            get { return __OriginalName; }
            set { __OriginalName = value; }
        }
        public string ModifiedName
        {
            get { return __ModifiedName; }
            set { __ModifiedName = value; }
        }
        public string Separator
        {
            get { return __Separator; }
            set { __Separator = value; }
        }
        public string SeasonFormat
        {
            get { return __SeasonFormat; }
            set { __SeasonFormat = value; }
        }
        public string EpisodeFormat
        {
            get { return __EpisodeFormat; }
            set { __EpisodeFormat = value; }
        }
    }
    
    /// <summary>
    /// Holds the configured sites, each written as a Site element.
    /// </summary>
    public class SettingsSites
    {
        [XmlIgnore]
        private List<SettingsSite> _Sites;

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create the object when
        /// reading.
        /// </summary>
        public SettingsSites() { }

        [XmlElement("Site")]
        public List<SettingsSite> Sites
        {
            set
            {
                if (_Sites == null)
                    this._Sites = new List<SettingsSite>();

                this._Sites = value;

            }
            get
            {
                if (_Sites == null)
                    this._Sites = new List<SettingsSite>();

                return _Sites;

            }
        }

    }

    /// <summary>
    /// One site's connection values, local folders per media kind, a search term, and lists of
    /// remote folders. The three folder lists carry no XmlElement attribute, so each is written as
    /// a single wrapper element named after the property, holding string child elements.
    /// </summary>
    public class SettingsSite
    {
        private List<string> _TVRemoteDirs;
        private List<string> _MovieRemoteDirs;
        private List<string> _MP3RemoteDirs;

        string __SiteType;
        string __SiteName;
        string __Host;
        string __Protocol;
        bool __PASV;
        string __Port;
        string __UserName;
        string __Password;
        string __TVLocalDir;
        string __MovieLocalDir;
        string __MP3LocalDir;
        string __SearchTerm;

        public string SiteType
        {
            get { return __SiteType; }
            set { __SiteType = value; }
        }
        public string SiteName
        {
            get { return __SiteName; }
            set { __SiteName = value; }
        }
        public string Host
        {
            get { return __Host; }
            set { __Host = value; }
        }
        public string Protocol
        {
            get { return __Protocol; }
            set { __Protocol = value; }
        }
        public bool PASV
        {
            get { return __PASV; }
            set { __PASV = value; }
        }
        public string Port
        {
            get { return __Port; }
            set { __Port = value; }
        }
        public string UserName
        {
            get { return __UserName; }
            set { __UserName = value; }
        }
        public string Password
        {
            get { return __Password; }
            set { __Password = value; }
        }
        public string TVLocalDir
        {
            get { return __TVLocalDir; }
            set { __TVLocalDir = value; }
        }
        public string MovieLocalDir
        {
            get { return __MovieLocalDir; }
            set { __MovieLocalDir = value; }
        }
        public string MP3LocalDir
        {
            get { return __MP3LocalDir; }
            set { __MP3LocalDir = value; }
        }
        public string SearchTerm
        {
            get { return __SearchTerm; }
            set { __SearchTerm = value; }
        }

        /// <summary>
        /// As with the other list properties, the getter turns a missing or null list into an empty
        /// one, so callers can add folders without a null check.
        /// </summary>
        public List<string> TVRemoteDirs
        {
            set
            {
                if (_TVRemoteDirs == null)
                    _TVRemoteDirs = new List<string>();

                _TVRemoteDirs = value;

            }
            get
            {
                if (_TVRemoteDirs == null)
                    _TVRemoteDirs = new List<string>();

                return _TVRemoteDirs;

            }
        }

        /// <summary>
        /// Follows the same null-to-empty rule as TVRemoteDirs; MP3RemoteDirs below does too.
        /// </summary>
        public List<string> MovieRemoteDirs
        {
            set
            {
                if (_MovieRemoteDirs == null)
                    _MovieRemoteDirs = new List<string>();

                _MovieRemoteDirs = value;

            }
            get
            {
                if (_MovieRemoteDirs == null)
                    _MovieRemoteDirs = new List<string>();

                return _MovieRemoteDirs;

            }
        }

        public List<string> MP3RemoteDirs
        {
            set
            {
                if (_MP3RemoteDirs == null)
                    _MP3RemoteDirs = new List<string>();

                _MP3RemoteDirs = value;

            }
            get
            {
                if (_MP3RemoteDirs == null)
                    _MP3RemoteDirs = new List<string>();

                return _MP3RemoteDirs;

            }
        }
    }

    /// <summary>
    /// GUI preferences. XmlSerializer calls the parameterless constructor before reading, so these
    /// defaults remain for any property absent from the file.
    /// </summary>
    public class SettingsGUI
    {
        private ItemSortMethod __SortMethod;
        private bool __SortAscending;
        private string __PluginName;
        private bool __HidePlugin;

        public SettingsGUI()
        {
            // Defaults are sorting by item name in ascending order, a fixed plugin name, and the
            // plugin shown.
            SortMethod = ItemSortMethod.ItemName;
            SortAscending = true;
            PluginName = "dlCentral";
            HidePlugin = false;
        }

        public ItemSortMethod SortMethod
        {
            get { return __SortMethod; }
            set { __SortMethod = value; }
        }
        public bool SortAscending
        {
            get { return __SortAscending; }
            set { __SortAscending = value; }
        }
        public string PluginName
        {
            get { return __PluginName; }
            set { __PluginName = value; }
        }
        public bool HidePlugin
        {
            get { return __HidePlugin; }
            set { __HidePlugin = value; }
        }
    }

}
