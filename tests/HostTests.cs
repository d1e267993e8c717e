using MediaPortal;
using MediaPortal.Configuration;
using MediaPortal.GUI.Library;
using mp_torrent.BackEnd;
using mp_torrent.GUI;
using mp_torrent.Search;
using mp_torrent.Settings;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace mp_torrent.Tests
{
    /// <summary>
    /// The server stand-ins, and the plug-in's start class Inited as the host does it, on a config
    /// that names the Deluge stand-in.
    /// </summary>
    public class PluginHost : StandIns, IDisposable
    {
        /// <summary>
        /// The home window's Init result, kept for the first test to assert.
        /// </summary>
        public readonly bool Started;

        public PluginHost()
        {
            string config = Config.GetFile(Config.Dir.Config, "mp_torrent.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(config));
            File.WriteAllText(config, "<Settings><GeneralSettings><BackEnd>Deluge</BackEnd><Address>127.0.0.1</Address><Port>"
                + Deluge + "</Port><Password>deluge</Password></GeneralSettings></Settings>");
            // Host.Main is not run here, so the host's dialogs are registered by hand before any
            // window fetches them by id.
            Host.AddDialogs();
            GUIWindow home = new Window_Home();
            Started = home.Init();
            GUIWindowManager.Add(ref home);
        }

        public new void Dispose()
        {
            // Home refreshes nothing, so no window polls the stand-ins once they are gone.
            GUIWindowManager.ActivateWindow(5888);
            base.Dispose();
        }
    }

    public class HostTests : IClassFixture<PluginHost>
    {
        private readonly PluginHost host;
        /// <summary>
        /// Read when each test instance is built, which is after the fixture's Init has set the
        /// current adapter.
        /// </summary>
        private readonly ITorrentAdapter client = TorrentAdaptersManager.Instance.GetCurrentTorrentAdapter();

        public HostTests(PluginHost host)
        {
            this.host = host;
            // Empties the client so every test starts with no torrents, whatever the test before
            // it added.
            foreach (Torrent torrent in client.GetTorrentList())
                client.RemoveTorrent(torrent, false);
            GUIWindowManager.ActivateWindow(5888);
        }

        /// <summary>
        /// Types the commands at the host, with the dialogs' answers on standard input, and gives
        /// back what the host showed.
        /// </summary>
        private static string Type(string answers, params string[] commands)
        {
            // Console input and the host's screen are swapped for the call and restored in
            // finally, so a command that throws does not leave them redirected for later tests.
            TextReader input = Console.In;
            TextWriter output = Host.Screen;
            var shown = new StringWriter();
            Console.SetIn(new StringReader(answers));
            Host.Screen = shown;
            try
            {
                foreach (string command in commands)
                    Host.Execute(command);
            }
            finally
            {
                Console.SetIn(input);
                Host.Screen = output;
            }
            return shown.ToString();
        }

        private SearchResult Add(string query)
        {
            SearchResult result = StandIns.Search(query, SortOrder.BySeeders).First();
            client.AddTorrentByURL(result.TorrentUrl);
            return result;
        }

        /// <summary>
        /// Checks up to 50 times 100 ms apart, about five seconds, then returns one last check.
        /// </summary>
        private static bool Within(Func<bool> condition)
        {
            for (int i = 0; i < 50 && !condition(); i++)
                Thread.Sleep(100);
            return condition();
        }

        [Fact]
        public void StartReadsTheSettingsInitsTheNamedClientAndRegistersTheWindows()
        {
            Assert.True(host.Started);
            Assert.Equal(host.Deluge.ToString(), SettingsManager.Properties.GeneralSettings.Port);
            Assert.Equal("Deluge", client.GetName());
            // Logged in with the settings' password: without it the list is null.
            Assert.NotNull(client.GetTorrentList());
            Assert.All(new[] { 5889, 5891 }, id => Assert.NotNull(GUIWindowManager.GetWindow(id)));

            // Button 2 of home opens the active torrents window; button 4 there leads back to
            // home, whose listing ends with button 3.
            Assert.Contains("--- window 5889 ---", Type("", "click 2"));
            Assert.EndsWith("[3] Search" + Environment.NewLine, Type("", "click 4"));
        }

        [Fact]
        public void ActiveListShowsDownloadingAndSeedingTorrentsOrAPlaceholder()
        {
            string empty = Type("", "click 2");
            // With no torrents the list holds only the placeholder row, so the count reads 1.
            Assert.Contains("Active torrents: 1", empty);
            Assert.Contains("> 1. No torrents.", empty);

            SearchResult bunny = Add("bunny");
            client.PauseTorrent(StandIns.Find(client, Add("sintel")));
            // Leaving and re-entering the window rebuilds the list, which shows the downloading
            // torrent and leaves out the paused one.
            string shown = Type("", "click 4", "click 2");
            Assert.Contains("> 1. Big Buck Bunny 1080p (0.00%)", shown);
            Assert.DoesNotContain("Sintel", shown);
            Assert.DoesNotContain("No torrents.", shown);

            client.RemoveTorrent(StandIns.Find(client, bunny), false);
            Assert.EndsWith("> 1. No torrents." + Environment.NewLine, Type("", "click 4", "click 2"));
        }

        [Fact]
        public void RowMenuPausesAndRemovesThroughTheClient()
        {
            SearchResult bunny = Add("bunny");
            // The answer 2 picks the row menu's second entry, which the next assert shows pauses
            // the torrent.
            string menu = Type("2\n", "click 2", "menu 1");
            Assert.Contains("1. Stop", menu);
            Assert.Contains("3. Remove", menu);
            Assert.Equal(TorrentStatus.Paused, StandIns.Find(client, bunny).StatusCode);

            client.ResumeTorrent(StandIns.Find(client, bunny));
            // 3 picks Remove, and y answers the dialog that asks about the files.
            Assert.Contains("Remove also files?", Type("3\ny\n", "click 4", "click 2", "menu 1"));
            Assert.Null(StandIns.Find(client, bunny));
        }

        [Fact]
        public void DetailsShowTheTorrentAndItsFilesAndLeaveWhenItIsGone()
        {
            SearchResult bunny = Add("bunny");
            string details = Type("", "click 2", "select 1");
            Assert.Contains("--- window 5890 ---", details);
            // 691.69 MB is the torrent's size in 1024 steps, two decimals.
            Assert.Contains("Size: 691.69 MB  Progress: 0.00 %  Ratio: 0.000  ETA: 0s", details);
            Assert.Contains("Down: 0 B/s  Up: 0 B/s  Peers: 0  Seeds: 0", details);
            // The file rows arrive with a later refresh, hence the polling.
            Assert.True(Within(() => Type("", "show").Contains("1. Big Buck Bunny 1080p/bbb_1080p.mp4  0 B (0.00%)")));

            client.RemoveTorrent(StandIns.Find(client, bunny), false);
            // Once the torrent is gone, the details window goes back to the list by itself, so the
            // test waits for it.
            Assert.True(Within(() => GUIWindowManager.ActiveWindow == 5889));
        }

        [Fact]
        public void SearchOnAChosenSiteAndDownloadAResult()
        {
            // Cancelling the keyboard with ! ends on the home window, whose listing ends with
            // button 3.
            Assert.EndsWith("[3] Search" + Environment.NewLine, Type("!\n", "click 3"));

            // The keyboard takes ubuntu, then 1 picks the first site.
            string results = Type("ubuntu\n1\n", "click 3");
            Assert.Contains("1. The Pirate Bay" + Environment.NewLine + "  2. All", results);
            Assert.Contains("Results: 2", results);
            Assert.Contains("> 1. Ubuntu 22.04 Desktop amd64 - (812:40)  3.40 GB", results);
            Assert.Contains("2. Ubuntu 20.04 Server amd64 - (33:2)  1.24 GB", results);

            Assert.Contains("Success! Torrent added to download queue.", Type("y\n", "select 1"));
            Assert.Equal(new[] { "Ubuntu 22.04 Desktop amd64" }, client.GetTorrentList().Select(t => t.Name));
        }

        [Fact]
        public void SortByAsksTheLastSearchAgainInTheChosenOrder()
        {
            // The answer 2 picks the second site, All.
            Type("ubuntu\n2\n", "click 3");
            // Menu entry 2 sorts; the answer 2 then picks Combined, which puts the server image
            // first.
            string combined = Type("2\n2\n", "menu");
            Assert.Contains("1. BySeeders" + Environment.NewLine + "  2. Combined", combined);
            Assert.Contains("1. Ubuntu 20.04 Server amd64 - (33:2)  1.24 GB" + Environment.NewLine + "  2. Ubuntu 22.04 Desktop", combined);

            // Sorting again with BySeeders puts the desktop image back on top.
            Assert.Contains("1. Ubuntu 22.04 Desktop amd64 - (812:40)  3.40 GB" + Environment.NewLine + "  2. Ubuntu 20.04 Server", Type("2\n1\n", "menu"));
        }

        [Fact]
        public void FilterShowsTheTitlesThatContainItAndStaysForLaterSearches()
        {
            Type("ubuntu\n1\n", "click 3");
            // Entry 3 sets the filter; DESKTOP still matches the title "Desktop", so letter case
            // does not stop the match.
            string filtered = Type("3\nDESKTOP\n", "menu");
            Assert.Contains("Results: 1", filtered);
            Assert.DoesNotContain("Server", filtered);

            // A new search on the other site still gets the filter, so one result stays.
            string again = Type("1\nubuntu\n2\n", "menu");
            Assert.Contains("Results: 1", again);
            Assert.Contains("1. Ubuntu 22.04 Desktop", again);

            // An empty filter text lets both results through again.
            Assert.Contains("Results: 2", Type("3\n\n", "menu"));
        }
    }
}
