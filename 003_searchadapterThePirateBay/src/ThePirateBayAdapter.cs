/*
 * Searches a torrent site by fetching one page of results over HTTP and scraping its HTML. Search
 * builds the URL from the escaped query, a page index and a sort code, downloads the page and
 * passes it to ParseHtml. ParseHtml uses one regular expression to pull out a SearchResult for
 * each table row, and ParseDate turns each row's upload text into a DateTime. Any failure, whether
 * in the network call or in parsing, makes Search return null instead of a partial list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

using mp_torrent.Search;

namespace search_adapter_ThePirateBay
{
    public class ThePirateBayAdapter : ISearchAdapter
    {
        /// <summary>
        /// The placeholders are the escaped query, the page index and the sort code; the last path
        /// segment is fixed.
        /// </summary>
        private static string QUERYURL = "http://thepiratebay.org/search/{0}/{1}/{2}/100,200,300,400,600/";
        private static string SORT_COMPOSITE = "99";
        private static string SORT_SEEDS = "7";
        
		private static int CONNECTION_TIMEOUT = 10000;//millis

        public List<SearchResult> Search(string query, SortOrder order, int maxResults)
        {
        	if(query == null)
        		return null;
        		
			// The query is one segment of the URL's path, so its own '/', '#', '?' and '%' are escaped.
			string actualQuery = Uri.EscapeDataString(query);
			int page = 0;
			int start;
			// With page 0, (0 - 1) / 30 truncates toward zero to 0, so the first page of results
			// is requested.
			start = (page - 1) / 30;
			string queryurl = string.Format(QUERYURL, actualQuery, start.ToString(), (order == SortOrder.BySeeders ? SORT_SEEDS : SORT_COMPOSITE));
			// This changes the setting for the whole process, not just for this request.
			ServicePointManager.Expect100Continue = false;
			try 
			{
				HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(queryurl);
				// After ten seconds a timeout throws, and the catch below handles it.
				request.Timeout = CONNECTION_TIMEOUT;
				using (Stream responseStream = request.GetResponse().GetResponseStream()) 
				{
					using (StreamReader reader = new StreamReader(responseStream)) 
					{
						string html = reader.ReadToEnd();
						// Take stops at maxResults, and fewer rows simply give a shorter list.
						// ParseHtml runs inside the try, so its parse errors also reach the catch.
						return ParseHtml(html).Take(maxResults).ToList();
                    }
                }
            }
            catch (Exception e) 
            {
				// Null tells the caller the search failed, which differs from an empty list when
				// nothing matched.
				Console.WriteLine(e);
				return null;
            }
        }
        
        protected List<SearchResult> ParseHtml(string html)
        {
			// The groups in order are the title attribute, the link text, the .torrent URL, the
			// info hash after btih:, the upload text, the size, the seeders and the leechers.
			Regex localRegex = new Regex("<div class=\"detName\"><a href=.* class=\"detLink\" title=\"(.*)\">(.*)</a></div>\\s*<a href=\"(.*\\.torrent)\".*magnet:\\?xt=urn:btih:(.*)&dn.*\\s*<font class=\"detDesc\">Uploaded (.*), Size (.*),.*</font>\\s*</td>\n*\t*<td align=\"right\">(.*)</td>\\s*<td align=\"right\">(.*)</td>");
			List<SearchResult> res = new List<SearchResult>();
			// When nothing matches, the empty list is returned.
			if( localRegex.IsMatch(html) )
			{
                MatchCollection map = localRegex.Matches(html);
                foreach(Match m in map)
				{
					string metadata = m.Groups[1].Value;
					string title = m.Groups[2].Value;
					string torrentLink = m.Groups[3].Value;
					string magnet = m.Groups[4].Value;
					string stringDate = m.Groups[5].Value;
					// For example, "1.2&nbsp;GiB" becomes "1.2 GB"; every "i" in the text is
					// removed.
					string size = m.Groups[6].Value.Replace("&nbsp;", " ").Replace("i", "");
					// A count that is not a number throws here and aborts the whole page, not just
					// this row.
					int seeders = Int32.Parse(m.Groups[7].Value);
					int leechers = Int32.Parse(m.Groups[8].Value);
					res.Add(new SearchResult(magnet, title, torrentLink, metadata, size, ParseDate(stringDate), seeders, leechers));
                }
            }
            return res;
        }
        
        public string BuildRssFeedUrlFromSearch(string query, SortOrder order)
        {
        	// No feed URL is built; callers always get null.
        	return null;
        }
        
        public string GetSiteName()
        {
        	return "The Pirate Bay";
        }
        
        private DateTime ParseDate(String stringDate)
        {
        	// The result stays at the current time when none of the three formats matches.
        	DateTime res = DateTime.Now;
        	// The minutes and the day word must start their group, so markup before them, such as a
        	// bold tag, is skipped.
        	Regex localRegex1 = new Regex("(\\d+).*mins.*ago");
        	Regex localRegex2 = new Regex("(\\w*day).*;(\\d*):(\\d*)");
        	Regex localRegex3 = new Regex("(\\d*)-(\\d*).*;((\\d*):(\\d*)|(\\d*))");
        	if( localRegex1.IsMatch(stringDate) )
			{
           		MatchCollection map = localRegex1.Matches(stringDate);
           		// "5 mins ago" gives the current time minus 5 minutes.
           		res = DateTime.Now.AddMinutes(-Double.Parse(map[0].Groups[1].Value));
           	} else if( localRegex2.IsMatch(stringDate) ) {
           		MatchCollection map = localRegex2.Matches(stringDate);
           		DateTime local = DateTime.Now;
           		// Only an exact "Today" keeps the current date; any other word ending in "day"
           		// means the day before.
           		if(!map[0].Groups[1].Value.Equals("Today"))
           			local = local.AddDays(-1);
            		// The seconds are set to zero.
            		res = new DateTime(local.Year, local.Month, local.Day, Int32.Parse(map[0].Groups[2].Value), Int32.Parse(map[0].Groups[3].Value), 0);
            } else if( localRegex3.IsMatch(stringDate) ) {
            		MatchCollection map = localRegex3.Matches(stringDate);
            		int year = DateTime.Now.Year;
            		int hour = 0;
            		int min = 0;
            		// "03-14&nbsp;12:30" takes the current year; "03-14&nbsp;2019" takes that year
            		// at midnight.
            		if(map[0].Groups[3].Value.Contains(":"))
            		{
            			hour = Int32.Parse(map[0].Groups[4].Value);
            			min = Int32.Parse(map[0].Groups[5].Value);
            		} else {
            			year = Int32.Parse(map[0].Groups[3].Value);
            		}
            		res = new DateTime(year, Int32.Parse(map[0].Groups[1].Value), Int32.Parse(map[0].Groups[2].Value), hour, min, 0);
			}
            return res;
        }

    }
    
}
