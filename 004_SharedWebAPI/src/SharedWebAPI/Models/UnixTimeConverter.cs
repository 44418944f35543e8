using System;

namespace SharedWebAPI.Models {
    public static class UnixTimeConverter {
        /// <summary>
        /// Seconds since 1970-01-01 UTC; a local or unspecified time is taken as local time.
        /// </summary>
        public static long UnixTimeStamp(DateTime time) {
            return new DateTimeOffset(time.Kind == DateTimeKind.Utc ? time : time.ToUniversalTime()).ToUnixTimeSeconds();
        }
    }
}
