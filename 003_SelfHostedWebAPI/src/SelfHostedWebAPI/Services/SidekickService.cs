/*
 * Runs a one-off network check in the background. StartSidekick resets the shared state and hands
 * off to Run on the thread pool. Run collects targets through FindTargets and opens a summary and
 * a trace for each through the ping server service. It lets them run for a configured time and
 * then pauses them. Meanwhile GetCurrentState and GetExportUrls read the same target list from
 * request threads. Every read and write of the stage, the target list and the link cache goes
 * through one lock, and that lock is never held across an await.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using BandwidthTests;
using NGraphics;
using Newtonsoft.Json;
using Microsoft.AspNetCore.Hosting;
using ScreenResources;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Seldevel.Controller;
using Seldevel.Sidekick;
using SharedWebAPI.Models;

namespace SelfHostedWebAPI.Services
{
  public delegate IImageCanvas CanvasCreationDelegate( Size size );

  /// <summary>
  /// The stage moves Uninitialized, DiscoveringTargets, Running, Done, and a Done service can start
  /// again. Disabled is set only in the constructor and is never left.
  /// </summary>
  public enum SidekickStage {
    Disabled,
    Uninitialized,
    DiscoveringTargets,
    Running,
    Done
  }

  /// <summary>
  /// Where the sidekick is and the targets it found.
  /// </summary>
  public class SidekickState {
    public SidekickStage Stage { get; set; }
    public SidekickTargetDefinition[] Targets { get; set; }
  }

  /// <summary>
  /// The sidekick: on StartSidekick it finds its targets (those the settings name, then this
  /// machine's gateways and DNS servers), starts a trace of each in a summary of its own, runs for
  /// Sidekick:RunSeconds and then pauses them. Sidekick:TraceAddress (127.0.0.1 unless set; empty
  /// traces the targets themselves) is where the traces go. Sidekick:Enabled false keeps it
  /// Disabled.
  /// </summary>
  public class SidekickService {
    readonly SelfHostedPingServerService _pingServerService;
    readonly IConfiguration _configuration;
    readonly IHttpContextAccessor _httpContextAccessor;
    readonly ILogger<SidekickService> _logger;
    readonly object _lock = new object();
    readonly Dictionary<string, LiveShareLink> _links = new Dictionary<string, LiveShareLink>();
    List<SidekickTargetDefinition> _targets = new List<SidekickTargetDefinition>();
    SidekickStage _stage;

    public SidekickService( SelfHostedPingServerService pingServerService, IConfiguration configuration, IHttpContextAccessor httpContextAccessor, ILogger<SidekickService> logger ) {
      _pingServerService = pingServerService;
      _configuration = configuration;
      _httpContextAccessor = httpContextAccessor;
      _logger = logger;
      // A missing Sidekick:Enabled setting counts as enabled.
      _stage = configuration.GetValue( "Sidekick:Enabled", true ) ? SidekickStage.Uninitialized : SidekickStage.Disabled;
    }

    /// <summary>
    /// The list is copied under the lock, so the caller's array doesn't change while Run adds to
    /// it. During discovery it holds only the targets added so far.
    /// </summary>
    public Task<SidekickState> GetCurrentState() {
      lock( _lock )
        return Task.FromResult( new SidekickState { Stage = _stage, Targets = _targets.ToArray() } );
    }

    /// <summary>
    /// Starts a run unless one is going or the sidekick is disabled.
    /// </summary>
    public void StartSidekick() {
      lock( _lock ) {
        // The stage is checked and set under one lock, so of two simultaneous callers only one
        // starts a run. While a run is discovering or running, later calls do nothing.
        if( _stage != SidekickStage.Uninitialized && _stage != SidekickStage.Done )
          return;
        _stage = SidekickStage.DiscoveringTargets;
        _targets = new List<SidekickTargetDefinition>();
        // Cached links point at the previous run's sessions, so they are dropped along with the
        // old targets.
        _links.Clear();
      }
      // Not awaited, so the caller returns at once. Run catches its own exceptions, so none escape
      // the task.
      _ = Task.Run( Run );
    }

    async Task Run() {
      try {
        var targets = FindTargets();
        foreach( var target in targets ) {
          var summary = _pingServerService.CreateNewSummary( "Sidekick: " + target.Name );
          target.SummaryID = SelfHostedPingServerService.WebSummaryId( summary.SessionId );
          // The summary is created first because AddTarget attaches this new trace session to it.
          target.SessionID = await _pingServerService.CreateNewTraceAsync( target.TraceTarget, null, target.Name, null, TimeSpan.FromMilliseconds( 2500 ), null, true );
          await _pingServerService.AddTarget( target.SummaryID, target.SessionID );
          // A target is added only after its SummaryID and SessionID are set, so readers never see
          // a target without IDs.
          lock( _lock )
            _targets.Add( target );
        }
        SetStage( SidekickStage.Running );
        // Sidekick:RunSeconds may be fractional. The default of 300 runs for five minutes.
        await Task.Delay( TimeSpan.FromSeconds( _configuration.GetValue( "Sidekick:RunSeconds", 300.0 ) ) );
        foreach( var target in targets )
          ( await _pingServerService.GetCollectorBySessionID( target.SessionID ) )?.Pause();
      }
      catch( Exception ex ) {
        // Any failure ends the run early, skipping the pause step. Targets added so far stay in
        // the list.
        _logger.LogError( ex, "The sidekick's run failed" );
      }
      SetStage( SidekickStage.Done );
    }

    void SetStage( SidekickStage stage ) {
      lock( _lock )
        _stage = stage;
    }

    /// <summary>
    /// Targets are deduplicated by address, and the first kind found wins. A configured address
    /// shadows a gateway or DNS entry, and a router that is both gateway and DNS server appears
    /// once, as Gateway.
    /// </summary>
    List<SidekickTargetDefinition> FindTargets() {
      // A missing setting sends every trace to 127.0.0.1. An empty one makes each target trace its
      // own address.
      var traceAddress = _configuration["Sidekick:TraceAddress"] ?? "127.0.0.1";
      var found = new List<SidekickTargetDefinition>();
      void Add( string name, string address, string kind ) {
        if( found.All( t => t.Address != address ) )
          found.Add( new SidekickTargetDefinition { Name = name, Address = address, Kind = kind, TraceTarget = traceAddress.Length == 0 ? address : traceAddress } );
      }
      // Each configured child's value serves as both name and address.
      foreach( var name in _configuration.GetSection( "Sidekick:Targets" ).GetChildren().Select( c => c.Value ) )
        Add( name, name, "Configured" );
      foreach( var nic in NetworkInterface.GetAllNetworkInterfaces() ) {
        if( nic.OperationalStatus != OperationalStatus.Up || nic.NetworkInterfaceType == NetworkInterfaceType.Loopback )
          continue;
        var properties = nic.GetIPProperties();
        foreach( var gateway in properties.GatewayAddresses.Select( g => g.Address ).Where( a => !a.Equals( IPAddress.Any ) && !a.Equals( IPAddress.IPv6Any ) ) )
          Add( "Gateway " + gateway, gateway.ToString(), "Gateway" );
        foreach( var dns in properties.DnsAddresses )
          Add( "DNS server " + dns, dns.ToString(), "DnsServer" );
      }
      return found;
    }

    /// <summary>
    /// Each target with the URL of a LiveShare link to its summary; the links are made on the
    /// first call and kept.
    /// </summary>
    public async Task<SidekickTargetExport[]> GetExportUrls() {
      SidekickTargetDefinition[] targets;
      lock( _lock )
        targets = _targets.ToArray();
      // Needs a current HTTP request, which supplies both the URL base and the request-scoped
      // ILiveShareService.
      var request = _httpContextAccessor.HttpContext.Request;
      var liveShare = _httpContextAccessor.HttpContext.RequestServices.GetRequiredService<ILiveShareService>();
      var exports = new List<SidekickTargetExport>();
      foreach( var target in targets ) {
        LiveShareLink link;
        lock( _lock )
          _links.TryGetValue( target.SessionID, out link );
        // The lock is released across the await, so the link is created outside it and stored
        // afterwards.
        if( link == null ) {
          link = await liveShare.CreateLiveShareLink( new LiveShareLink { Description = "Sidekick: " + target.Name, SummaryID = target.SummaryID, TargetID = target.SessionID } );
          lock( _lock )
            _links[target.SessionID] = link;
        }
        // The URL is built from the request's scheme, host and path base, then /liveshare/, the
        // share id and its password as path segments.
        exports.Add( new SidekickTargetExport { TargetDefinition = target, ShareUrl = request.Scheme + "://" + request.Host + request.PathBase + "/liveshare/" + link.ShareId + "/" + link.SecurePW } );
      }
      return exports.ToArray();
    }
  }
}
