namespace mp_torrent.Search {
	/// <summary>
	/// Sort order for combined results
	/// </summary>
	public enum SortOrder {
		/// <summary>
		/// Combined results
		/// </summary>
		Combined,
		/// <summary>
		/// Results by number of seeds
		/// </summary>
		BySeeders
	}

	/// <summary>
	/// Delegate for search completion
	/// </summary>
	public delegate void SearchCompleted();
}
