using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Themes.Fluent;
using DelaunayTriangulation.ViewModels;
using DelaunayTriangulation.Views;

namespace DelaunayTriangulation;

/// <summary>
/// The application: Fluent theme and the main window.
/// </summary>
public class App : Application
{
    public override void Initialize() => Styles.Add(new FluentTheme());

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            desktop.MainWindow = CreateMainWindow();

        base.OnFrameworkInitializationCompleted();
    }

    /// <summary>
    /// The main window with a new <see cref="MainWindowViewModel"/> as its DataContext.
    /// </summary>
    public static MainWindow CreateMainWindow() => new() { DataContext = new MainWindowViewModel() };
}
