using System.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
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
}
