namespace mp_torrent.BackEnd
{
	/// <summary>
	/// One file of a torrent; the key is the client's id for it.
	/// </summary>
	public class TorrentFile
	{
		public TorrentFile(string key, string name, string path, string fullPath, long size, long downloaded, Priority priority)
		{
			Key = key;
			Name = name;
			this.size = size;
			Downloaded = downloaded;
			Priority = priority;
		}

		private long size;

		public string Key { get; private set; }
		public string Name { get; private set; }
		public long Downloaded { get; private set; }
		public Priority Priority { get; private set; }

		/// <summary>
		/// The part downloaded, e.g. "25.00%"; an empty file counts as done.
		/// </summary>
		public string GetProgressText()
		{
			return string.Format("{0:F2}%", size == 0 ? 100 : Downloaded * 100.0 / size);
		}
	}
}
