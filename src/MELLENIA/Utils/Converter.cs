/*
 * Both directions measure from one UTC epoch, and results carry Kind Utc.
 */
using System;

namespace MELLENIA.Utils
{
    /// <summary>
    /// Unix time (seconds since 1970-01-01 UTC) to and from DateTime.
    /// </summary>
    public static class Converter
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static DateTime DateTimeFormSecondsUnix(int seconds)
        {
            return UnixEpoch.AddSeconds(seconds);
        }

        public static int SecondsFromDateUnix(DateTime date)
        {
            if (date.Kind == DateTimeKind.Local)
            {
                date = date.ToUniversalTime();
            }
            // Unspecified Kind counts as UTC. The cast drops fractional seconds, so 1.9 s after
            // the epoch gives 1.
            return (int)(date - UnixEpoch).TotalSeconds;
        }
    }
}
