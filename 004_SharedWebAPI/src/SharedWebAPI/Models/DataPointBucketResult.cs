using System;
using System.Collections.Generic;
using Seldevel.Model;

namespace SharedWebAPI.Models {
    /// <summary>
    /// One host's buckets over the asked range, with the times of the session's first and latest
    /// samples.
    /// </summary>
    public class DataPointBucketResult {
        public List<DataPointBucket> Points { get; set; }
        public DateTime FirstDatapoint { get; set; }
        public DateTime MostRecentDatapoint { get; set; }
    }
}
