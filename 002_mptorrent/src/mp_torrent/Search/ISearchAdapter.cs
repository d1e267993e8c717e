using System.Collections.Generic;

namespace mp_torrent.Search
{
	/// <summary>
	/// Interface for adding new search sites
	/// </summary>
	public interface ISearchAdapter {
		/// <summary>
		/// Returns search results from site
		/// </summary>
		/// <param name="query"></param>
		/// <param name="order"></param>
        /// <param name="maxResults"></param>
        /// <returns></returns>
        List<SearchResult> Search(string query, SortOrder order, int maxResults);

		/// <summary>
		/// Gets the rss feed url of the search
		/// </summary>
		/// <param name="query"></param>
		/// <param name="order"></param>
		/// <returns></returns>
        string BuildRssFeedUrlFromSearch(string query, SortOrder order);

        /// <summary>
        /// Returns the name of the site behind this adapter; it takes no query or order, unlike
        /// Search.
        /// </summary>
        string GetSiteName();
    }
}
