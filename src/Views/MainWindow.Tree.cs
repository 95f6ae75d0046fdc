/*
 * Builds the main window's control tree in code: the window chrome, a scrollable settings card
 * bound to view-model properties, and a zoomable, pannable canvas of drawing layers.
 */
namespace DelaunayTriangulation.Views
{
    using System;
    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Controls.Primitives;
    using Avalonia.Controls.Templates;
    using Avalonia.Data;
    using Avalonia.Input;
    using Avalonia.Interactivity;
    using Avalonia.Layout;
    using Avalonia.Media;
    using Avalonia.Media.Immutable;
    using Avalonia.Platform;
    using Avalonia.Styling;

    public partial class MainWindow : Window
    {
        /// <summary>
        /// Registers both named canvases in one name scope, which is attached to the window and
        /// completed only after the whole tree is built.
        /// </summary>
        private static void _InitializeComponent(MainWindow rootObject)
        {
            var nameScope = new NameScope();
            IBrush white = new ImmutableSolidColorBrush(Colors.White);
            const RoutingStrategies handlerRoutes = RoutingStrategies.Direct | RoutingStrategies.Bubble;

            rootObject.Icon = new WindowIcon(AssetLoader.Open(new Uri("avares://DelaunayTriangulation/Assets/avalonia-logo.ico")));
            rootObject.Title = "Delaunay Triangulation";
            rootObject.SystemDecorations = SystemDecorations.Full;
            rootObject.ExtendClientAreaToDecorationsHint = true;
            rootObject.ExtendClientAreaChromeHints = ExtendClientAreaChromeHints.PreferSystemChrome;
            rootObject.ExtendClientAreaTitleBarHeightHint = 32;
            rootObject.TransparencyLevelHint = new[]
            {
                WindowTransparencyLevel.AcrylicBlur,
                WindowTransparencyLevel.Blur,
                WindowTransparencyLevel.Transparent
            };
            rootObject.Background = new ImmutableSolidColorBrush(Colors.Transparent);
            rootObject.Bind(WidthProperty, new Binding("Width") { Mode = BindingMode.TwoWay });
            rootObject.Bind(HeightProperty, new Binding("Height") { Mode = BindingMode.TwoWay });
            rootObject.MinWidth = 1200;
            rootObject.MinHeight = 700;

            ((ResourceDictionary)rootObject.Resources).AddDeferred("EmptyStringIntConverter", _ => CreateEmptyStringIntConverter());

            var innerCard = new Style(x => x.OfType<Border>().Class("InnerCard"));
            innerCard.Setters.Add(new Setter(Border.CornerRadiusProperty, new CornerRadius(7.5)));
            innerCard.Setters.Add(new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(0x30000000u)));
            innerCard.Setters.Add(new Setter(Border.BorderBrushProperty, new ImmutableSolidColorBrush(0x20FFFFFFu)));
            innerCard.Setters.Add(new Setter(Border.BorderThicknessProperty, new Thickness(2)));
            innerCard.Setters.Add(new Setter(Decorator.PaddingProperty, new Thickness(10)));
            innerCard.Setters.Add(new Setter(Layoutable.MarginProperty, new Thickness(5)));
            rootObject.Styles.Add(innerCard);

            Border CreateCard(Control child)
            {
                var card = new Border { Child = child };
                card.Classes.Add("InnerCard");
                return card;
            }

            TextBlock CreateLabel(string text) => new TextBlock { Text = text, Foreground = white };

            Grid CreateSliderRow(string path, double minimum, double maximum, decimal inputMinimum)
            {
                var row = new Grid { ColumnDefinitions = new ColumnDefinitions("4*,*") };

                var slider = new Slider { Margin = new Thickness(5), Minimum = minimum, Maximum = maximum };
                Grid.SetColumn(slider, 0);
                slider.Bind(RangeBase.ValueProperty, new Binding(path) { Mode = BindingMode.TwoWay });
                row.Children.Add(slider);

                var input = new NumericUpDown
                {
                    Height = 20,
                    ShowButtonSpinner = false,
                    Minimum = inputMinimum,
                    Increment = 1m,
                    FormatString = "F0",
                    HorizontalContentAlignment = HorizontalAlignment.Center,
                    VerticalContentAlignment = VerticalAlignment.Center
                };
                Grid.SetColumn(input, 1);
                input.Bind(NumericUpDown.ValueProperty, new Binding(path) { Mode = BindingMode.TwoWay });
                row.Children.Add(input);

                return row;
            }

            T CreateToggle<T>(string content, string path) where T : ToggleButton, new()
            {
                var toggle = new T
                {
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Content = content,
                    Foreground = white,
                    Margin = new Thickness(10, 0, 10, 0)
                };
                toggle.Bind(ToggleButton.IsCheckedProperty, new Binding(path));
                return toggle;
            }

