namespace DelaunayTriangulation.Models.Geometries;

/// <summary>
/// A line segment from (X1, Y1) to (X2, Y2).
/// </summary>
public class Edge(double x1, double y1, double x2, double y2)
{
    public double X1 { get; } = x1;
    public double Y1 { get; } = y1;
    public double X2 { get; } = x2;
    public double Y2 { get; } = y2;

    public Avalonia.Point Start => new(X1, Y1);
    public Avalonia.Point End => new(X2, Y2);
}
