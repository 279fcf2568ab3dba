/*
 * Converts UTC DateTime values to and from whole-second Unix timestamps, with -1 and
 * DateTime.MinValue as a matching empty pair, and formats a remaining duration.
 */
using System;

public class DateTimeUtil
{
	public static readonly DateTime UnixEpoch = new DateTime (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	public static int GetNowTimestamp()
	{
		return GetTimestamp(DateTime.UtcNow);
	}

	public static int GetTimestamp(DateTime datetime)
	{
		if (datetime == DateTime.MinValue)
            return -1;

		// Floors to whole seconds, so 1.9 seconds after the epoch gives 1.
		return (int)System.Math.Floor ((datetime - UnixEpoch).TotalSeconds);
	}

	public static DateTime GetDateTime(int timestamp)
	{
		if (timestamp == -1)
            return DateTime.MinValue;

		return UnixEpoch.AddSeconds(timestamp);
	}

	public static string GetTimeLeft(TimeSpan diff)
	{
		if (diff.TotalSeconds < 0)
            return string.Empty;

		string wordText = string.Empty;
		// Only the largest nonzero unit is shown, so 1 day 5 hours gives "1" plus the day suffix,
		// and 0.4 seconds gives "0" plus the seconds suffix.
		if (diff.Days > 0)
		{
			wordText += diff.Days.ToString() + "天";
		}
		else if (diff.Hours > 0)
		{
			wordText += diff.Hours.ToString() + "小時";
		}
		else if (diff.Minutes > 0)
		{
			wordText += diff.Minutes.ToString() + "分";
		}
		else
		{
			wordText += diff.Seconds.ToString() + "秒";
		}

		return wordText;
	}
}