            RadioButton CreateAlgorithmOption(string content, string path)
            {
                var option = CreateToggle<RadioButton>(content, path);
                option.GroupName = "Algorithm";
                return option;
            }

            Grid CreateToggleRow(params Control[] toggles)
            {
                var row = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*") };
                for (int i = 0; i < toggles.Length; i++)
                {
                    Grid.SetColumn(toggles[i], i);
                    row.Children.Add(toggles[i]);
                }
                return row;
            }

            var rootPanel = new Panel();
            rootObject.Content = rootPanel;

            var rootGrid = new Grid { RowDefinitions = new RowDefinitions("30,*") };
            rootPanel.Children.Add(rootGrid);

            var titleBar = new Border { ZIndex = 1000, Background = new ImmutableSolidColorBrush(0x30000000u) };
            Grid.SetRow(titleBar, 0);
            titleBar.AddHandler(InputElement.PointerPressedEvent, rootObject.OnTitleBarPointerPressed, handlerRoutes);
            titleBar.AddHandler(InputElement.DoubleTappedEvent, rootObject.OnTitleBarDoubleTapped, handlerRoutes);
            titleBar.Child = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Background = new ImmutableSolidColorBrush(Colors.Transparent),
                Foreground = white,
                Text = "Delaunay Triangulation - Alex Example"
            };
            rootGrid.Children.Add(titleBar);

            var settingsGrid = new Grid
            {
                ZIndex = 1000,
                Margin = new Thickness(20),
                ColumnDefinitions = new ColumnDefinitions("Auto,*")
            };
            Grid.SetRow(settingsGrid, 1);
            rootGrid.Children.Add(settingsGrid);

            var settingsCard = new Border
            {
                Effect = new DropShadowEffect
                {
                    BlurRadius = 20,
                    Color = Color.FromUInt32(0xAA000000u),
                    OffsetX = 5,
                    OffsetY = 5
                }
            };
            settingsCard.Classes.Add("InnerCard");
            settingsGrid.Children.Add(settingsCard);

            var scrollViewer = new ScrollViewer
            {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto
            };
            settingsCard.Child = scrollViewer;

            var settingsLayout = new Grid { RowDefinitions = new RowDefinitions("*,Auto") };
            scrollViewer.Content = settingsLayout;

            var settingsStack = new StackPanel { Orientation = Orientation.Vertical };
            settingsLayout.Children.Add(settingsStack);

            settingsStack.Children.Add(CreateCard(new TextBlock { Text = "Delaunay Triangulation", FontSize = 18, Foreground = white }));

            var pointCountPanel = new StackPanel { Orientation = Orientation.Vertical };
            pointCountPanel.Children.Add(CreateLabel("Maximal Point Count"));
            pointCountPanel.Children.Add(CreateSliderRow("PointCount", 20, 200, 1m));
            settingsStack.Children.Add(CreateCard(pointCountPanel));

            var pointDistancePanel = new StackPanel { Orientation = Orientation.Vertical };
            pointDistancePanel.Children.Add(CreateLabel("Minimal Point Distance"));
            pointDistancePanel.Children.Add(CreateSliderRow("MinPointDistance", 1, 10, 1m));
            settingsStack.Children.Add(CreateCard(pointDistancePanel));

            var speedPanel = new StackPanel { Orientation = Orientation.Vertical };
            speedPanel.Children.Add(CreateLabel("Genearation Speed"));
            speedPanel.Children.Add(CreateSliderRow("GenerationDelay", 0, 1000, 0m));
            settingsStack.Children.Add(CreateCard(speedPanel));

            var visualsPanel = new StackPanel { Orientation = Orientation.Vertical };
            visualsPanel.Children.Add(CreateLabel("Enabled Visuals:"));
            visualsPanel.Children.Add(CreateToggleRow(
                CreateToggle<CheckBox>("Points", "PointsVisible"),
                CreateToggle<CheckBox>("Convex Hull", "EdgesVisible")));
            visualsPanel.Children.Add(CreateToggleRow(
                CreateToggle<CheckBox>("Circles", "CirclesVisible"),
                CreateToggle<CheckBox>("Triangles", "TrianglesVisible")));
            visualsPanel.Children.Add(CreateToggleRow(
                CreateToggle<CheckBox>("Voronoi", "VoronoiVisible")));
            settingsStack.Children.Add(CreateCard(visualsPanel));

            var algorithmPanel = new StackPanel { Orientation = Orientation.Vertical };
            algorithmPanel.Children.Add(CreateLabel("Used Algorithm:"));
            algorithmPanel.Children.Add(CreateToggleRow(
                CreateAlgorithmOption("Connect Points", "DoConnectPoints"),
                CreateAlgorithmOption("ConnectPointsV2", "DoConnectPointsV2")));
            algorithmPanel.Children.Add(CreateToggleRow(
                CreateAlgorithmOption("Nearest Triangle", "DoNearestTriangle"),
                CreateAlgorithmOption("BowyerWatson", "DoBowyerWatson")));
            algorithmPanel.Children.Add(CreateToggleRow(
                CreateAlgorithmOption("Delaunay (Delaunator)", "DoDelaunayLib")));
            settingsStack.Children.Add(CreateCard(algorithmPanel));

