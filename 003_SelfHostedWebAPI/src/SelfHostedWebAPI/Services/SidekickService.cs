using System.Net.Http;
using NGraphics;
using CoreLib;
using Newtonsoft.Json;
using Microsoft.AspNetCore.Hosting;
using Utils;
using ScreenResources;
using static Utils.Utils;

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
}
