/*
 * Drives MainWindowViewModel end to end. Each test sets its options through GenerateAsync, awaits
 * GenerateCommand, then checks the collections it fills (Points, Edges, Triangles, Circles,
 * VoronoiDiagram) against properties that any valid output must have. The geometric checks rest on
 * two determinants. Cross gives twice the signed area of a triangle, and InCircle uses it to make
 * the circumcircle test independent of corner order. AssertDelaunay and AssertConvexHull are
 * shared by the two triangulation tests; the cancellation test builds its own view model so its
 * run is still going when it is cancelled.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DelaunayTriangulation.Models;
using DelaunayTriangulation.ViewModels;
using Xunit;
using Point = DelaunayTriangulation.Models.Geometries.Point;

namespace DelaunayTriangulation.Tests;

/// <summary>
/// Each job through <see cref="MainWindowViewModel.GenerateCommand"/>, as the window runs it.
/// The points are random, so each test asserts what holds for any points.
/// </summary>
public class GenerationTests
{
    /// <summary>
    /// Picks an algorithm as its radio button does (no pick: points only) and generates at once.
    /// </summary>
    private static async Task<MainWindowViewModel> GenerateAsync(Action<MainWindowViewModel> pick, int? pointCount = 40)
    {
        // A zero delay lets the run go without pauses; DoBowyerWatson is cleared so that an empty
        // pick leaves no algorithm chosen and only points are made.
        var vm = new MainWindowViewModel { GenerationDelay = 0, PointCount = pointCount, MinPointDistance = 10, DoBowyerWatson = false };
        pick(vm);
        await vm.GenerateCommand.ExecuteAsync(null);
        Assert.False(vm.IsGenerationRunning);
        return vm;
    }

    private static double Distance(Point a, Point b) => Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));

    /// <summary>
    /// Twice the signed area of o, a, b: its sign tells the turning direction and it is zero when
    /// the three are collinear, e.g. o=(0,0), a=(1,0), b=(0,1) gives 1·1 − 0·0 = 1.
    /// </summary>
    private static double Cross(Avalonia.Point o, Avalonia.Point a, Avalonia.Point b)
        => (a.X - o.X) * (b.Y - o.Y) - (a.Y - o.Y) * (b.X - o.X);

    /// <summary>
    /// Positive when d lies strictly inside the circle through a, b and c.
    /// </summary>
    private static double InCircle(Avalonia.Point a, Avalonia.Point b, Avalonia.Point c, Point d)
    {
        // Shifting every corner by d puts d at the origin, which reduces the in-circle test to
        // this 3x3 determinant of lifted terms.
        double ax = a.X - d.X, ay = a.Y - d.Y, bx = b.X - d.X, by = b.Y - d.Y, cx = c.X - d.X, cy = c.Y - d.Y;
        double det = (ax * ax + ay * ay) * (bx * cy - cx * by)
                     - (bx * bx + by * by) * (ax * cy - cx * ay)
                     + (cx * cx + cy * cy) * (ax * by - bx * ay);
        // The determinant is positive for an inside point only for one turning direction of a, b,
        // c, so multiplying by the sign of Cross removes the dependence on corner order; a flat
        // triangle gives 0.
        return det * Math.Sign(Cross(a, b, c));
    }

    /// <summary>
    /// Triangles on the input points only, none with a point inside its circumcircle.
    /// </summary>
    private static void AssertDelaunay(MainWindowViewModel vm)
    {
        Assert.NotEmpty(vm.Triangles);
        foreach (var t in vm.Triangles)
        {
            Assert.All(new[] { t.X, t.Y, t.Z }, c => Assert.Contains(vm.Points, p => p.X == c.X && p.Y == c.Y));
            // The 1e-3 tolerance lets the triangle's own corners and cocircular points, whose
            // determinant is zero up to rounding, pass.
            Assert.DoesNotContain(vm.Points, p => InCircle(t.X, t.Y, t.Z, p) > 1e-3);
        }
    }

    /// <summary>
    /// Edges form one closed loop with every point on the same side of each edge.
    /// </summary>
    private static void AssertConvexHull(MainWindowViewModel vm)
    {
        Assert.True(vm.Edges.Count >= 3);
        // Every corner must occur in exactly two edges, so the edges close into loops with no
        // loose ends; grouping relies on exact Avalonia.Point equality.
        Assert.All(vm.Edges.SelectMany(e => new[] { e.Start, e.End }).GroupBy(p => p), corner => Assert.Equal(2, corner.Count()));
        foreach (var e in vm.Edges)
        {
            var sides = vm.Points.Select(p => Cross(e.Start, e.End, new Avalonia.Point(p.X, p.Y))).ToList();
            // Each edge's own end points give a cross of about zero, so the tolerance keeps them
            // from breaking the one-side check.
            Assert.True(sides.All(s => s >= -1e-6) || sides.All(s => s <= 1e-6));
        }
    }

    [Fact]
    public async Task GeneratePoints_SpacedInsideTheAreaInOrderAndOpaqueGrey()
    {
        var vm = await GenerateAsync(_ => { }, pointCount: 50);

        Assert.Equal(50, vm.Points.Count);
        Assert.All(vm.Points, p =>
        {
            // The area expected: from a quarter of the width to the right edge, and 50 clear of
            // top and bottom.
            Assert.InRange(p.X, vm.Width / 4, vm.Width);
            Assert.InRange(p.Y, 50, vm.Height - 50);
            // Grey means equal R, G and B; the tuple checks alpha 255 and both other channels
            // against R in one assertion.
            Assert.Equal((255, p.Color.R, p.Color.R), (p.Color.A, p.Color.G, p.Color.B));
        });
        // Every unordered pair (i before j), measured by Distance as result selector, must lie
        // farther apart than the MinPointDistance of 10.
        Assert.All(vm.Points.SelectMany((p, i) => vm.Points.Skip(i + 1), Distance), d => Assert.True(d > 10));
        // Each adjacent pair in PointComparer order means the whole list is sorted by X, then Y.
        Assert.All(vm.Points.Zip(vm.Points.Skip(1)), pair => Assert.True(PointComparer.Instance.Compare(pair.First, pair.Second) <= 0));
        Assert.Empty(vm.Edges);
        Assert.Empty(vm.Triangles);
    }

    [Fact]
    public async Task GeneratePoints_NullPointCountGivesTwenty()
    {
        var vm = await GenerateAsync(_ => { }, pointCount: null);
        // A null PointCount, as the converter gives for an empty text box, must fall back to 20.
        Assert.Equal(20, vm.Points.Count);
    }

    [Fact]
    public async Task GeneratePoints_MinPointDistanceTooLargeForTheAreaEndsEarly()
    {
        var vm = await GenerateAsync(vm => vm.MinPointDistance = 5000);
        // A spacing of 5000 leaves no room for a second point, so generation stops after the
        // first.
        Assert.Single(vm.Points);
    }

    [Fact]
    public async Task ConnectPoints_OnePathThroughEveryPoint()
    {
        var vm = await GenerateAsync(vm => vm.DoConnectPoints = true);

        // A path through n points has n − 1 edges.
        Assert.Equal(vm.Points.Count - 1, vm.Edges.Count);
        Assert.DoesNotContain(vm.Edges, e => e.Start == e.End);
        Assert.All(vm.Edges.Zip(vm.Edges.Skip(1)), pair => Assert.Equal(pair.First.End, pair.Second.Start));
        var path = vm.Edges.Select(e => e.End).Prepend(vm.Edges[0].Start).ToHashSet();
        // The first start plus every end must equal the set of points; with n − 1 edges and
        // distinct points, each is visited once.
        Assert.Equal(vm.Points.Select(p => new Avalonia.Point(p.X, p.Y)).ToHashSet(), path);
    }

    [Fact]
    public async Task ConnectPointsV2_EveryPairJoinedOnce()
    {
        var vm = await GenerateAsync(vm => vm.DoConnectPointsV2 = true);

        int n = vm.Points.Count;
        // A complete graph on n points has n(n − 1)/2 edges; 40 points give 780.
        Assert.Equal(n * (n - 1) / 2, vm.Edges.Count);
        // Ordering the two ends makes A–B and B–A one key, so a pair drawn twice shows up as a
        // duplicate.
        var pairs = vm.Edges.Select(e => string.Join("|", new[] { e.Start, e.End }.OrderBy(p => p.X).ThenBy(p => p.Y)));
        Assert.Equal(vm.Edges.Count, pairs.Distinct().Count());
    }

    [Fact]
    public async Task NearestTriangle_StripOfRealTriangles()
    {
        var vm = await GenerateAsync(vm => vm.DoNearestTriangle = true);

        Assert.NotEmpty(vm.Triangles);
        for (int i = 0; i < vm.Triangles.Count; i++)
        {
            var t = vm.Triangles[i];
            // A zero cross would mean a flat, collinear triangle.
            Assert.NotEqual(0, Cross(t.X, t.Y, t.Z));
            if (i > 0)
                Assert.Equal(2, new[] { t.X, t.Y, t.Z }.Intersect(vm.Triangles[i - 1].Points).Count());
        }
    }

    [Fact]
    public async Task BowyerWatson_DelaunayWithCirclesHullAndVoronoi()
    {
        var vm = await GenerateAsync(vm => vm.DoBowyerWatson = true, pointCount: 200);

        AssertDelaunay(vm);
        // The triangles fill the convex hull, none along it lost (doubled areas, to half a pixel).
        Assert.Equal(Math.Abs(vm.Edges.Sum(e => Cross(default, e.Start, e.End))), vm.Triangles.Sum(t => Math.Abs(Cross(t.X, t.Y, t.Z))), 1.0);
        Assert.Equal(vm.Triangles.Count, vm.Circles.Count);
        AssertConvexHull(vm);
        Assert.NotEmpty(vm.VoronoiDiagram);
    }

    [Fact]
    public async Task BowyerWatson_FewerThanThreePointsGiveNoTriangles()
    {
        // Two points cannot span a triangle.
        var vm = await GenerateAsync(vm => vm.DoBowyerWatson = true, pointCount: 2);
        Assert.Empty(vm.Triangles);
    }

    [Fact]
    public async Task DelaunayLib_DelaunayWithHull()
    {
        var vm = await GenerateAsync(vm => vm.DoDelaunayLib = true);

        AssertDelaunay(vm);
        // As many triangles as a full triangulation has: 2n - 2 - h, with the h hull corners as Edges.
        Assert.Equal(2 * vm.Points.Count - 2 - vm.Edges.Count, vm.Triangles.Count);
        AssertConvexHull(vm);
        Assert.NotEmpty(vm.VoronoiDiagram);
    }

    [Fact]
    public async Task CancelGeneration_EndsASlowRun()
    {
        // A delay of 1000 keeps the run going long enough to cancel it; the algorithm options keep
        // their defaults.
        var vm = new MainWindowViewModel { GenerationDelay = 1000, PointCount = 20 };

        var run = vm.GenerateCommand.ExecuteAsync(null);
        // The run must still be in progress when the command hands back its task.
        Assert.True(vm.IsGenerationRunning);
        vm.CancelGeneration();
        // WaitAsync bounds the wait to five seconds and fails with a TimeoutException if the
        // cancellation is not honoured.
        await run.WaitAsync(TimeSpan.FromSeconds(5));

        Assert.False(vm.IsGenerationRunning);
        // Fewer than 20 points shows the run stopped early.
        Assert.True(vm.Points.Count < 20);
    }
}
