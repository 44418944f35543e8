/*
 * A mutable value type of four public double fields, without behaviour.
 */
using System;

namespace App.Storage
{
    public struct Rectangle
    {
        public double X, Y, Width, Height;
    }
}
