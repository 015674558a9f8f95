/*
 * Declares the Fortune sweep event contract: comparable events exposing X and Y.
 */
using System;

namespace VoronoiLib.Structures
{
    internal interface FortuneEvent : IComparable<FortuneEvent>
    {
        double X { get; }
        double Y { get; }
    }
}