            var generateButton = new Button
            {
                Foreground = white,
                VerticalAlignment = VerticalAlignment.Bottom,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                Content = "Generate"
            };
            Grid.SetRow(generateButton, 1);
            generateButton.Bind(IsVisibleProperty, new Binding("!IsGenerationRunning"));
            generateButton.Bind(Button.CommandProperty, new Binding("GenerateCommand"));
            settingsLayout.Children.Add(generateButton);

            var cancelButton = new Button
            {
                Foreground = white,
                VerticalAlignment = VerticalAlignment.Bottom,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                Content = "Cancel"
            };
            Grid.SetRow(cancelButton, 1);
            cancelButton.Bind(IsVisibleProperty, new Binding("IsGenerationRunning"));
            cancelButton.Bind(Button.CommandProperty, new Binding("CancelGeneration"));
            settingsLayout.Children.Add(cancelButton);

            var scene = new Canvas
            {
                Name = "Scene",
                Background = new ImmutableSolidColorBrush(0xDD000000u),
                ClipToBounds = true
            };
            Grid.SetRow(scene, 0);
            Grid.SetRowSpan(scene, 2);
            nameScope.Register("Scene", scene);
            scene.AddHandler(InputElement.PointerPressedEvent, rootObject.Scene_OnPointerPressed, handlerRoutes);
            scene.AddHandler(InputElement.PointerMovedEvent, rootObject.Scene_OnPointerMoved, handlerRoutes);
            scene.AddHandler(InputElement.PointerReleasedEvent, rootObject.Scene_OnPointerReleased, handlerRoutes);
            scene.AddHandler(InputElement.PointerWheelChangedEvent, rootObject.Scene_OnWheel, handlerRoutes);
            rootGrid.Children.Add(scene);

            var sceneContent = new Canvas { Name = "SceneContent" };
            nameScope.Register("SceneContent", sceneContent);
            scene.Children.Add(sceneContent);

            var scale = new ScaleTransform();
            scale.Bind(ScaleTransform.ScaleXProperty, new Binding("DataContext.Zoom") { Source = sceneContent });
            scale.Bind(ScaleTransform.ScaleYProperty, new Binding("DataContext.Zoom") { Source = sceneContent });
            var translate = new TranslateTransform();
            translate.Bind(TranslateTransform.XProperty, new Binding("DataContext.PanX") { Source = sceneContent });
            translate.Bind(TranslateTransform.YProperty, new Binding("DataContext.PanY") { Source = sceneContent });
            var transforms = new TransformGroup();
            transforms.Children.Add(scale);
            transforms.Children.Add(translate);
            sceneContent.RenderTransform = transforms;

            ItemsControl CreateLayer(string itemsPath, Func<Panel> buildPanel, IDataTemplate itemTemplate)
            {
                var layer = new ItemsControl
                {
                    IsHitTestVisible = false,
                    ItemsPanel = new FuncTemplate<Panel>(buildPanel),
                    ItemTemplate = itemTemplate
                };
                layer.Bind(ItemsControl.ItemsSourceProperty, new Binding(itemsPath));
                layer.Bind(WidthProperty, new Binding("Bounds.Width") { Source = scene });
                layer.Bind(HeightProperty, new Binding("Bounds.Height") { Source = scene });
                return layer;
            }

            sceneContent.Children.Add(CreateLayer(
                "Edges",
                () => CreateLayerCanvas("EdgesVisible"),
                new FuncDataTemplate<Models.Geometries.Edge>((_, _) => CreateTriangleEdge())));
            sceneContent.Children.Add(CreateLayer(
                "Circles",
                CreateCircumcircleCanvas,
                new FuncDataTemplate<Models.Geometries.Circle>((_, _) => CreateCircumcircle())));
            sceneContent.Children.Add(CreateLayer(
                "VoronoiDiagram",
                CreateVoronoiCanvas,
                new FuncDataTemplate<Models.Geometries.Edge>((_, _) => CreateVoronoiEdge())));
            sceneContent.Children.Add(CreateLayer(
                "Points",
                CreatePointCanvas,
                new FuncDataTemplate<Models.Geometries.Point>((_, _) => CreatePointDot())));
            sceneContent.Children.Add(CreateLayer(
                "Triangles",
                CreateTriangulationCanvas,
                new FuncDataTemplate<Models.Geometries.Triangle>((_, _) => CreateTriangleOutline())));

            NameScope.SetNameScope(rootObject, nameScope);
            nameScope.Complete();
        }
    }
}
