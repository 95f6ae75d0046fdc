/*
 * Exercises the real main window on Avalonia's headless platform. ShowWindow builds it through
 * App.CreateMainWindow and shows it, and controls are found in the logical tree by their content
 * text. The tests check that the side panel writes to MainWindowViewModel. They check that a
 * Generate run fills each of the five ItemsControl layers of the SceneContent canvas with one
 * shape per model item, and that the check boxes hide those layers. They also check that mouse
 * drag and wheel input change the canvas's translate and scale transforms.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Shapes;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Threading;
using DelaunayTriangulation.ViewModels;
using DelaunayTriangulation.Views;
using Xunit;

namespace DelaunayTriangulation.Tests;

/// <summary>
/// The window as <see cref="App"/> makes it, on the headless platform.
/// </summary>
public class MainWindowTests
{
    private static (MainWindow window, MainWindowViewModel vm) ShowWindow()
    {
        var window = App.CreateMainWindow();
        window.Show();
        // CreateMainWindow always sets the DataContext, so the cast and the null-forgiving
        // operator hold.
        return (window, (MainWindowViewModel)window.DataContext!);
    }

    private static T Find<T>(MainWindow window, object content) where T : ContentControl
        => window.GetLogicalDescendants().OfType<T>().Single(c => Equals(c.Content, content));

    [AvaloniaFact]
    public void Window_OpensWithSidePanelAndGenerateButton()
    {
        var (window, vm) = ShowWindow();

        Assert.Equal("Delaunay Triangulation", window.Title);
        var generate = Find<Button>(window, "Generate");
        Assert.Same(vm.GenerateCommand, generate.Command);
        Assert.True(generate.IsEffectivelyVisible);
    }

    [AvaloniaFact]
    public void SidePanel_SetsViewModel_AndGenerateDrawsEveryLayer()
    {
        var (window, vm) = ShowWindow();
        var sliders = window.GetLogicalDescendants().OfType<Slider>().ToList();
        // The sliders are taken in logical-tree order, assuming point count, minimum distance and
        // delay come first, as the assertion below checks.
        sliders[0].Value = 30;
        sliders[1].Value = 8;
        sliders[2].Value = 0;
        Assert.Equal((30, 8, 0), (vm.PointCount, vm.MinPointDistance, vm.GenerationDelay));

        Find<RadioButton>(window, "Delaunay (Delaunator)").IsChecked = true;
        Assert.True(vm.DoDelaunayLib);
        Assert.False(vm.DoBowyerWatson);

        Find<Button>(window, "Generate").Command!.Execute(null);
        // Execute starts the asynchronous run without awaiting it; RunJobs processes the queued
        // dispatcher work so the items are drawn before the layers are read.
        Dispatcher.UIThread.RunJobs();

        // Layers in drawing order: Edges, Circles, Voronoi, Points, Triangles.
        var layers = window.FindControl<Canvas>("SceneContent")!.Children.OfType<ItemsControl>().ToList();
        Control[] Drawn(int layer, int expected)
        {
            // The ItemsControl wraps each item in a ContentPresenter whose Child is the shape from
            // the item template.
            var drawn = layers[layer].ItemsPanelRoot!.Children.Select(c => ((ContentPresenter)c).Child!).ToArray();
            Assert.NotEmpty(drawn);
            Assert.Equal(expected, drawn.Length);
            return drawn;
        }
        // Shapes are placed by a TranslateTransform rather than by canvas coordinates.
        static TranslateTransform Offset(Control c) => (TranslateTransform)c.RenderTransform!;

        var hullLine = (Line)Drawn(0, vm.Edges.Count)[0];
        Assert.Equal((vm.Edges[0].Start, vm.Edges[0].End), (hullLine.StartPoint, hullLine.EndPoint));
        var circle = (Ellipse)Drawn(1, vm.Circles.Count)[0];
        // An ellipse Diameter wide, moved to the circle's Left and Top, is centred on (X, Y).
        Assert.Equal((vm.Circles[0].Diameter, vm.Circles[0].Left, vm.Circles[0].Top), (circle.Width, Offset(circle).X, Offset(circle).Y));
        var voronoiLine = (Line)Drawn(2, vm.VoronoiDiagram.Count)[0];
        Assert.Equal(vm.VoronoiDiagram[0].End, voronoiLine.EndPoint);
        var dot = (Ellipse)Drawn(3, vm.Points.Count)[0];
        Assert.Equal((vm.Points[0].X, vm.Points[0].Y), (Offset(dot).X, Offset(dot).Y));
        Assert.Equal(vm.Points[0].Color, ((ISolidColorBrush)dot.Fill!).Color);
        var outline = (Polygon)Drawn(4, vm.Triangles.Count)[0];
        Assert.Equal([vm.Triangles[0].X, vm.Triangles[0].Y, vm.Triangles[0].Z], outline.Points);

        var boxes = new (string box, int layer, Func<bool> flag)[]
        {
            ("Convex Hull", 0, () => vm.EdgesVisible), ("Circles", 1, () => vm.CirclesVisible),
            ("Voronoi", 2, () => vm.VoronoiVisible), ("Points", 3, () => vm.PointsVisible),
            ("Triangles", 4, () => vm.TrianglesVisible),
        };
        foreach (var (box, layer, flag) in boxes)
        {
            // Unchecking each box must clear its view model flag and hide that layer's panel.
            Find<CheckBox>(window, box).IsChecked = false;
            Assert.False(flag());
            Assert.False(layers[layer].ItemsPanelRoot!.IsVisible);
        }
    }

    [AvaloniaFact]
    public void DragPansAndWheelZoomsAboutTheCursor()
    {
        var (window, _) = ShowWindow();
        var transforms = (TransformGroup)window.FindControl<Canvas>("SceneContent")!.RenderTransform!;
        var scale = (ScaleTransform)transforms.Children[0];
        var pan = (TranslateTransform)transforms.Children[1];

        // A drag of 60 right and 40 down from (900, 400) must pan by the same amount at scale 1.
        window.MouseDown(new Point(900, 400), MouseButton.Left);
        window.MouseMove(new Point(960, 440));
        window.MouseUp(new Point(960, 440), MouseButton.Left);
        Assert.Equal((60, 40), (pan.X, pan.Y));

        // One wheel step zooms by 1.1 and keeps the scene point under the cursor in place.
        window.MouseWheel(new Point(900, 400), new Vector(0, 1));
        Assert.Equal(1.1, scale.ScaleX, 9);
        // Keeping scene point s under cursor c needs c = pan + k·s both before and after, so with
        // s = c − pan at scale 1 the new pan is c − k(c − pan): 900 − 1.1·840 = −24 and 400 −
        // 1.1·360 = 4.
        Assert.Equal(900 - 1.1 * (900 - 60), pan.X, 9);
        Assert.Equal(400 - 1.1 * (400 - 40), pan.Y, 9);
    }
}
