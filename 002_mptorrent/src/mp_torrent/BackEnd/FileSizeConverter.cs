namespace mp_torrent.BackEnd
{
	public class FileSizeConverter
	{
		private static string[] UNITS = { "B", "KB", "MB", "GB", "TB" };

		/// <summary>
		/// bytes in 1024 steps: 512 gives "512 B", 1536 gives "1.50 KB", 1073741824 gives "1.00 GB".
		/// </summary>
		public static string GetSize(long bytes)
		{
			double size = bytes;
			int unit = 0;
			while (System.Math.Abs(size) >= 1024 && unit < UNITS.Length - 1)
			{
				size /= 1024;
				unit++;
			}
			return unit == 0 ? bytes + " B" : string.Format("{0:F2} {1}", size, UNITS[unit]);
		}
	}
}
