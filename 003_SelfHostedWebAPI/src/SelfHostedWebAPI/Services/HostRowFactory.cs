using System.Collections.Generic;
using System.Linq;
using Seldevel.Controller;
using Seldevel.Model;
using SharedWebAPI.Models;

namespace SelfHostedWebAPI.Services
{
    /// <summary>
    /// One host of a session with its statistics over a time span, before it becomes a grid row.
    /// </summary>
    public class HostRow
    {
        public HostRow(ICollector collector, IHost host, int rowNumber, IHostTraceStats stats)
        {
            Collector = collector;
            Host = host;
            RowNumber = rowNumber;
            Stats = stats;
        }

        public ICollector Collector { get; }

        public IHost Host { get; }

        /// <summary>
        /// The row's number in a target's list; 0 in other lists.
        /// </summary>
        public int RowNumber { get; }

        public IHostTraceStats Stats { get; }
    }

    /// <summary>
    /// Builds the grid's rows and details from the engine's hosts and statistics.
    /// </summary>
    public static class HostRowFactory
    {
        public static HostRow CreateHostRow(ICollector collector, IHost host, int rowNumber, IHostTraceStats stats)
        {
            return new HostRow(collector, host, rowNumber, stats);
        }

        /// <summary>
        /// The row with the host's address and name and a value for each column; the hop column
        /// counts from the row number when the row has one.
        /// </summary>
        public static TraceGraphRowDTO ToTraceGraphRow(HostRow row, List<ColumnDefinition> columns)
        {
            var values = new Dictionary<string, object>
            {
                [nameof(WebColumnType.IPAddress)] = row.Host.IsEmpty() ? null : row.Host.IPAddress.ToString(),
                [nameof(WebColumnType.DNSName)] = row.Host.PreferredName,
            };
            foreach (var column in columns)
                values[column.ColumnName] = column.ColumnName == "Hop" && row.RowNumber > 0 ? row.RowNumber : row.Stats.GetValue(column.ColumnName);
            return new TraceGraphRowDTO
            {
                ID = new SessionIdHolder(row.Collector.CollectorID, row.Host.HostID).ToSessionWebId(),
                Values = values,
            };
        }

        /// <summary>
        /// The details of a target's grid.
        /// </summary>
        public static TargetDetailsDTO CreateTargetDetails(ICollector target)
        {
            var host = target.TargetHost;
            var span = target.GetDataTemporals();
            return new TargetDetailsDTO
            {
                TargetDescription = target.GetOriginalTargetWithAlias(),
                TargetIPAddress = host.IsEmpty() ? null : host.IPAddress.ToString(),
                TargetDNSName = host.DnsName,
                TargetHostID = new SessionIdHolder(target.CollectorID, host.HostID).ToSessionWebId(),
                IsRunning = target.GetStatus() == CollectorStatus.Running,
                IsNew = target.GetSampleCount() == 0,
                TraceInterval = target.GetTraceInterval().TotalSeconds,
                FirstSample = span.Start,
                LatestSample = span.End,
                HubSentinelID = target.SquadID,
                ConfigurationID = target.ConfigID,
            };
        }
    }
}
