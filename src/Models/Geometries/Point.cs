using Avalonia.Media;

namespace DelaunayTriangulation.Models.Geometries;

/// <summary>
/// A point of the scene, drawn as a dot of its <see cref="Color"/>.
/// </summary>
public class Point(double x, double y)
{
    public double X { get; } = x;
    public double Y { get; } = y;

    /// <summary>
    /// Fill colour of the dot
    /// </summary>
    public Color Color { get; set; } = Colors.White;
}
