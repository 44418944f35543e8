/*
 * Declares product metadata: an interface for identity and version strings, a callback raised when
 * a feature setting changes, string constants for feature keys, and several small enums.
 */
using System;

namespace Platform
{
    public enum Level
    {
        Minimal,
        Standard,
        Full
    }

    public enum Category
    {
        Alpha,
        Beta,
        Gamma,
        Delta,
        Epsilon
    }

    /// <summary>
    /// These are compile-time constants, so referencing code embeds the strings, and changing a
    /// value requires that code to be rebuilt.
    /// </summary>
    public static class FeatureNames
    {
        public const string Trace = "trace";
        public const string Power = "power";
        public const string MagHub = "maghub";
        public const string CloudConnect = "cloudconnect";
    }

    public delegate void FeatureChanged(FeatureSetting setting, bool enabled);

    public interface IProductInfo
    {
        Seldevel.Common.ProductOS Product { get; }

        ProductChannel Channel { get; }

        ProductEdition Edition { get; }

        /// <summary>
        /// Version is a plain string, so the type itself implies no parsing or ordering of
        /// versions.
        /// </summary>
        string Version { get; }

        string DisplayName { get; }

        string Description { get; }

        string Vendor { get; }
    }

    /// <summary>
    /// The enum is byte-backed, so Off is 0, On is 1, and a value occupies a single byte.
    /// </summary>
    public enum Flag : byte
    {
        Off,
        On
    }

    public enum Tier
    {
        Bronze,
        Silver,
        Gold
    }

    public enum Answer
    {
        Yes,
        No
    }
}
