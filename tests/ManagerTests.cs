using mp_torrent.BackEnd;
using mp_torrent.Search;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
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

        [Fact]
        public void AdapterFoldersSkipInterfacesAndAbstractClasses()
        {
            // A plug-in assembly that holds only interfaces built on the adapter interfaces, in
            // both folders.
            string dir = Path.GetDirectoryName(typeof(SearchAdapterManager).Assembly.Location);
            var name = new AssemblyName("AdapterInterfaces");
            AssemblyBuilder assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Save, Path.GetTempPath());
            ModuleBuilder module = assembly.DefineDynamicModule(name.Name, name.Name + ".dll");
            foreach (Type adapter in new[] { typeof(ISearchAdapter), typeof(ITorrentAdapter) })
                module.DefineType("IMore" + adapter.Name, TypeAttributes.Public | TypeAttributes.Interface | TypeAttributes.Abstract, null, new[] { adapter }).CreateType();
            assembly.Save(name.Name + ".dll");
            string[] copies = { Path.Combine(dir, "Search", "AdapterInterfaces.dll"), Path.Combine(dir, "Adapters", "AdapterInterfaces.dll") };
            foreach (string copy in copies)
                File.Copy(Path.Combine(Path.GetTempPath(), "AdapterInterfaces.dll"), copy, true);
            try
            {
                var search = (SearchAdapterManager)Activator.CreateInstance(typeof(SearchAdapterManager), true);
                var clients = (TorrentAdaptersManager)Activator.CreateInstance(typeof(TorrentAdaptersManager), true);
                Assert.Equal(new[] { "The Pirate Bay" }, search.GetAdaptersList().Select(a => a.GetSiteName()));
                Assert.Equal(new[] { "Deluge", "uTorrent" }, clients.GetAdaptersList().Select(a => a.GetName()).OrderBy(n => n));
            }
            finally
            {
                foreach (string copy in copies)
                    File.Delete(copy);
            }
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
