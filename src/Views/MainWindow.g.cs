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

        internal Canvas Scene;

        internal Canvas SceneContent;

        private void InitializeComponent() {
            _InitializeComponent(this);
            var nameScope = NameScope.GetNameScope(this);
            Scene = nameScope.Find<Canvas>("Scene");
            SceneContent = nameScope.Find<Canvas>("SceneContent");
        }

        private static object CreateEmptyStringIntConverter() {
            return new EmptyStringIntConverter();
        }

        private static Canvas CreateLayerCanvas(string visibilityPath) {
            var canvas = new Canvas();
            canvas.Bind(Visual.IsVisibleProperty, new Binding(visibilityPath));
            return canvas;
        }

        private static Canvas CreateTriangulationCanvas() {
            return CreateLayerCanvas("TrianglesVisible");
        }

        private static Canvas CreateCircumcircleCanvas() {
            return CreateLayerCanvas("CirclesVisible");
        }

        private static Canvas CreateVoronoiCanvas() {
            return CreateLayerCanvas("VoronoiVisible");
        }

        private static Canvas CreatePointCanvas() {
            return CreateLayerCanvas("PointsVisible");
        }

        private static Line CreateEdgeLine(Color color) {
            var line = new Line();
            line.Bind(Line.StartPointProperty, new Binding("Start"));
            line.Bind(Line.EndPointProperty, new Binding("End"));
            line.Stroke = new ImmutableSolidColorBrush(color);
            line.StrokeThickness = 2;
            return line;
        }

        private static Line CreateTriangleEdge() {
            return CreateEdgeLine(Colors.GreenYellow);
        }

        private static Line CreateVoronoiEdge() {
            return CreateEdgeLine(Colors.DarkOrange);
        }

        private static Ellipse CreateCircumcircle() {
            var ellipse = new Ellipse();
            ellipse.Stroke = new ImmutableSolidColorBrush(Colors.BlueViolet);
            ellipse.StrokeThickness = 1.5;
            ellipse.Bind(Layoutable.WidthProperty, new Binding("Diameter"));
            ellipse.Bind(Layoutable.HeightProperty, new Binding("Diameter"));
            var transform = new TranslateTransform();
            transform.Bind(TranslateTransform.XProperty, new Binding("DataContext.Left") { Source = ellipse });
            transform.Bind(TranslateTransform.YProperty, new Binding("DataContext.Top") { Source = ellipse });
            ellipse.RenderTransform = transform;
            return ellipse;
        }

        private static Ellipse CreatePointDot() {
            var ellipse = new Ellipse();
            ellipse.Width = 6;
            ellipse.Height = 6;
            ellipse.Margin = new Thickness(-3);
            var fill = new SolidColorBrush();
            fill.Bind(SolidColorBrush.ColorProperty, new Binding("DataContext.Color") { Source = ellipse });
            ellipse.Fill = fill;
            var transform = new TranslateTransform();
            transform.Bind(TranslateTransform.XProperty, new Binding("DataContext.X") { Source = ellipse });
            transform.Bind(TranslateTransform.YProperty, new Binding("DataContext.Y") { Source = ellipse });
            ellipse.RenderTransform = transform;
            return ellipse;
        }

        private static Polygon CreateTriangleOutline() {
            var polygon = new Polygon();
            polygon.Bind(Polygon.PointsProperty, new Binding("Points"));
            polygon.Stroke = new ImmutableSolidColorBrush(Colors.DeepSkyBlue);
            polygon.StrokeThickness = 1;
            return polygon;
        }
    }
}
