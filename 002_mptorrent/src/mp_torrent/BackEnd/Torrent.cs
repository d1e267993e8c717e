using System;

namespace mp_torrent.BackEnd
{
	/// <summary>
	/// One torrent as a client adapter lists it. The hash is its id towards the client.
	/// </summary>
	public class Torrent
	{
		public Torrent(int index, string hash, string name, TorrentStatus statusCode, string locationDir,
			int downloadRate, int uploadRate, int peersGettingFromUs, int peersSendingToUs, int peersConnected, int peersKnown,
			int eta, long downloadedEver, long uploadedEver, long totalSize, float partDone, float available, string label, DateTime dateAdded)
		{
			Hash = hash;
			Name = name;
			StatusCode = statusCode;
			LocationDir = locationDir;
			DownloadRate = downloadRate;
			UploadRate = uploadRate;
			PeersSendingToUs = peersSendingToUs;
			PeersConnected = peersConnected;
			Eta = eta;
			this.downloadedEver = downloadedEver;
			this.uploadedEver = uploadedEver;
			TotalSize = totalSize;
			this.partDone = partDone;
		}

		private long downloadedEver;
		private long uploadedEver;
		private float partDone;

		public string Hash { get; private set; }
		public string Name { get; private set; }
		public TorrentStatus StatusCode { get; private set; }
		public string LocationDir { get; private set; }
		public int DownloadRate { get; private set; }
		public int UploadRate { get; private set; }
		public int PeersSendingToUs { get; private set; }
		public int PeersConnected { get; private set; }
		/// <summary>
		/// Seconds left, as TimespanConverter takes them.
		/// </summary>
		public int Eta { get; private set; }
		public long TotalSize { get; private set; }

		public string GetUniqueID()
		{
			return Hash;
		}

		/// <summary>
		/// The part done as a fraction: 0.5 is half.
		/// </summary>
		public float GetDownloadedPercentage()
		{
			return partDone;
		}

		/// <summary>
		/// Uploaded over downloaded; 0 while nothing is downloaded.
		/// </summary>
		public double GetRatio()
		{
			return downloadedEver == 0 ? 0 : (double)uploadedEver / downloadedEver;
		}
	}
}
