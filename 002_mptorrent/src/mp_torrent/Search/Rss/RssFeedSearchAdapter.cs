/*
 * Base for search providers that read results from an RSS feed. A subclass supplies the feed URL
 * for a query and order, and maps each feed item to a SearchResult. Search downloads and parses
 * the feed through an overridable parser factory, then keeps at most the requested number of items
 * in feed order.
 */
using System.Collections.Generic;

namespace mp_torrent.Search.Rss
{
	public abstract class RssFeedSearchAdapter : ISearchAdapter
	{
		protected abstract SearchResult FromRssItemToSearchResult(Item item);
		protected abstract string GetUrl(string query, SortOrder order);

		/// <summary>
		/// Exposes the protected URL builder so callers can get the feed address without running a
		/// search.
		/// </summary>
		public string BuildRssFeedUrlFromSearch(string query, SortOrder order)
		{
			return GetUrl(query, order);
		}

		public virtual List<SearchResult> Search(string query, SortOrder order, int maxResults)
		{	
			RssParser rssParser = GetRssParser(GetUrl(query, order));
			
			List<Item> items = rssParser.Parse();

			List<SearchResult> searchResults = new List<SearchResult>();

			int currentCount = 0;
			// A null item list yields an empty result instead of an exception.
			if (items != null)
			{
				foreach (Item item in items)
				{
					// A maxResults of zero or less returns no results.
					if (currentCount >= maxResults)
					{
						break;
					}

					searchResults.Add(FromRssItemToSearchResult(item));
					currentCount++;
				}
			}

			return searchResults;
		}

		/// <summary>
		/// Overridable so a subclass can supply a parser that reads extra item fields.
		/// </summary>
		protected virtual RssParser GetRssParser(string url)
		{
			return new RssParser(url);
		}

		#region ISearchAdapter Members


		public abstract string GetSiteName();

		#endregion
	}
}
