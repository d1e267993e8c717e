using mp_torrent.BackEnd;
using mp_torrent.Search;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace mp_torrent.Tests
{
    public class ManagerTests
    {
        [Fact]
        public void ClientAdaptersComeFromTheAdaptersFolderAndArePickedByName()
        {
            var manager = TorrentAdaptersManager.Instance;
            Assert.Equal(new[] { "Deluge", "uTorrent" }, manager.GetAdaptersList().Select(a => a.GetName()).OrderBy(n => n));

            var settings = new TorrentAdapterSettings("uTorrent", "127.0.0.1", 1, false, false, null, "", true, "user", "pass", "");
            ITorrentAdapter adapter = manager.SetCurrentTorrentAdapter("uTorrent", settings);
            Assert.Equal("uTorrent", adapter.GetName());
            Assert.Same(adapter, manager.GetCurrentTorrentAdapter());

            Assert.Null(manager.SetCurrentTorrentAdapter("utorrent", settings));
            Assert.Null(manager.GetCurrentTorrentAdapter());
        }

        [Fact]
        public void SearchAdaptersComeFromTheSearchFolderAndArePickedByName()
        {
            var manager = SearchAdapterManager.Instance;
            Assert.Equal(new[] { "The Pirate Bay" }, manager.GetAdaptersList().Select(a => a.GetSiteName()));
            Assert.Equal("The Pirate Bay", manager.SetCurrentTorrentAdapter("The Pirate Bay").GetSiteName());
            Assert.Null(manager.SetCurrentTorrentAdapter("Nowhere"));
        }

        private class FixedAdapter : ISearchAdapter
        {
            private readonly SearchResult[] results;

            public FixedAdapter(params SearchResult[] results)
            {
                this.results = results;
            }

            public List<SearchResult> Search(string query, SortOrder order, int maxResults)
            {
                return results.ToList();
            }

            public string BuildRssFeedUrlFromSearch(string query, SortOrder order)
            {
                return null;
            }

            public string GetSiteName()
            {
                return "fixed";
            }
        }

        private static SearchResult Result(string hash, string title, int seeds)
        {
            return new SearchResult(hash, title, title + ".torrent", null, "1 MB", DateTime.Now, seeds, 0);
        }

        [Fact]
        public void CombinedSearchKeepsOneResultPerHashMostSeedsFirst()
        {
            var first = new FixedAdapter(Result("A", "a from first", 10), Result("B", "b", 20));
            var second = new FixedAdapter(Result("A", "a from second", 50), Result("C", "c", 5));

            List<SearchResult> results = SearchAdapterManager.Instance.Search("q", new List<ISearchAdapter> { first, second }, SortOrder.BySeeders);

            Assert.Equal(new[] { "b", "a from first", "c" }, results.Select(r => r.Title));
        }
    }
}
