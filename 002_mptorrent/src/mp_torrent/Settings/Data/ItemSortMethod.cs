namespace mp_torrent.Settings.Data {
	/// <summary>
	/// How to sort the items
	/// </summary>
	public enum ItemSortMethod {
		/// <summary>
		/// By item name
		/// </summary>
		ItemName,
		/// <summary>
		/// By item date
		/// </summary>
		ItemDate
	}
}
