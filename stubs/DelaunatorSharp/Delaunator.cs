// Stand-in for the DelaunatorSharp library, whose package is not served by the registry here.
// It holds only the members that DelaunayTriangulation calls, written from those calls, and hands
// the geometry to NetTopologySuite: its Delaunay triangulation, Voronoi diagram and convex hull.
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Algorithm;
using NetTopologySuite.Geometries;
using NetTopologySuite.Triangulate;

namespace DelaunatorSharp;

/// <summary>
/// A point of the plane.
/// </summary>
public interface IPoint
{
    double X { get; }
    double Y { get; }
}

/// <summary>
/// A plain <see cref="IPoint"/>.
/// </summary>
public class Point(double x, double y) : IPoint
{
    public double X { get; } = x;
    public double Y { get; } = y;
}

/// <summary>
/// The Voronoi cell of one input point.
/// </summary>
public class VoronoiCell(IPoint[] points)
{
    /// <summary>
    /// Corners of the cell, in order around it
    /// </summary>
    public IPoint[] Points { get; } = points;
}

/// <summary>
/// Delaunay triangulation of a set of points, with its convex hull and Voronoi cells.
/// </summary>
public class Delaunator
{
    private readonly IPoint[] _points;
    private readonly Coordinate[] _coordinates;
    private readonly Dictionary<Coordinate, int> _indexOf = [];
    private readonly GeometryFactory _factory = new();

    /// <summary>
    /// Three indices into the input points for each triangle
    /// </summary>
    public int[] Triangles { get; }

    /// <summary>
    /// Indices of the convex hull's corners, in order around it
    /// </summary>
    public int[] Hull { get; }

    public Delaunator(IPoint[] points)
    {
        _points = points;
        _coordinates = points.Select(p => new Coordinate(p.X, p.Y)).ToArray();
        for (int i = 0; i < _coordinates.Length; i++)
            _indexOf.TryAdd(_coordinates[i], i);

        var builder = new DelaunayTriangulationBuilder();
        builder.SetSites(_coordinates);
        Triangles = builder.GetTriangles(_factory).Geometries
            .SelectMany(triangle => triangle.Coordinates.Take(3))
            .Select(c => _indexOf[c])
            .ToArray();

        var hull = new ConvexHull(_coordinates, _factory).GetConvexHull().Coordinates;
        Hull = OpenRing(hull).Select(c => _indexOf[c]).ToArray();
    }

    /// <summary>
    /// The convex hull's corners, in the order of <see cref="Hull"/>.
    /// </summary>
    public IPoint[] GetHullPoints() => Hull.Select(i => _points[i]).ToArray();

    /// <summary>
    /// One cell for each distinct input point, clipped to a frame around the points.
    /// </summary>
    public IEnumerable<VoronoiCell> GetVoronoiCells()
    {
        var builder = new VoronoiDiagramBuilder();
        builder.SetSites(_coordinates);
        return builder.GetDiagram(_factory).Geometries
            .Select(cell => new VoronoiCell(OpenRing(cell.Coordinates)
                .Select(c => (IPoint)new Point(c.X, c.Y)).ToArray()))
            .ToList();
    }

    /// <summary>
    /// A ring's coordinates without the closing repeat of the first one.
    /// </summary>
    private static IEnumerable<Coordinate> OpenRing(Coordinate[] ring)
        => ring.Length > 1 && ring[0].Equals2D(ring[^1]) ? ring.Take(ring.Length - 1) : ring;
}
