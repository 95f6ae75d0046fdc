#nullable disable
namespace DelaunayTriangulation.Views {
    using global::Avalonia;
    using global::Avalonia.Controls;
    using global::Avalonia.Controls.Shapes;
    using global::Avalonia.Data;
    using global::Avalonia.Layout;
    using global::Avalonia.Media;
    using global::Avalonia.Media.Immutable;
    using global::DelaunayTriangulation.Models;

    /// <summary>
    /// MainWindow
    /// </summary>
    public partial class MainWindow : Window {

        private static object CreateEmptyStringIntConverter() {
            return new EmptyStringIntConverter();
        }

        private static Canvas CreateLayerCanvas(string visibilityPath) {
            var canvas = new Canvas();
            canvas.Bind(Visual.IsVisibleProperty, new Binding(visibilityPath));
            return canvas;
        }

        private static Canvas CreateTriangulationCanvas() {
            return CreateLayerCanvas("ShowTriangulation");
        }

        private static Canvas CreateCircumcircleCanvas() {
            return CreateLayerCanvas("ShowCircumcircles");
        }

        private static Canvas CreateVoronoiCanvas() {
            return CreateLayerCanvas("ShowVoronoi");
        }

        private static Canvas CreatePointCanvas() {
            return CreateLayerCanvas("ShowPoints");
        }

        private static Line CreateEdgeLine(uint color) {
            var line = new Line();
            line.Bind(Line.StartPointProperty, new Binding("Start"));
            line.Bind(Line.EndPointProperty, new Binding("End"));
            line.Stroke = new ImmutableSolidColorBrush(color);
            line.StrokeThickness = 2D;
            var transform = new TranslateTransform();
            transform.Bind(TranslateTransform.XProperty, new Binding("Start"));
            transform.Bind(TranslateTransform.YProperty, new Binding("End"));
            line.RenderTransform = transform;
            return line;
        }

        private static Line CreateTriangleEdge() {
            return CreateEdgeLine(4289593135u);
        }

        private static Line CreateVoronoiEdge() {
            return CreateEdgeLine(4294937600u);
        }

        private static Ellipse CreateCircumcircle() {
            var ellipse = new Ellipse();
            ellipse.Stroke = new ImmutableSolidColorBrush(4287245282u);
            ellipse.StrokeThickness = 1.5D;
            ellipse.Bind(Layoutable.WidthProperty, new Binding("Diameter"));
            ellipse.Bind(Layoutable.HeightProperty, new Binding("Diameter"));
            var transform = new TranslateTransform();
            transform.Bind(TranslateTransform.XProperty, new Binding("Left"));
            transform.Bind(TranslateTransform.YProperty, new Binding("Top"));
            ellipse.RenderTransform = transform;
            return ellipse;
        }
    }
}
