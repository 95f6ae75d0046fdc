using System.Collections.Generic;
using DelaunayTriangulation.Models.Geometries;

namespace DelaunayTriangulation.Models;

/// <summary>
/// Spatial ordering of points: by X, then by Y.
/// </summary>
public class PointComparer : IComparer<Point>
{
    public static PointComparer Instance { get; } = new();

    public int Compare(Point? a, Point? b)
    {
        int byX = a!.X.CompareTo(b!.X);
        return byX != 0 ? byX : a.Y.CompareTo(b.Y);
    }
}
