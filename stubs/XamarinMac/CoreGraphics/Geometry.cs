// Stand-in for Xamarin.Mac's CoreGraphics geometry (CGPoint, CGSize, CGRect, CGImage) and the nfloat type.
using System;

namespace System
{
    /// <summary>
    /// Native-sized floating point number, held as a double; converts freely to and from double.
    /// </summary>
    public readonly struct nfloat : IEquatable<nfloat>, IComparable<nfloat>
    {
        readonly double value;

        public nfloat(double value)
        {
            this.value = value;
        }

        /// <summary>
        /// Implicit here; Xamarin's nfloat needs an explicit cast from double.
        /// </summary>
        public static implicit operator nfloat(double value) => new nfloat(value);
        public static implicit operator double(nfloat value) => value.value;
        public static explicit operator float(nfloat value) => (float)value.value;
        public static explicit operator int(nfloat value) => (int)value.value;

        public static nfloat operator +(nfloat a, nfloat b) => a.value + b.value;
        public static nfloat operator -(nfloat a, nfloat b) => a.value - b.value;
        public static nfloat operator *(nfloat a, nfloat b) => a.value * b.value;
        public static nfloat operator /(nfloat a, nfloat b) => a.value / b.value;
        public static nfloat operator -(nfloat a) => -a.value;
        public static bool operator ==(nfloat a, nfloat b) => a.value == b.value;
        public static bool operator !=(nfloat a, nfloat b) => a.value != b.value;
        public static bool operator <(nfloat a, nfloat b) => a.value < b.value;
        public static bool operator >(nfloat a, nfloat b) => a.value > b.value;
        public static bool operator <=(nfloat a, nfloat b) => a.value <= b.value;
        public static bool operator >=(nfloat a, nfloat b) => a.value >= b.value;

        public bool Equals(nfloat other) => value.Equals(other.value);
        public override bool Equals(object obj) => obj is nfloat other && Equals(other);
        public override int GetHashCode() => value.GetHashCode();
        public int CompareTo(nfloat other) => value.CompareTo(other.value);
        /// <summary>
        /// Always uses the invariant culture; Xamarin's nfloat formats with the current culture.
        /// </summary>
        public override string ToString() => value.ToString(Globalization.CultureInfo.InvariantCulture);
    }
}

namespace CoreGraphics
{
    public struct CGPoint
    {
        public nfloat X;
        public nfloat Y;

        public CGPoint(nfloat x, nfloat y)
        {
            X = x;
            Y = y;
        }
    }

    public struct CGSize
    {
        public nfloat Width;
        public nfloat Height;

        public CGSize(nfloat width, nfloat height)
        {
            Width = width;
            Height = height;
        }
    }

    public struct CGRect
    {
        public nfloat X;
        public nfloat Y;
        public nfloat Width;
        public nfloat Height;

        public CGRect(nfloat x, nfloat y, nfloat width, nfloat height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public CGRect(CGPoint location, CGSize size) : this(location.X, location.Y, size.Width, size.Height) { }

        public CGPoint Location => new CGPoint(X, Y);
        public CGSize Size => new CGSize(Width, Height);
        public nfloat Left => X;
        public nfloat Bottom => Y + Height;

        public override string ToString() => "{" + X + ", " + Y + ", " + Width + ", " + Height + "}";
    }

    /// <summary>
    /// A bitmap: its pixel size and the encoded bytes it was made from.
    /// </summary>
    public class CGImage
    {
        public CGImage(nint width, nint height, byte[] data)
        {
            Width = width;
            Height = height;
            Data = data;
        }

        public nint Width { get; }
        public nint Height { get; }
        public byte[] Data { get; }
    }
}
