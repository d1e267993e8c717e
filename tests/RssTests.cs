using mp_torrent.Search;
using mp_torrent.Search.Rss;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace mp_torrent.Tests
{
    public class RssTests : IDisposable
    {
        private readonly string feed = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public RssTests()
        {
            string items = string.Concat(Enumerable.Range(1, 3).Select(i =>
                "<item><title>Item " + i + "</title><link>http://site/" + i + "</link>" +
                "<enclosure url=\"http://site/" + i + ".torrent\" type=\"application/x-bittorrent\" length=\"" + i * 1000 + "\"/>" +
                "<category>Video</category><pubDate>0" + i + " Jan 2011 10:00:00 GMT</pubDate></item>"));
            File.WriteAllText(feed, "<?xml version=\"1.0\"?><rss version=\"2.0\"><channel><title>t</title>" + items + "</channel></rss>");
        }

        public void Dispose()
        {
            File.Delete(feed);
        }

        private class FeedAdapter : RssFeedSearchAdapter
        {
            private readonly string url;

            public FeedAdapter(string url)
            {
                this.url = url;
            }

            protected override SearchResult FromRssItemToSearchResult(Item item)
            {
                return new SearchResult(item.Link, item.Title, item.EnclosureUrl, item.Link, item.Length + " B", item.PubDate, 0, 0);
            }

            protected override string GetUrl(string query, SortOrder order)
            {
                return url;
            }

            public override string GetSiteName()
            {
                return "feed";
            }
        }

        [Fact]
        public void ParserReadsEveryItemOfTheFeed()
        {
            List<Item> items = new RssParser(new Uri(feed).AbsoluteUri).Parse();

            Assert.Equal(3, items.Count);
            Item second = items[1];
            Assert.Equal("Item 2", second.Title);
            Assert.Equal("http://site/2", second.Link);
            Assert.Equal("http://site/2.torrent", second.EnclosureUrl);
            Assert.Equal("application/x-bittorrent", second.EnclosureType);
            Assert.Equal(2000, second.Length);
            Assert.Equal("Video", second.Category);
            Assert.Equal(new DateTime(2011, 1, 2, 10, 0, 0, DateTimeKind.Utc), second.PubDate.ToUniversalTime());
        }

        [Fact]
        public void FeedAdapterGivesAtMostMaxResultsInFeedOrder()
        {
            var adapter = new FeedAdapter(new Uri(feed).AbsoluteUri);

            Assert.Equal(new[] { "Item 1", "Item 2" }, adapter.Search("q", SortOrder.BySeeders, 2).Select(r => r.Title));
            Assert.Empty(adapter.Search("q", SortOrder.BySeeders, 0));
        }
    }
}
