using System.Collections.Generic;

namespace DelaunayTriangulation.Models.Geometries;

/// <summary>
/// A triangle with the corners X, Y and Z.
/// </summary>
public class Triangle(Point x, Point y, Point z)
{
    public Avalonia.Point X { get; } = new(x.X, x.Y);
    public Avalonia.Point Y { get; } = new(y.X, y.Y);
    public Avalonia.Point Z { get; } = new(z.X, z.Y);

    /// <summary>
    /// The three corners, for drawing the outline
    /// </summary>
    public IList<Avalonia.Point> Points => [X, Y, Z];
}
