/*
 * Downloads an RSS feed and turns each channel item into an Item object. The response bytes are
 * decoded as UTF-8 and loaded into an XDocument, and every item under the root's channel element
 * goes through ParseItem. Subclasses can supply a derived Item through CreateNewItem and read
 * extra elements in AddAdditionalData, which ParseItem calls after the standard fields are set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Net;

namespace mp_torrent.Search.Rss
{
	public class RssParser
	{
		private string urlString;
		private StringBuilder text;
		private Item item;
		private bool imgStatus;

		public RssParser(string url)
		{
			urlString = url;
			text = new StringBuilder();
		}

		public List<Item> Parse()
		{
			byte[] response;
			// The download blocks the calling thread until the whole response arrives, and network
			// errors surface as exceptions to the caller.
			using (var webClient = new WebClient())
				response = webClient.DownloadData(urlString);
			string encodedRespStr = System.Text.Encoding.UTF8.GetString(response);

			var readerSettings = new XmlReaderSettings();
			readerSettings.DtdProcessing = DtdProcessing.Parse;
			// With no resolver, a DOCTYPE is parsed but external DTDs and entities are not
			// fetched.
			readerSettings.XmlResolver = null;

			XDocument doc;
			using (var reader = XmlReader.Create(new StringReader(encodedRespStr), readerSettings))
			{
				doc = XDocument.Load(reader);
			}

			// A feed without a channel element under the root causes a NullReferenceException
			// here.
			var channelItems = from c in doc.Root.Element("channel").Elements("item")
							   select c;

			List<Item> torrentItems = new List<Item>();

			foreach (var channelItem in channelItems)
			{
				// Each item must have category, title and link elements, or these lines throw
				// before the item is parsed.
				Console.WriteLine(channelItem.Element("category").Value);
				Console.WriteLine(channelItem.Element("title").Value);
				Console.WriteLine(channelItem.Element("link").Value);

				torrentItems.Add(ParseItem(channelItem));
			}

			return torrentItems;
		}

		protected virtual Item CreateNewItem()
		{
			return new Item();
		}

		/// <summary>
		/// Every element and enclosure attribute read here is required; a missing one throws
		/// NullReferenceException.
		/// </summary>
		public Item ParseItem(XElement xItem)
		{
			Item item = CreateNewItem();

			item.Title = xItem.Element("title").Value;
			item.Link = xItem.Element("link").Value;
			item.EnclosureUrl = xItem.Element("enclosure").Attribute("url").Value;
			item.EnclosureType = xItem.Element("enclosure").Attribute("type").Value;
			// The enclosure length must be an integer string, and the pubDate is parsed using the
			// current culture's rules.
			item.Length = long.Parse(xItem.Element("enclosure").Attribute("length").Value);
			item.Category = xItem.Element("category").Value;
			item.PubDate = DateTime.Parse(xItem.Element("pubDate").Value);

			AddAdditionalData(xItem, item);

			return item;
		}

		protected virtual void AddAdditionalData(XElement xItem, Item item)
		{
		}
	}

	/// <summary>
	/// Holds the fields read from one RSS item.
	/// </summary>
	public class Item
	{
		private string _title;
		private string _link;
		private DateTime _pubDate;
		private string _enclosureUrl;
		private string _enclosureType;
		private long _length;

		public string Title
		{
			get { return _title; }
			set { _title = value; }
		}

		public string Link
		{
			get { return _link; }
			set { _link = value; }
		}

		public DateTime PubDate
		{
			get { return _pubDate; }
			set { _pubDate = value; }
		}

		public string EnclosureUrl
		{
			get { return _enclosureUrl; }
			set { _enclosureUrl = value; }
		}

		public string EnclosureType
		{
			get { return _enclosureType; }
			set { _enclosureType = value; }
		}

		public long Length
		{
			get { return _length; }
			set { _length = value; }
		}

		public string Category
		{
			get { return _category; }
			set { _category = value; }
		}
		private string _category;

		public Item()
		{
		}

		/// <summary>
		/// Length and Category are not set by this constructor; they keep 0 and null.
		/// </summary>
		public Item(string title, string link, DateTime pubDate, string enclosureUrl, string enclosureType)
		{
			Title = title;
			Link = link;
			PubDate = pubDate;
			EnclosureUrl = enclosureUrl;
			EnclosureType = enclosureType;
		}
	}
}
