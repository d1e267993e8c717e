/*
 * Holds one torrent search hit as returned by a search adapter. Hash is the key that
 * SearchResultComparer uses to merge results from several adapters, and Seeds is what the
 * BySeeders order sorts on. Size is kept as text as given, not as a byte count.
 */
using System;

namespace mp_torrent.Search
{
	public class SearchResult
	{
		public string Hash
		{
			get { return hash; }
			set { hash = value; }
		}
		public string Title
		{
			get { return title; }
			set { title = value; }
		}
		public string TorrentUrl
		{
			get { return torrentUrl; }
			set { torrentUrl = value; }
		}
		public string DetailsUrl
		{
			get { return detailsUrl; }
			set { detailsUrl = value; }
		}
		public string Size
		{
			get { return size; }
			set { size = value; }
		}
		public DateTime Added
		{
			get { return added; }
			set { added = value; }
		}
		public int Seeds
		{
			get { return seeds; }
			set { seeds = value; }
		}
		public int Leechers
		{
			get { return leechers; }
			set { leechers = value; }
		}

		private string hash;
		private string title;
		private string torrentUrl;
		private string detailsUrl;
		private string size;
		private DateTime added;
		private int seeds;
		private int leechers;

		public SearchResult(string hash, string title, string torrentUrl, string detailsUrl, string size, DateTime added, int seeds, int leechers)
		{
			Hash = hash;
			Title = title;
			TorrentUrl = torrentUrl;
			DetailsUrl = detailsUrl;
			Size = size;
			Added = added;
			Seeds = seeds;
			Leechers = leechers;
		}

		/// <summary>
		/// Returns only the title, so a control that displays objects through ToString shows the
		/// torrent's title.
		/// </summary>
		public override string ToString()
		{
			return Title;
		}
	}
}
