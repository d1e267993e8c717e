/*
 * Keeps one shared manager for torrent search providers. The manager finds providers in assemblies
 * in a Search folder beside this assembly, tracks the chosen provider by site name, and runs
 * searches through one or several providers. Start creates a one-second timer whose ticks raise
 * SearchCompleted on a timer thread. UpdateTimer may only be set after Start, because it uses the
 * timer that Start creates.
 */
using MediaPortal.Profile;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Timers;

namespace mp_torrent.Search
{
	public class SearchAdapterManager
	{
		private static SearchAdapterManager instance;

		private ISearchAdapter currentAdapter;

		private List<ISearchAdapter> adapterList = null;

		private System.Timers.Timer _updateTimer;

		private SearchAdapterManager() { }

		private BackgroundWorker _bgWorker;

		private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

		/// <summary>
		/// The instance is created on first access, so every caller shares the same adapter list
		/// and current adapter.
		/// </summary>
		public static SearchAdapterManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new SearchAdapterManager();
				}

				return instance;
			}
		}

		public void Start()
		{
			logger.Info("Starting search adapter manager");
			try
			{
				// The interval is in milliseconds.
				_updateTimer = new System.Timers.Timer(1000);
				_updateTimer.Elapsed += new ElapsedEventHandler(_updateTimer_Elapsed);
				_updateTimer.Start();
			}
			catch (Exception ex)
			{
				logger.ErrorException("Error setting up timer", ex);
			}
		}

		public event SearchCompleted SearchCompleted;

		public double UpdateTimer
		{
			set
			{
				// Setting this before Start throws, since the timer is still null.
				_updateTimer.Stop();
				_updateTimer.Interval = value;				
				_updateTimer.Start();
			}
		}

		private void _updateTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			try
			{
				// Exceptions thrown by subscribers are caught and logged, so the timer keeps
				// firing.
				if (SearchCompleted != null)
				{
					SearchCompleted();
				}
			}
			catch (Exception ex)
			{
				logger.ErrorException("Error in update timer elapsed", ex);
			}
		}

		/// <summary>
		/// The folder is scanned only on the first call; later calls return the cached list, so
		/// DLLs added afterwards are not seen.
		/// </summary>
		public List<ISearchAdapter> GetAdaptersList()
		{
			if (adapterList == null)
			{
				string path = Path.GetDirectoryName(Assembly.GetAssembly(typeof(SearchAdapterManager)).Location);
				path += @"\Search";

				List<Assembly> assemblies = new List<Assembly>();			

				foreach (string file in Directory.GetFiles(path, "*.dll"))
				{
					// Any DLL in the folder that cannot be loaded, or whose types cannot be read,
					// stops the scan with an exception.
					assemblies.Add(Assembly.LoadFile(file));
				}

				var type = typeof(ISearchAdapter);
				// Each matching class that can be created is, through its parameterless constructor;
				// abstract classes and interfaces are skipped.
				var types = assemblies.SelectMany(assembly => assembly.GetTypes()).Where(assemblyType => type.IsAssignableFrom(assemblyType) && !assemblyType.IsAbstract);

				adapterList = new List<ISearchAdapter>();										
				
				foreach (var assemblyType in types)
				{
					adapterList.Add((ISearchAdapter)Activator.CreateInstance(assemblyType));
				}
			}

			return adapterList;
		}

		/// <summary>
		/// Returns null and clears the current adapter when no adapter reports that exact site
		/// name.
		/// </summary>
		public ISearchAdapter SetCurrentTorrentAdapter(string name)
		{
			logger.Info("Setting current torrent adapter.");

			if (adapterList == null) GetAdaptersList();

			this.currentAdapter = adapterList.Find((adapt) => adapt.GetSiteName().Equals(name));

			return currentAdapter;
		}

		public ISearchAdapter GetCurrentTorrentAdapter()
		{
			return currentAdapter;
		}

		public List<SearchResult> Search(string query, ISearchAdapter searchAdapter, SortOrder order)
		{
			// Each single-adapter search is capped at 100 results.
			var results = searchAdapter.Search(query, order, 100);
			return results;
		}

		public List<SearchResult> Search(string query, List<ISearchAdapter> searchAdapters, SortOrder order)
		{
			List<SearchResult> result = new List<SearchResult>();

			foreach (var adapter in searchAdapters)
			{
				result.AddRange(adapter.Search(query, order, 100));
			}

			// Distinct keeps the first result per hash, so earlier adapters win: if two adapters
			// return hash A with 10 and 50 seeds, the 10-seed entry stays. BySeeders then orders
			// the list by seeds, highest first; Combined keeps the adapters' order.
			var distinct = result.Distinct(new SearchResultComparer());
			// OrderByDescending is stable, so results with equal seed counts keep the adapters'
			// order.
			List<SearchResult> resultList = (order == SortOrder.BySeeders ?
				distinct.OrderByDescending((item) => item.Seeds) : distinct).ToList<SearchResult>();

			return resultList;
		}
	}

	/// <summary>
	/// Treats two results as the same torrent when their Hash strings are equal, so hash alone
	/// decides duplicates.
	/// </summary>
	class SearchResultComparer : IEqualityComparer<SearchResult>
	{
		#region IEqualityComparer<SearchResult> Members

		public bool Equals(SearchResult x, SearchResult y)
		{
			if (x.Hash.Equals(y.Hash))
				return true;

			return false;
		}

		public int GetHashCode(SearchResult result)
		{
			// A null result or null hash hashes to 0, so it is grouped with other such results.
			if (Object.ReferenceEquals(result, null)) return 0;

			int hashResult = result.Hash == null ? 0 : result.Hash.GetHashCode();

			return hashResult;
		}

		#endregion
	}
}
