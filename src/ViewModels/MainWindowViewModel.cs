using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DelaunayTriangulation.Models.Geometries;
using DelaunayTriangulation.Models;
using DelaunayTriangulation.Views;

namespace DelaunayTriangulation.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    public MainWindow View { get; set; } = null!;
    /// <summary>
    /// Max points to generate
    /// Default: 20
    /// </summary>
    [ObservableProperty]
    private int? _pointCount = 20;

    [ObservableProperty]
    private int? _minPointDistance = 5;

    /// <summary>
    /// X axis offset
    /// </summary>
    [ObservableProperty]
    private double _panX = 0f;

    /// <summary>
    /// Y axis offset
    /// </summary>
    [ObservableProperty]
    private double _panY = 0f;

    /// <summary>
    /// General zoom (scale on all axises)
    /// </summary>
    [ObservableProperty]
    private double _zoom = 1.0;

    /// <summary>
    /// Visibility flag of the points
    /// </summary>
    [ObservableProperty]
    private bool _pointsVisible = true;

    /// <summary>
    /// Visibility flag of the edges
    /// </summary>
    [ObservableProperty]
    private bool _edgesVisible = true;

    /// <summary>
    /// Visibility flag of the circles
    /// </summary>
    [ObservableProperty]
    private bool _circlesVisible = true;

    /// <summary>
    /// Visibility flag of the voronoi
    /// </summary>
    [ObservableProperty]
    private bool _voronoiVisible = true;

    /// <summary>
    /// Visibility flag of the triangles
    /// </summary>
    [ObservableProperty]
    private bool _trianglesVisible = true;

    /// <summary>
    /// Flag to draw the points by connecting them together
    /// </summary>
    [ObservableProperty]
    private bool _doConnectPoints = false;

    /// <summary>
    /// Flag to draw the points by connecting them together
    /// In this version we try to connect all points to all 
    /// </summary>
    [ObservableProperty]
    private bool _doConnectPointsV2 = false;

    /// <summary>
    /// Flag to connect points to their nearest triangle
    /// </summary>
    [ObservableProperty]
    private bool _doNearestTriangle = false;

    /// <summary>
    /// Flag to use the Delaunay library (for comparison)
    /// </summary>
    [ObservableProperty]
    private bool _doDelaunayLib = false;

    /// <summary>
    /// Flag to use the Bowyer Watson algorithm to triangulate the points
    /// </summary>
    [ObservableProperty]
    private bool _doBowyerWatson = true;

    [ObservableProperty]
    private int? _generationDelay = 20;

    private CancellationTokenSource? _genCts;

    [ObservableProperty]
    private bool _isGenerationRunning;

    private double LeftOffset => Width / 4f;
    private double TopOffset => Height - 50;

    public double Width { get; set; } = 1280;
    public double Height { get; set; } = 720;

    public ObservableCollection<Point> Points { get; set; } = [];
    public ObservableCollection<Edge> Edges { get; } = [];
    public ObservableCollection<Circle> Circles { get; } = [];
    public ObservableCollection<Edge> VoronoiDiagram { get; } = [];
    public ObservableCollection<Triangle> Triangles { get; } = [];

    public MainWindowViewModel()
    {
        GenerateCommand = new AsyncRelayCommand(RunGenerateAsync, CanGenerate);
    }

    public IAsyncRelayCommand GenerateCommand { get; }

    private double PointDistance(Point p1, Point p2) => Math.Sqrt(Math.Pow(p1.X - p2.X, 2) + Math.Pow(p1.Y - p2.Y, 2));

    private static bool Almost(double a, double b, double eps = 1e-9)
        => Math.Abs(a - b) <= eps;

    private bool IsPointInCircumcircle(Triangle t, Point p)
    {
        // Circumradius/center within small epsilon
        var v = new Point(t.X.X, t.X.Y);
        var a = new Point(t.Y.X, t.Y.Y);
        var b = new Point(t.Z.X, t.Z.Y);
        var c = new Circle(v, a, b);
        var d = PointDistance(new Point(c.X, c.Y), p);
        // The small tolerance makes a point lying on the circle count as inside.
        return d <= c.R + 1e-9;
    }

    private static bool UsesVertex(Triangle t, Point v)
    {
        // Both coordinates must match within 1e-9 for a vertex to count as the same.
        bool isV(Avalonia.Point q) => Math.Abs(q.X - v.X) <= 1e-9 && Math.Abs(q.Y - v.Y) <= 1e-9;
        return isV(t.X) || isV(t.Y) || isV(t.Z);
    }

    private (Point sa, Point sb, Point sc) BuildSuperTriangle()
    {
        // Bounds from all input points
        double minX = Points.Min(p => p.X);
        double minY = Points.Min(p => p.Y);
        double maxX = Points.Max(p => p.X);
        double maxY = Points.Max(p => p.Y);

        double dx = maxX - minX;
        double dy = maxY - minY;
        // Scaled far out: a corner inside the circumcircle of three input points would take that
        // hull triangle away when the corners' triangles are dropped at the end, and this far out
        // only the circle of a near-flat sliver reaches one.
        double deltaMax = Math.Max(dx, dy) * 10000;

        double midX = (minX + maxX) * 0.5;
        double midY = (minY + maxY) * 0.5;

        // Big triangle that contains all points comfortably
        var sc1 = new Point(midX - 2.0 * deltaMax, midY - deltaMax * 3.0);
        var sc2 = new Point(midX, midY + 3.0 * deltaMax);
        var sc3 = new Point(midX + 2.0 * deltaMax, midY - deltaMax * 3.0);

        return (sc1, sc2, sc3);
    }

    #region RandomPoints
    /// <summary>
    /// Populates <see cref="Points"/> with up to <paramref name="count"/> points
    /// generated randomly inside the drawing area, keeping at least
    /// <see cref="MinPointDistance"/> between them, then sorts them with
    /// <see cref="PointComparer"/> to keep a consistent drawing order.
    ///
    /// If <see cref="GenerationDelay"/> is set to a positive value, each point
    /// is added to the collection (and therefore drawn) one at a time with
    /// that delay in between, creating a live animation. A value of 0 or
    /// less disables the delay and points appear instantaneously.
    /// </summary>
    /// <param name="count">Amount of points to create.</param>
    /// <param name="ct">Cancellation token to cancel generation.</param>
    private async Task GenerateRandomPoints(int count, CancellationToken ct)
    {
        Points.Clear();

        Random random = new();

        // Starts the grey level at 255 - count and raises it by one for each accepted point, so
        // with 20 points the shades run from 235 up toward 255.
        byte c = (byte)(255 - count);
        var col = new Avalonia.Media.Color(255, c, c, c);

        var list = new List<Point>();
        int errorCounter = 0;
        for (int i = 0; i < count; i++)
        {
            ct.ThrowIfCancellationRequested();
            // Ten rejected candidates in a row end generation early, so fewer than count points
            // may be produced. The counter resets after every accepted point.
            if (errorCounter == 10)
                break; // Prevents infinite loop if distance requirement causes too many iterations (e.g. points are too close or count too high)

            // With Width 1280, X falls between 320 and 1280.
            double randomX = (random.NextDouble() * (Width - LeftOffset)) + LeftOffset;
            // TopOffset is Height - 50, so the span here is negative. With Height 720 that gives
            // 670 + r * -620, which puts Y between 50 and 670.
            double randomY = (random.NextDouble() * (Height - (TopOffset * 2))) + TopOffset;
            Point newPoint = new Point(randomX, randomY);
            if  (PointStillInRange(newPoint, list)) 
            {
                newPoint.Color = col;
                c++;
                col = new Avalonia.Media.Color(255, c, c, c);
                list.Add(newPoint);
                errorCounter = 0;
            }
            else
            {
                // Repeats this index so that a rejected candidate does not use up one of the
                // requested points.
                i--;
                errorCounter++;
            }
        }

        // Match spatial ordering expected by Bowyer-Watson / Delaunator.
        list.Sort(PointComparer.Instance);

        foreach (var point in list)
        {
            ct.ThrowIfCancellationRequested();
            Points.Add(point);
            await DelayAsync(ct);
        }
    }
    #endregion

    #region GetNearestPoints

    private void ConnectPoint(Point p1, Point p2) => Edges.Add(new Edge(p1.X, p1.Y, p2.X, p2.Y));

    /// <summary>
    /// Connects the points with edges by searching the nearest point
    /// until each point is connected at least once
    /// </summary>
    private async Task ConnectPoints(CancellationToken ct)
    {
        if (Points.Count == 0) return;

        Edges.Clear();
        var toConnect = Points.ToList();
        Point point = toConnect.First();

        while (toConnect.Count > 0)
        {
            ct.ThrowIfCancellationRequested();
            // Each point is removed once visited, and the walk moves to the nearest remaining
            // point.
            toConnect.Remove(point);
            Point? nearest = toConnect.MinBy(x => PointDistance(point, x));
            if (nearest == null) break;

            ConnectPoint(point, nearest);
            point = nearest;
            await DelayAsync(ct);
        }
    }

    /// <summary>
    /// - Connect all points to all points. Approach:
    /// - Iterate over each point combination 
    /// - If no existing connection exists between the 2 points => Connect
    /// </summary>
    private async Task ConnectPointsV2(CancellationToken ct)
    {
        if (Points.Count == 0) return;
        Edges.Clear();

        foreach (var p1 in Points)
        {
            foreach (var p2 in Points)
            {
                if (p1 == p2) continue;
                // Both orientations are checked, so each unordered pair gets one edge. For 20
                // points that is 190 edges.
                if (Edges.Any(x => x.X1 == p1.X && x.Y1 == p1.Y && x.X2 == p2.X && x.Y2 == p2.Y ||  x.X1 == p2.X && x.Y1 == p2.Y && x.X2 == p1.X && x.Y2 == p1.Y)) continue;
                ct.ThrowIfCancellationRequested();
                ConnectPoint(p1, p2);
                await DelayAsync(ct);
            }
        }
    }
    #endregion

    #region Triangulation

    private void AddTriangle(Point p1, Point p2, Point p3) => Triangles.Add(new Triangle(p1, p2, p3));

    private async Task Triangulate(CancellationToken ct)
    {
        static double DoubleArea(Point a, Point b, Point c)
            => Math.Abs((b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X));

        Triangles.Clear();

        if (Points.Count < 3) return;

        var toConnect = Points.ToList();
        Point p1 = toConnect.First(); 
        Point? p2 = toConnect.Where((x) => x != p1).MinBy(x => PointDistance(p1, x));
        if (p2 == null) return;

        while (toConnect.Count >= 3)
        {
            ct.ThrowIfCancellationRequested();

            // Picks the candidate closest to both p1 and p2 whose triangle has a double area above
            // 1e-6, which excludes near-collinear picks.
            Point? p3 = toConnect
                .Where(x => x != p1 && x != p2)
                .OrderBy(x => PointDistance(p1, x) + PointDistance(p2, x))
                .FirstOrDefault(x => DoubleArea(p1, p2, x) > 1e-6); // forms a real triangle

            if (p3 == null) break;

            AddTriangle(p1, p2, p3);

            // Only p1 is removed, so p2 and p3 start the next triangle and the result is a strip.
            // It stops when fewer than three points remain or no non-collinear candidate exists.
            toConnect.Remove(p1);
            p1 = p2; p2 = p3;
            await DelayAsync(ct);
        }
    }
    #endregion

    #region Triangulation helpers

    private List<Edge> ExtractTriangleEdges(Triangle t)
    {
        return
        [
            new Edge(t.X.X, t.X.Y, t.Y.X, t.Y.Y),
            new Edge(t.Y.X, t.Y.Y, t.Z.X, t.Z.Y),
            new Edge(t.Z.X, t.Z.Y, t.X.X, t.X.Y),
        ];
    }

    private static string CanonKey(Edge e)
    {
        // Endpoints are ordered and rounded to 9 decimals, so A→B and B→A give the same key and
        // tiny floating-point differences between triangles sharing an edge collapse to one key.
        double Q(double v) => Math.Round(v, 9, MidpointRounding.AwayFromZero); // quantize

        // When the X values tie within 1e-9, Y decides which endpoint comes first.
        bool a  = e.X1 < e.X2 || (Almost(e.X1, e.X2) && e.Y1 <= e.Y2);
        double ax = a ? e.X1 : e.X2, ay = a ? e.Y1 : e.Y2;
        double bx = a ? e.X2 : e.X1, by = a ? e.Y2 : e.Y1;

        return $"{Q(ax)},{Q(ay)}|{Q(bx)},{Q(by)}";
    }

    private async Task DrawCircles(CancellationToken ct, IEnumerable<Triangle> triangles, Point superA, Point superB, Point superC)
    {
        Circles.Clear();
        foreach (var triangle in triangles)
        {
            ct.ThrowIfCancellationRequested();
            if (UsesVertex(triangle, superA) || UsesVertex(triangle, superB) || UsesVertex(triangle, superC))
                continue;
            try
            {
                var v = new Point(triangle.X.X, triangle.X.Y);
                var a = new Point(triangle.Y.X, triangle.Y.Y);
                var b = new Point(triangle.Z.X, triangle.Z.Y);
                var c = new Circle(v, a, b);

                if (double.IsNaN(c.X) || double.IsNaN(c.Y) || double.IsInfinity(c.X) || double.IsInfinity(c.Y) || double.IsNaN(c.R) || double.IsInfinity(c.R) || c.R <= 0)
                    continue;

                Circles.Add(c);
                await DelayAsync(ct);

            } catch (ArgumentException){continue;} // Skip collinear triangles
        }
    }
    #endregion

    #region VoronoiDiagram

    /// <summary>
    /// Builds the Voronoi diagram as the dual of the Delaunay triangulation.
    ///
    /// For every triangle, its circumcenter becomes a node. Two neighboring
    /// triangles (sharing an edge) produce a Voronoi edge connecting their
    /// circumcenters. Edges belonging to the hull of the diagram are extended
    /// from the circumcenter towards the outside, perpendicular to the edge,
    /// with a length of 10 * max(w, h).
    /// </summary>
    /// <param name="ct">Cancellation token to cancel generation.</param>
    private async Task BuildVoronoi(CancellationToken ct, Point sa, Point sb, Point sc)
    {
        VoronoiDiagram.Clear();

        // Circumcenters for every triangle that does not touch the super triangle.
        var centers = new Dictionary<Triangle, (double x, double y)>();
        foreach (var t in Triangles)
        {
            ct.ThrowIfCancellationRequested();
            if (UsesVertex(t, sa) || UsesVertex(t, sb) || UsesVertex(t, sc))
                continue;
            try
            {
                var v = new Point(t.X.X, t.X.Y);
                var a = new Point(t.Y.X, t.Y.Y);
                var b = new Point(t.Z.X, t.Z.Y);
                var c = new Circle(v, a, b);
                centers[t] = (c.X, c.Y);
            } catch (ArgumentException) {continue;} // Skip collinear triangles
        }

        // Map each edge -> triangles that share it.
        var edgeToTriangles = new Dictionary<string, (Edge edge, List<Triangle> tris)>();

        foreach (var t in Triangles)
        {
            ct.ThrowIfCancellationRequested();
            if (UsesVertex(t, sa) || UsesVertex(t, sb) || UsesVertex(t, sc))
                continue;
            foreach (var e in ExtractTriangleEdges(t))
            {
                var key = CanonKey(e);
                if (!edgeToTriangles.TryGetValue(key, out var entry))
                    entry = (e, []);
                entry.tris.Add(t);
                edgeToTriangles[key] = entry;
            }
        }

        // Bound length used to display hull edges towards infinity.
        double bound = 10 * Math.Max(Width, Height);

        foreach (var (edge, tris) in edgeToTriangles.Values)
        {
            ct.ThrowIfCancellationRequested();
            // An edge shared by two triangles that both have circumcenters becomes a finite
            // Voronoi edge. Edges from more triangles, or whose triangles were skipped, produce
            // nothing.
            if (tris.Count == 2 && centers.TryGetValue(tris[0], out var c0) && centers.TryGetValue(tris[1], out var c1))
            {
                // Two neighboring triangles -> connect their circumcenters.
                VoronoiDiagram.Add(new Edge(c0.x, c0.y, c1.x, c1.y));
                await DelayAsync(ct);
            }
            else if (tris.Count == 1 && centers.TryGetValue(tris[0], out var c))
            {
                // Hull edge. Perpendicular direction to the edge, pointing outwards
                // from the triangle's circumcenter (i.e. away from its 3rd vertex).
                double dx = edge.X2 - edge.X1, dy = edge.Y2 - edge.Y1;
                double px = -dy, py = dx;
                double plen = Math.Sqrt(px * px + py * py);
                // A zero-length edge leaves the direction at (0,0), so the ray has zero length.
                if (plen > 0) { px /= plen; py /= plen; }

                // Edge midpoint.
                double mx = 0.5 * (edge.X1 + edge.X2);
                double my = 0.5 * (edge.Y1 + edge.Y2);

                // Flip direction if it points inward (towards the triangle).
                var t = tris[0];
                // The centroid always lies inside the triangle, so it gives a reliable "inward"
                // reference.
                double tcx = (t.X.X + t.Y.X + t.Z.X) / 3.0;
                double tcy = (t.X.Y + t.Y.Y + t.Z.Y) / 3.0;
                // A positive dot product means the perpendicular points toward the triangle, so it
                // is reversed to point outward.
                if ((tcx - mx) * px + (tcy - my) * py > 0)
                {
                    px = -px; py = -py;
                }

                VoronoiDiagram.Add(new Edge(c.x, c.y, c.x + px * bound, c.y + py * bound));
                await DelayAsync(ct);
            }
        }
    }
    #endregion
    #region ConvexHull

    private static double Cross(Point o, Point a, Point b)
        => (a.X - o.X) * (b.Y - o.Y) - (a.Y - o.Y) * (b.X - o.X);

    private List<Point> ComputeConvexHull(IList<Point> pts)
    {
        if (pts.Count <= 1)
            return pts.ToList();

        var sorted = pts.OrderBy(p => p.X).ThenBy(p => p.Y).ToList();

        var lower = new List<Point>();
        foreach (var p in sorted)
        {
            // A cross product of 0 or less pops the last point, so collinear points are dropped
            // and only corners remain.
            while (lower.Count >= 2 && Cross(lower[^2], lower[^1], p) <= 0)
                lower.RemoveAt(lower.Count - 1);
            lower.Add(p);
        }

        var upper = new List<Point>();
        for (int i = sorted.Count - 1; i >= 0; i--)
        {
            var p = sorted[i];
            while (upper.Count >= 2 && Cross(upper[^2], upper[^1], p) <= 0)
                upper.RemoveAt(upper.Count - 1);
            upper.Add(p);
        }

        // Remove last point of each half because it's the same as first of the other
        lower.RemoveAt(lower.Count - 1);
        upper.RemoveAt(upper.Count - 1);
        return lower.Concat(upper).ToList();
    }

    /// <summary>
    /// Draws the convex hull edges in a separate color/layer
    /// </summary>
    private async Task DrawConvexHull(CancellationToken ct)
    {
        Edges.Clear();
        var hull = ComputeConvexHull(Points);
        // With exactly two hull points, the loop draws a→b and b→a.
        if (hull.Count < 2) return;

        for (int i = 0; i < hull.Count; i++)
        {
            ct.ThrowIfCancellationRequested();
            var a = hull[i];
            // The modulo closes the polygon by joining the last hull point back to the first.
            var b = hull[(i + 1) % hull.Count];
            Edges.Add(new Edge(a.X, a.Y, b.X, b.Y));
            await DelayAsync(ct);
        }
    }
    #endregion

    #region BowyerWatson
    /// <summary>
    /// Bowyer–Watson with a big super-triangle.
    /// Start: Insert a big triangle that definitely contains all input points. Add it to the working triangulation
    /// For each new point: Find all triangles (part of the working triangulation)
    /// whose Circumcircle contains the new Point. Those triangles are “bad”.
    /// Remove all bad triangles from the working triangulation. Collect the hole boundary: the edges of the bad-triangle
    /// cavity that do not appear in more than one bad triangle.
    /// Create new triangles by connecting the new point to each boundary edge Insert the new triangles into the working
    /// triangulation.
    /// End: Discard every triangle that uses a super-triangle vertex. The remaining triangles are the Delaunay triangulation of the original points.
    /// </summary>
    private async Task BowyerWatson(CancellationToken ct)
    {
        Triangles.Clear();

        if (Points.Count < 3) return;

        // Super triangle - defines a big area around all available points. 
        // This is the starting triangle that will get split durring the iterations
        var (sa, sb, sc) = BuildSuperTriangle();

        // Start triangle
        Triangles.Add(new Triangle(sa, sb, sc));
        await DelayAsync(ct);

        foreach (var p in Points)
        {
            ct.ThrowIfCancellationRequested();

            // Triangles whose circumcircle contains the new point
            var bad = new List<Triangle>();
            foreach (var t in Triangles)
            {
                // Circle throws ArgumentException for collinear vertices, and such triangles are
                // then treated as not containing the point.
                try { if (IsPointInCircumcircle(t, p)) bad.Add(t); } catch (ArgumentException) {}
            }
            // DrawCircles clears Circles first, so only the current point's bad set is shown.
            await DrawCircles(ct, bad, sa, sb, sc);

            // We need to build the boundary of the cavity (outer border)
            var edgeMap = new Dictionary<string, Edge>();           // any representative
            var edgeCount = new Dictionary<string, int>();
            foreach (var t in bad)
            {
                var t_edges = ExtractTriangleEdges(t);
                foreach (var e in t_edges)
                {
                    var canon_edge = CanonKey(e);

                    // Keeps the orientation of the first triangle that contributed the edge.
                    if (!edgeMap.ContainsKey(canon_edge)) edgeMap[canon_edge] = e;
                    // An edge shared by two bad triangles is counted twice and lies inside the
                    // cavity. Only edges counted once form the hole boundary.
                    edgeCount.TryGetValue(canon_edge, out var tmp); edgeCount[canon_edge] = tmp + 1;
                }
            }

            var boundary = new List<Edge>();
            foreach (var kv in edgeCount)
                if (kv.Value == 1) boundary.Add(edgeMap[kv.Key]);

            // New triangles connect new point p to boundary edges
            foreach (var t in bad) Triangles.Remove(t);

            foreach (var e in boundary)
            {
                var a = new Point(e.X1, e.Y1);
                var b = new Point(e.X2, e.Y2);
                Triangles.Add(new Triangle(a, b, p));
                await DelayAsync(ct);
            }
        }

        // Removes then connections that are connected to the built-in starting triangle
        foreach (var t in Triangles.Where(t => UsesVertex(t, sa) || UsesVertex(t, sb) || UsesVertex(t, sc)).ToList())
            Triangles.Remove(t);

        await DrawCircles(ct, Triangles, sa, sb, sc);
        await BuildVoronoi(ct, sa, sb, sc);
        await DrawConvexHull(ct);

    }
    #endregion

    private async Task DelaunayTriangulateAsync(CancellationToken ct)
    {
        // Circles and VoronoiDiagram are not cleared here. Generate clears them before this runs.
        Triangles.Clear();
        Edges.Clear();
        if (Points.Count < 3) return;

        // Array order matches Points, so the index triples returned by the library map directly
        // back into Points.
        var toConvert = Points.Select(p => (DelaunatorSharp.IPoint)new DelaunatorSharp.Point(p.X, p.Y)).ToArray();
        var delaunay = new DelaunatorSharp.Delaunator(toConvert);

        // Add all triangles of the triangulation
        for (int i = 0; i < delaunay.Triangles.Length; i += 3)
        {
            ct.ThrowIfCancellationRequested();
            int p1 = delaunay.Triangles[i], p2 = delaunay.Triangles[i + 1], p3 = delaunay.Triangles[i + 2];
            var p1Model = Points[p1];
            var p2Model = Points[p2];
            var p3Model = Points[p3];
            Triangles.Add(new Triangle(p1Model, p2Model, p3Model));
            await DelayAsync(ct);
        }

        // Updates all "available" edges 
        var originalHull = delaunay.GetHullPoints();
        var first = originalHull.First();
        var last = originalHull.Last();
        var p1h = originalHull[0];
        // Connects consecutive hull points. The closing edge from last to first is added after the
        // loop.
        for (int i = 1; i < delaunay.Hull.Length; ++i)
        {
            var p = originalHull[i];
            Edges.Add(new Edge(p1h.X, p1h.Y, p.X, p.Y));
            p1h = p;
            await DelayAsync(ct);
        }

        // Add last hull edge
        Edges.Add(new Edge(first.X, first.Y, last.X, last.Y));


        // Voronoi Diagram
        var voronoiCells = delaunay.GetVoronoiCells();
        foreach (var voronoiCell in voronoiCells)
        {
            ct.ThrowIfCancellationRequested();
            var p1 = voronoiCell.Points[0];

            for (int i = 1; i < voronoiCell.Points.Length; ++i)
            {
                var p2 = voronoiCell.Points[i];
                VoronoiDiagram.Add(new Edge(p1.X, p1.Y, p2.X, p2.Y));
                // The radius is the distance from this Voronoi vertex to the nearest input point.
                // A circle is added for every cell edge, so a shared vertex can be added more than
                // once.
                Circles.Add(new Circle(p1.X, p1.Y, Points.Min(x => PointDistance(new Point(p1.X, p1.Y), x))));
                p1 = p2;
                await DelayAsync(ct);
            }
        }
    }

    /// <summary>
    /// Cancels the running point-generation (if any). Safe to call when nothing is running.
    /// </summary>
    public void CancelGeneration() => _genCts?.CancelAsync();

    /// <summary>
    /// Task/delay for showing generation of the points to the user
    /// </summary>
    private Task DelayAsync(CancellationToken ct)
        => (GenerationDelay is int d && d > 0)
            ? Task.Delay(d, ct)
            : Task.CompletedTask;

    // Runs the (async) generation, creating the CancellationTokenSource.
    private async Task RunGenerateAsync()
    {
        // Signals the previous run before its source is replaced, so only the newest run keeps a
        // live token.
        _genCts?.CancelAsync();
        _genCts = new CancellationTokenSource();
        try
        {
            await Generate(_genCts.Token);
        }
        catch (OperationCanceledException)
        {
            // Only cancellation resets the flag here. Normal completion resets it in Generate, and
            // other exceptions propagate.
            IsGenerationRunning = false;
        }
    }
    private async Task Generate(CancellationToken ct)
    {
        Points.Clear();
        Edges.Clear();
        Circles.Clear();
        Triangles.Clear();
        VoronoiDiagram.Clear();

        // Set after the collections are cleared and before any awaited work starts.
        IsGenerationRunning = true;
        // A null PointCount falls back to 20.
        await GenerateRandomPoints(PointCount ?? 20, ct);

        // Only the first enabled mode runs, so the order of these checks sets precedence.
        if (DoConnectPoints)
            await ConnectPoints(ct);
        else if (DoConnectPointsV2)
            await ConnectPointsV2(ct);
        else if (DoNearestTriangle)
            await Triangulate(ct);
        else if (DoDelaunayLib)
            await DelaunayTriangulateAsync(ct);
        else if (DoBowyerWatson)
            await BowyerWatson(ct);
        IsGenerationRunning = false;
        
    }

    private bool CanGenerate() => true;

    /// <summary>
    /// A distance exactly equal to MinPointDistance counts as too close. When MinPointDistance is
    /// null the lifted comparison is false, so every candidate is accepted.
    /// </summary>
    private bool PointStillInRange(Point p1, IList<Point> p) => !p.Any(x => PointDistance(p1, x) <= MinPointDistance);
}
