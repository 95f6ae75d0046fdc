using System;

namespace DelaunayTriangulation.Models.Geometries;

/// <summary>
/// A circle with centre (X, Y) and radius R.
/// </summary>
public class Circle
{
    public double X { get; }
    public double Y { get; }
    public double R { get; }

    public double Diameter => 2 * R;
    public double Left => X - R;
    public double Top => Y - R;

    public Circle(double x, double y, double r)
    {
        X = x;
        Y = y;
        R = r;
    }

    /// <summary>
    /// The circumcircle of three points.
    /// </summary>
    /// <exception cref="ArgumentException">The points are collinear.</exception>
    public Circle(Point a, Point b, Point c)
    {
        double d = 2 * (a.X * (b.Y - c.Y) + b.X * (c.Y - a.Y) + c.X * (a.Y - b.Y));
        if (d == 0)
            throw new ArgumentException("The points are collinear and have no circumcircle.");

        double a2 = a.X * a.X + a.Y * a.Y;
        double b2 = b.X * b.X + b.Y * b.Y;
        double c2 = c.X * c.X + c.Y * c.Y;
        X = (a2 * (b.Y - c.Y) + b2 * (c.Y - a.Y) + c2 * (a.Y - b.Y)) / d;
        Y = (a2 * (c.X - b.X) + b2 * (a.X - c.X) + c2 * (b.X - a.X)) / d;
        R = Math.Sqrt((a.X - X) * (a.X - X) + (a.Y - Y) * (a.Y - Y));
    }
}
