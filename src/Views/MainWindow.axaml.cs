/*
 * Lets a custom title bar drag the window or toggle maximize, and lets the Scene area pan with a
 * left-button drag and zoom with the wheel. Panning and zooming both write into one render
 * transform on SceneContent and share _panOffset and _scale. A drag runs press, move, release, and
 * its offset is saved only at release.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;

namespace DelaunayTriangulation.Views;

public partial class MainWindow : Window
{
    private bool _isPanning;
    private Point _panStart;
    private Vector _panOffset;

    private double _scale = 1.0;
    private readonly TranslateTransform _panTransform = new();
    private readonly ScaleTransform _scaleTransform = new();
    private readonly TransformGroup _transformGroup = new();

    private const double MinScale = 0.2;
    private const double MaxScale = 8.0;

    public MainWindow()
    {
        InitializeComponent();

        // Scale is added before translate, so content is scaled first and the pan offset is then
        // applied unscaled.
        _transformGroup.Children.Add(_scaleTransform);
        _transformGroup.Children.Add(_panTransform);
        SceneContent.RenderTransform = _transformGroup;

        // The view model is linked only if DataContext is already set when the constructor runs.
        if (DataContext is ViewModels.MainWindowViewModel vm)
            vm.View = this;
    }

    // =========================
    // Window chrome
    // =========================
    private void OnTitleBarPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed) return;
        BeginMoveDrag(e);
    }

    private void OnTitleBarDoubleTapped(object? sender, RoutedEventArgs e)
        => WindowState = WindowState == WindowState.Maximized
            ? WindowState.Normal
            : WindowState.Maximized;

    // =========================
    // Pan/Zoom
    // =========================
    private void Scene_OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (!e.GetCurrentPoint(Scene).Properties.IsLeftButtonPressed) return;

        _isPanning = true;
        _panStart = e.GetPosition(this);
        Scene.Cursor = new Cursor(StandardCursorType.Hand);
        e.Handled = true;
    }

    private void Scene_OnPointerMoved(object? sender, PointerEventArgs e)
    {
        if (!_isPanning) return;

        var currentPosition = e.GetPosition(this);
        var delta = currentPosition - _panStart;

        // The drag is previewed from the offset saved at press time, so _panOffset itself stays
        // unchanged until release.
        var newOffset = _panOffset + delta;

        _panTransform.X = newOffset.X;
        _panTransform.Y = newOffset.Y;

        e.Handled = true;
    }

    private void Scene_OnPointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        if (!_isPanning) return;

        var delta = e.GetPosition(this) - _panStart;
        _panOffset += delta;

        _isPanning = false;
        Scene.Cursor = new Cursor(StandardCursorType.Arrow);
        e.Handled = true;
    }

    private void Scene_OnWheel(object? sender, PointerWheelEventArgs e)
    {
        var cursorPos = e.GetPosition(Scene);

        double oldScale = _scale;
        // Each wheel notch multiplies by 1.1: at scale 1 with Delta.Y 1 the result is 1.1, and at
        // the 8.0 clamp scaleChange becomes 1.
        double zoomFactor = Math.Pow(1.1, e.Delta.Y);
        double newScale = Math.Clamp(oldScale * zoomFactor, MinScale, MaxScale);
        double scaleChange = newScale / oldScale;

        _scale = newScale;
        _scaleTransform.ScaleX = _scaleTransform.ScaleY = _scale;

        // Shifts the offset so the point under the cursor stays put: cursor X 100, offset 0 and
        // scaleChange 1.1 give a new offset of 100 - 110 = -10.
        _panOffset = new Vector(
            cursorPos.X - scaleChange * (cursorPos.X - _panOffset.X),
            cursorPos.Y - scaleChange * (cursorPos.Y - _panOffset.Y)
        );

        _panTransform.X = _panOffset.X;
        _panTransform.Y = _panOffset.Y;

        e.Handled = true;
    }
}
