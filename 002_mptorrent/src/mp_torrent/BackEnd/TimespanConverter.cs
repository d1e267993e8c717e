/*
 * Formats a count of seconds as a short duration string. The largest unit shown depends on size:
 * seconds alone, then minutes, then hours, then days. For spans of a day or more, the caller
 * chooses between a days field and a total hour count. Each lower field holds only the remainder
 * left after the larger units are taken out.
 */
using System.Linq;

namespace mp_torrent.BackEnd
{
	public class TimespanConverter
	{
		private static int ONE_MINUTE = 60;
		private static int ONE_HOUR = 60 * 60;
		private static int ONE_DAY = 60 * 60 * 24;

		public static string GetTime(int from, bool inDays)
		{
			// Values below 60, including zero and negative counts, are returned as plain seconds,
			// so -5 gives "-5s".
			if (from < ONE_MINUTE)
			{
				return from.ToString() + "s";
			}

			if (from < ONE_HOUR)
			{
				// For example, 125 gives "2m 5s".
				return (from / ONE_MINUTE) + "m " + (from % ONE_MINUTE) + "s";
			}

			if (from < ONE_DAY)
			{
				int hours = from / ONE_HOUR;
				int minutes = (from - (hours * ONE_HOUR)) / ONE_MINUTE;
				int seconds = from - (hours * ONE_HOUR) - (minutes * ONE_MINUTE);

				return hours + "h " + minutes + "m " + seconds + "s";
			}

			// For example, 90061 splits into 1 day (86400), 1 hour (3600), 1 minute (60) and 1
			// second.
			int days = from / ONE_DAY;

			int hoursDenied = (from - (days * ONE_DAY)) / ONE_HOUR;
			// Counts every hour, including those inside whole days, so 90061 gives 25 here.
			int hoursWithout = from / ONE_HOUR;

			int minutesDenied = (from - (days * ONE_DAY) - (hoursDenied * ONE_HOUR)) / ONE_MINUTE;
			int secondsSax = from - (days * ONE_DAY) - (hoursDenied * ONE_HOUR) - (minutesDenied * ONE_MINUTE);

			// With 90061, true gives "1d 1h 1m 1s" and false gives "25h 1m 1s".
			if (inDays)
			{
				return days + "d " + hoursDenied + "h " + minutesDenied + "m " + secondsSax + "s";
			}
			else
			{
				return hoursWithout + "h " + minutesDenied + "m " + secondsSax + "s";
			}
		}
	}
}
