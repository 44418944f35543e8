using System;
using System.Net.Http;
using System.Threading.Tasks;
using NGraphics;
using Newtonsoft.Json;
using Microsoft.AspNetCore.Hosting;
using ScreenResources;

namespace SelfHostedWebAPI.Services
{
  /// <summary>
  /// Lets a caller choose how a drawing canvas of the requested size is made.
  /// </summary>
  public delegate IImageCanvas CanvasCreationDelegate( Size size );

  /// <summary>
  /// Ordered stages a background helper passes through; Disabled comes first, ahead of
  /// Uninitialized.
  /// </summary>
  public enum SidekickStage {
    Disabled,
    Uninitialized,
    DiscoveringTargets,
    Running,
    Done
  }

  /// <summary>
  /// Where the background helper is.
  /// </summary>
  public class SidekickState {
    public SidekickStage Stage { get; set; }
  }

  /// <summary>
  /// The background helper that finds targets to trace; it is not set up here, so it stays
  /// disabled.
  /// </summary>
  public class SidekickService {
    public Task<SidekickState> GetCurrentState() {
      return Task.FromResult( new SidekickState { Stage = SidekickStage.Disabled } );
    }

    public void StartSidekick() {
      throw new NotImplementedException();
    }

    public Task<SidekickTargetExport[]> GetExportUrls() {
      return Task.FromResult( new SidekickTargetExport[0] );
    }
  }
}
