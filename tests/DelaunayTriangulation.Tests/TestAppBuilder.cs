using Avalonia;
using Avalonia.Headless;
using DelaunayTriangulation;
using DelaunayTriangulation.Tests;

[assembly: AvaloniaTestApplication(typeof(TestAppBuilder))]

namespace DelaunayTriangulation.Tests;

/// <summary>
/// Runs the real <see cref="App"/> on Avalonia's headless platform.
/// </summary>
public static class TestAppBuilder
{
    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}
