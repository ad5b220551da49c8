/*
 * Builds the main screen's whole visual tree in code instead of markup, and gives the view a
 * tinted background wash that follows the data context. InitializeComponent creates a root Grid
 * whose children share one cell and stack in the order they are added: the wash, a scrolling
 * two-column layout (side panel and main panel), then two overlays for the install picker and the
 * confirmation dialog. All text, visibility, enabled state and commands come from bindings against
 * the inherited DataContext. Three controls are registered by name in a NameScope that is attached
 * to the view once the tree is built, so FindControl can reach them later. UpdateAmbientWash swaps
 * the wash brush whenever the DataContext changes.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Styling;
using WinOptimizer.ViewModels;

namespace WinOptimizer.Views.Screens;

public partial class MainScreen : UserControl
{
    // The parts that OnAnimTick animates, found through the name scope InitializeComponent sets.
    private Image MascotImage => this.FindControl<Image>("MascotImage")!;
    /// <summary>
    /// Each access runs a fresh lookup in the name scope. The ! only silences the nullable warning,
    /// so a name that was never registered still gives null at runtime.
    /// </summary>
    private Border AmbientWash => this.FindControl<Border>("AmbientWash")!;
    private Ellipse OnlineDot => this.FindControl<Ellipse>("OnlineDot")!;

    /// <summary>
    /// Base call first, so Avalonia's own DataContext handling finishes before the wash is
    /// recomputed against the new context.
    /// </summary>
    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        // UpdateAmbientWash rebuilds the brush from scratch on every call, so running it here and
        // again from OnPropertyChanged for the same change leaves the same result.
        UpdateAmbientWash();
    }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        // The base call must stay, because AvaloniaObject relies on it to raise its own change
        // notifications.
        base.OnPropertyChanged(change);

        // Only DataContext changes matter here. Every other property change passes through
        // untouched.
        if (change.Property == DataContextProperty)
        {
            UpdateAmbientWash();
        }
    }

    /// <summary>
    /// Picks one of two gradient brushes for the AmbientWash border, based on the current view
    /// model. It replaces both Opacity and Background each time, so the result depends only on the
    /// current DataContext and not on earlier calls.
    /// </summary>
    private void UpdateAmbientWash()
    {
        // Returns early while the name scope has not been attached yet (for example, a DataContext
        // set before InitializeComponent has finished), so nothing is touched until the border can
        // be found.
        if (this.FindControl<Border>("AmbientWash") is not { } wash)
        {
            return;
        }

        // The richer wash is used only when DataContext is a MainWindowViewModel whose
        // MainMenu.IsProOrOwner is true. A null DataContext, any other type, or a false flag all
        // fall through to the lighter wash below.
        if (DataContext is MainWindowViewModel vm && vm.MainMenu.IsProOrOwner)
        {
            // 0.68 matches the opacity InitializeComponent gives the border at creation, so the
            // two paths agree on strength.
            wash.Opacity = 0.68;
            wash.Background = new LinearGradientBrush
            {
                StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
                EndPoint = new RelativePoint(1, 1, RelativeUnit.Relative),
                GradientStops = new GradientStops
                {
                    new GradientStop(Color.FromUInt32(0xFFFFFFFF), 0.0),
                    new GradientStop(Color.FromUInt32(0xFFF0EBFF), 0.42),
                    new GradientStop(Color.FromUInt32(0xFFBFD8FF), 0.72),
                    new GradientStop(Color.FromUInt32(0xFF9BC7FF), 1.0)
                }
            };
            // Returns here so the default brush below does not overwrite the one just set.
            return;
        }

        // The default path uses a lower opacity (0.62 against 0.68) and a five-stop brush whose
        // middle stops carry partial alpha, so the root gradient shows through more.
        wash.Opacity = 0.62;
        wash.Background = new LinearGradientBrush
        {
            StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
            EndPoint = new RelativePoint(1, 1, RelativeUnit.Relative),
            GradientStops = new GradientStops
            {
                new GradientStop(Color.FromUInt32(0xFFFFFFFF), 0.0),
                new GradientStop(Color.FromUInt32(0x18FFFFFF), 0.24),
                new GradientStop(Color.FromUInt32(0x36FFFFFF), 0.56),
                new GradientStop(Color.FromUInt32(0x20FFFFFF), 0.82),
                new GradientStop(Color.FromUInt32(0xFFFFFFFF), 1.0)
            }
        };
    }

    /// <summary>
    /// Builds the tree in a fixed order. Fonts and styles are attached first so every control
    /// created afterwards picks them up. Named controls are registered on the local scope as they
    /// are made. Only after all four root children are in place is the scope attached with
    /// SetNameScope and sealed with Complete, which is why FindControl returns nothing before this
    /// method ends. The wash is added first and is not hit-testable, so it sits beneath everything
    /// and never takes clicks. The ScrollViewer disables horizontal scrolling, so the centred
    /// layout (at most 760 wide, columns 170, a 20-wide gap and the rest) must fit the viewport
    /// width and its text wraps.
    /// </summary>
    private void InitializeComponent()
    {
        var nameScope = new NameScope();

        Bind(FontFamilyProperty, this.GetResourceObservable("InterFontFamily"));
        AddStyles();

        var root = new Grid
        {
            Background = new LinearGradientBrush
            {
                StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
                EndPoint = new RelativePoint(1, 1, RelativeUnit.Relative),
                GradientStops = new GradientStops
                {
                    new GradientStop(Color.FromUInt32(0xFFFFFFFF), 0.0),
                    new GradientStop(Color.FromUInt32(0xFFF7F8FC), 0.42),
                    new GradientStop(Color.FromUInt32(0xFFECE6FF), 0.72),
                    new GradientStop(Color.FromUInt32(0xFFE9F2FA), 1.0)
                }
            }
        };
        Content = root;

        var ambientWash = new Border
        {
            Name = "AmbientWash",
            IsHitTestVisible = false,
            Opacity = 0.68,
            Background = new LinearGradientBrush
            {
                StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
                EndPoint = new RelativePoint(1, 1, RelativeUnit.Relative),
                GradientStops = new GradientStops
                {
                    new GradientStop(Color.FromUInt32(0x00FFFFFF), 0.0),
                    new GradientStop(Color.FromUInt32(0x18D7DAE2), 0.24),
                    new GradientStop(Color.FromUInt32(0x36B7A6FF), 0.56),
                    new GradientStop(Color.FromUInt32(0x202E90FA), 0.82),
                    new GradientStop(Color.FromUInt32(0x00FFFFFF), 1.0)
                }
            }
        };
        nameScope.Register("AmbientWash", ambientWash);
        root.Children.Add(ambientWash);

        var layout = new Grid
        {
            Margin = new Thickness(24, 18),
            MaxWidth = 760,
            ColumnDefinitions = new ColumnDefinitions("170,20,*"),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        layout.Children.Add(CreateSidePanel(nameScope));
        layout.Children.Add(CreateMainPanel(nameScope));

        root.Children.Add(new ScrollViewer
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Content = layout
        });
        root.Children.Add(CreateInstallPicker());
        root.Children.Add(CreateConfirmation());

        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// Registers the screen's local styles in the order they must apply. Each state style
    /// (pointerover, disabled, selected) comes after the base style it refines, so when their
    /// selectors are equally specific the later setter wins. The button styles come in pairs: one
    /// sets properties on the Button, the other reaches into its template to the named Border.
    /// </summary>
    private void AddStyles()
    {
        // Card look used by the system, install and install-picker cards, which opt in through
        // Classes.Add("infoCard"). It sets padding and a soft shadow that specCard lacks.
        Styles.Add(new Style(x => x.OfType<Border>().Class("infoCard"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, Brush.Parse("#FFFFFFFF")),
                new Setter(Border.BorderBrushProperty, Brush.Parse("#FFD7E0EA")),
                new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                new Setter(Border.CornerRadiusProperty, new CornerRadius(8)),
                new Setter(Decorator.PaddingProperty, new Thickness(14, 12)),
                new Setter(Border.BoxShadowProperty, BoxShadows.Parse("0 7 18 0 #0D0F172A"))
            }
        });

        // A flatter card style with no shadow and tighter padding.
        Styles.Add(new Style(x => x.OfType<Border>().Class("specCard"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, Brush.Parse("#FFFFFFFF")),
                new Setter(Border.BorderBrushProperty, Brush.Parse("#FFE4E7EC")),
                new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                new Setter(Border.CornerRadiusProperty, new CornerRadius(8)),
                new Setter(Decorator.PaddingProperty, new Thickness(12, 10))
            }
        });

        // The main action button: 52 high, with a template from CreatePrimaryButtonTemplate. A
        // Height set locally on a button (as the confirmation dialog does with 44) overrides the
        // 52 here, because local values beat style setters.
        Styles.Add(new Style(x => x.OfType<Button>().Class("primaryBtn"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, Brush.Parse("#FF0B1224")),
                new Setter(TemplatedControl.ForegroundProperty, Brush.Parse("#FFFFFFFF")),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(8)),
                new Setter(Layoutable.HeightProperty, 52d),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)),
                new Setter(TemplatedControl.FontSizeProperty, 15d),
                new Setter(TemplatedControl.FontWeightProperty, FontWeight.SemiBold),
                new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
                new Setter(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center),
                new Setter(TemplatedControl.TemplateProperty, CreatePrimaryButtonTemplate())
            }
        });

        // Hover colour on the Button itself. The style after it applies the same colour to the
        // template's border.
        Styles.Add(new Style(x => x.OfType<Button>().Class("primaryBtn").Class(":pointerover"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, Brush.Parse("#FF111827"))
            }
        });

        // Targets the Border named PART_PrimaryBorder inside the button template, so the hover
        // background lands on that element directly, however the template treats the Button's own
        // Background.
        Styles.Add(new Style(x => x.OfType<Button>().Class("primaryBtn").Class(":pointerover").Template().OfType<Border>().Name("PART_PrimaryBorder"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, Brush.Parse("#FF111827"))
            }
        });

        // Disabled primary buttons keep Opacity 1, so the disabled state shows only through the
        // grey background and muted foreground rather than through fading.
        Styles.Add(new Style(x => x.OfType<Button>().Class("primaryBtn").Class(":disabled"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, Brush.Parse("#FFE4E7EC")),
                new Setter(TemplatedControl.ForegroundProperty, Brush.Parse("#FF667085")),
                new Setter(Visual.OpacityProperty, 1d)
            }
        });

        // Same grey as the Button-level disabled setter, applied to the template border so the two
        // never disagree.
        Styles.Add(new Style(x => x.OfType<Button>().Class("primaryBtn").Class(":disabled").Template().OfType<Border>().Name("PART_PrimaryBorder"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, Brush.Parse("#FFE4E7EC"))
            }
        });

        // Outline button used for the change-install, warning and cancel actions. It is 36 high by
        // default with horizontal padding 14, and its template comes from
        // CreateSecondaryButtonTemplate.
        Styles.Add(new Style(x => x.OfType<Button>().Class("secondaryBtn"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, Brush.Parse("#FFFFFFFF")),
                new Setter(TemplatedControl.ForegroundProperty, Brush.Parse("#FF0B1224")),
                new Setter(TemplatedControl.BorderBrushProperty, Brush.Parse("#FFD7E0EA")),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(1)),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(8)),
                new Setter(Layoutable.HeightProperty, 36d),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(14, 0)),
                new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)),
                new Setter(TemplatedControl.FontSizeProperty, 12.5),
                new Setter(TemplatedControl.FontWeightProperty, FontWeight.SemiBold),
                new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
                new Setter(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center),
                new Setter(TemplatedControl.TemplateProperty, CreateSecondaryButtonTemplate())
            }
        });

        // On hover the background lightens and the border darkens. The foreground is set again to
        // the base value, so hover never changes text colour.
        Styles.Add(new Style(x => x.OfType<Button>().Class("secondaryBtn").Class(":pointerover"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, Brush.Parse("#FFF8FAFC")),
                new Setter(TemplatedControl.ForegroundProperty, Brush.Parse("#FF0B1224")),
                new Setter(TemplatedControl.BorderBrushProperty, Brush.Parse("#FFB8C4D4"))
            }
        });

        // Copies the hover background and border onto PART_SecondaryBorder inside the template,
        // matching the pair of primary styles.
        Styles.Add(new Style(x => x.OfType<Button>().Class("secondaryBtn").Class(":pointerover").Template().OfType<Border>().Name("PART_SecondaryBorder"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, Brush.Parse("#FFF8FAFC")),
                new Setter(Border.BorderBrushProperty, Brush.Parse("#FFB8C4D4"))
            }
        });

        // Strips the ListBox chrome, because the picker wraps the list in its own bordered
        // container.
        Styles.Add(new Style(x => x.OfType<ListBox>().Class("windowsChoiceList"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, Brush.Parse("#00FFFFFF")),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(0))
            }
        });

        // The Descendant selector reaches every ListBoxItem inside a windowsChoiceList list. The
        // bottom margin of 4 spaces the rows apart.
        Styles.Add(new Style(x => x.OfType<ListBox>().Class("windowsChoiceList").Descendant().OfType<ListBoxItem>())
        {
            Setters =
            {
                new Setter(TemplatedControl.PaddingProperty, new Thickness(10, 8)),
                new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 0, 4)),
                new Setter(TemplatedControl.BackgroundProperty, Brush.Parse("#FFFFFFFF")),
                new Setter(TemplatedControl.ForegroundProperty, Brush.Parse("#FF0B1224")),
                new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand))
            }
        });

        // Hover tint for rows. It is declared before :selected, so a selected row under the
        // pointer shows the selected colour.
        Styles.Add(new Style(x => x.OfType<ListBox>().Class("windowsChoiceList").Descendant().OfType<ListBoxItem>().Class(":pointerover"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, Brush.Parse("#FFF0FDF4"))
            }
        });

        // Selected-row colours. The foreground is set explicitly so selection never changes the
        // text colour.
        Styles.Add(new Style(x => x.OfType<ListBox>().Class("windowsChoiceList").Descendant().OfType<ListBoxItem>().Class(":selected"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, Brush.Parse("#FFEAFBF2")),
                new Setter(TemplatedControl.ForegroundProperty, Brush.Parse("#FF0B1224"))
            }
        });
    }

    /// <summary>
    /// Builds column 0 of the layout: the brand row, the mascot over its shadow ellipse, and a
    /// speech card bound to MascotMessage. It is static and takes the scope as a parameter, so
    /// registering MascotImage is its only link to the view.
    /// </summary>
    private static StackPanel CreateSidePanel(NameScope nameScope)
    {
        // TranslateTransform starts at a zero offset, so the image can be moved by changing X and
        // Y on this transform without replacing it.
        var mascotImage = new Image
        {
            Name = "MascotImage",
            Source = LoadBitmap("avares://WinFlow/Assets/Mascot/flow-idle.png"),
            Width = 122,
            Height = 122,
            Stretch = Stretch.Uniform,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            RenderTransform = new TranslateTransform(0, 0)
        };
        // Registered here because the image is nested in the returned panel, and the lookup by
        // name depends on this entry.
        nameScope.Register("MascotImage", mascotImage);

        // Sits in column 0, the fixed 170 column of the outer layout. Its children are spaced 14
        // apart vertically.
        return new StackPanel
        {
            [Grid.ColumnProperty] = 0,
            Spacing = 14,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Children =
            {
                new StackPanel
                {
                    // Horizontal brand row: a 28×28 rounded tile holding a 20×20 icon, then the
                    // product name.
                    Orientation = Orientation.Horizontal,
                    Spacing = 8,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Children =
                    {
                        new Border
                        {
                            // The 28 tile with a 1 border leaves 26 inside, which is enough for
                            // the 20 icon centred by Uniform stretch.
                            Width = 28,
                            Height = 28,
                            CornerRadius = new CornerRadius(7),
                            Background = Brush.Parse("#FFFFFFFF"),
                            BorderBrush = Brush.Parse("#FFD7E0EA"),
                            BorderThickness = new Thickness(1),
                            BoxShadow = BoxShadows.Parse("0 4 10 0 #10000000"),
                            Child = new Image
                            {
                                Source = LoadBitmap("avares://WinFlow/Assets/Brand/tools-svgrepo-com.png"),
                                Width = 20,
                                Height = 20,
                                Stretch = Stretch.Uniform
                            }
                        },
                        new TextBlock
                        {
                            Text = "WinFlow",
                            FontSize = 18,
                            FontWeight = FontWeight.SemiBold,
                            Foreground = Brush.Parse("#FF101828"),
                            VerticalAlignment = VerticalAlignment.Center
                        }
                    }
                },
                new Grid
                {
                    Width = 158,
                    Height = 148,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Children =
                    {
                        new Ellipse
                        {
                            // The ellipse comes before mascotImage in Children, so it is drawn
                            // first and the mascot appears above it. Bottom alignment places it
                            // under the 122-high mascot inside the 148-high grid.
                            Width = 112,
                            Height = 18,
                            VerticalAlignment = VerticalAlignment.Bottom,
                            Fill = Brush.Parse("#FFD9ECFA"),
                            Opacity = 0.82
                        },
                        mascotImage
                    }
                },
                new Border
                {
                    Background = Brush.Parse("#FFFFFFFF"),
                    BorderBrush = Brush.Parse("#FFE4E7EC"),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(8),
                    Padding = new Thickness(12, 10),
                    Width = 170,
                    MinHeight = 72,
                    Child = new TextBlock
                    {
                        [!TextBlock.TextProperty] = new Binding("MascotMessage"),
                        FontSize = 11.5,
                        Foreground = Brush.Parse("#FF475467"),
                        TextAlignment = TextAlignment.Center,
                        TextWrapping = TextWrapping.Wrap,
                        LineHeight = 16,
                        VerticalAlignment = VerticalAlignment.Center
                    }
                }
            }
        };
    }

    /// <summary>
    /// Builds column 2 of the layout as a five-row grid: header, system card, install card, warning
    /// card and start button, in rows 0 to 4. It registers OnlineDot in the scope it receives.
    /// Apart from that, every value comes from bindings, so this method holds no state.
    /// </summary>
    private static Grid CreateMainPanel(NameScope nameScope)
    {
        // The 7×7 dot is registered by name so it can be reached after construction. It starts
        // with a fixed fill.
        var onlineDot = new Ellipse
        {
            Name = "OnlineDot",
            Width = 7,
            Height = 7,
            Fill = Brush.Parse("#FF17B26A"),
            VerticalAlignment = VerticalAlignment.Center
        };
        // Without this registration, the OnlineDot property would return null.
        nameScope.Register("OnlineDot", onlineDot);

        // Row 0: the status line, then the headline and subheadline from StatusText, HeadlineText
        // and SubheadlineText.
        var header = new StackPanel
        {
            [Grid.RowProperty] = 0,
            Spacing = 8,
            Children =
            {
                new StackPanel
                {
                    // The dot and the status text share one horizontal row 7 apart. Both are
                    // vertically centred, so the 7-high dot lines up with the 12-point text.
                    Orientation = Orientation.Horizontal,
                    Spacing = 7,
                    Children =
                    {
                        onlineDot,
                        new TextBlock
                        {
                            [!TextBlock.TextProperty] = new Binding("StatusText"),
                            FontSize = 12,
                            FontWeight = FontWeight.SemiBold,
                            Foreground = Brush.Parse("#FF667085"),
                            VerticalAlignment = VerticalAlignment.Center
                        }
                    }
                },
                new TextBlock
                {
                    [!TextBlock.TextProperty] = new Binding("HeadlineText"),
                    FontSize = 30,
                    FontWeight = FontWeight.Bold,
                    Foreground = Brush.Parse("#FF0B1224"),
                    TextWrapping = TextWrapping.Wrap,
                    LineHeight = 35
                },
                new TextBlock
                {
                    [!TextBlock.TextProperty] = new Binding("SubheadlineText"),
                    FontSize = 14,
                    Foreground = Brush.Parse("#FF475467"),
                    TextWrapping = TextWrapping.Wrap,
                    LineHeight = 20
                }
            }
        };

        // Row 1 card with a 2×2 grid. System text fills the star column, badges take the Auto
        // column, and SystemSummary spans both columns in the second row.
        var systemCard = new Border
        {
            [Grid.RowProperty] = 1,
            Child = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                RowDefinitions = new RowDefinitions("Auto,Auto"),
                ColumnSpacing = 16,
                RowSpacing = 4,
                Children =
                {
                    new StackPanel
                    {
                        // The left column wraps its text, so long system names grow downward
                        // instead of pushing the badge column off the card.
                        [Grid.RowProperty] = 0,
                        [Grid.ColumnProperty] = 0,
                        Spacing = 6,
                        Children =
                        {
                            new TextBlock
                            {
                                // SystemLabel, SystemName and SystemDetails are separate bindings,
                                // so each line updates on its own.
                                [!TextBlock.TextProperty] = new Binding("SystemLabel"),
                                FontSize = 12,
                                FontWeight = FontWeight.SemiBold,
                                Foreground = Brush.Parse("#FF667085")
                            },
                            new TextBlock
                            {
                                [!TextBlock.TextProperty] = new Binding("SystemName"),
                                FontSize = 12,
                                Foreground = Brush.Parse("#FF475467"),
                                TextWrapping = TextWrapping.Wrap
                            },
                            new TextBlock
                            {
                                [!TextBlock.TextProperty] = new Binding("SystemDetails"),
                                FontSize = 12,
                                Foreground = Brush.Parse("#FF667085"),
                                TextWrapping = TextWrapping.Wrap
                            }
                        }
                    },
                    new StackPanel
                    {
                        [Grid.RowProperty] = 0,
                        [Grid.ColumnProperty] = 1,
                        Spacing = 6,
                        VerticalAlignment = VerticalAlignment.Center,
                        Children =
                        {
                            new Border
                            {
                                // Health badge with green colouring. Below it come the edition
                                // badge and a hint capped at 190 wide, which keeps the Auto column
                                // from taking the card's width.
                                Background = Brush.Parse("#FFF0FDF4"),
                                BorderBrush = Brush.Parse("#FFABEFC6"),
                                BorderThickness = new Thickness(1),
                                CornerRadius = new CornerRadius(8),
                                Padding = new Thickness(12, 8),
                                Child = new TextBlock
                                {
                                    [!TextBlock.TextProperty] = new Binding("HealthBadgeText"),
                                    FontSize = 13,
                                    FontWeight = FontWeight.SemiBold,
                                    Foreground = Brush.Parse("#FF087443")
                                }
                            },
                            new Border
                            {
                                Background = Brush.Parse("#FFEFF6FF"),
                                BorderBrush = Brush.Parse("#FFB2DDFF"),
                                BorderThickness = new Thickness(1),
                                CornerRadius = new CornerRadius(8),
                                Padding = new Thickness(12, 7),
                                Child = new TextBlock
                                {
                                    [!TextBlock.TextProperty] = new Binding("EditionBadgeText"),
                                    FontSize = 12,
                                    FontWeight = FontWeight.SemiBold,
                                    Foreground = Brush.Parse("#FF175CD3")
                                }
                            },
                            new TextBlock
                            {
                                [!TextBlock.TextProperty] = new Binding("BadgeHint"),
                                FontSize = 11,
                                Foreground = Brush.Parse("#FF475467"),
                                TextWrapping = TextWrapping.Wrap,
                                MaxWidth = 190
                            }
                        }
                    },
                    new TextBlock
                    {
                        [Grid.RowProperty] = 1,
                        [Grid.ColumnSpanProperty] = 2,
                        [!TextBlock.TextProperty] = new Binding("SystemSummary"),
                        FontSize = 12.5,
                        Foreground = Brush.Parse("#FF667085"),
                        TextWrapping = TextWrapping.Wrap
                    }
                }
            }
        };
        // Opts into the infoCard style from AddStyles for background, border, padding and shadow.
        systemCard.Classes.Add("infoCard");

        // The same ToggleInstallPickerCommand is bound to the picker's confirm button, so one
        // command both opens and closes the picker. Height 40 overrides the secondary style's 36.
        var changeInstallButton = new Button
        {
            [Grid.ColumnProperty] = 1,
            MinWidth = 128,
            Height = 40,
            VerticalAlignment = VerticalAlignment.Center,
            [!Button.CommandProperty] = new Binding("ToggleInstallPickerCommand"),
            [!ContentControl.ContentProperty] = new Binding("ChangeInstallText")
        };
        // Adds the secondaryBtn class, which brings the outline template and the hover styles.
        changeInstallButton.Classes.Add("secondaryBtn");

        // Row 2 card: install text on the left, and the change button in the Auto column on the
        // right, 18 apart.
        var installCard = new Border
        {
            [Grid.RowProperty] = 2,
            Child = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                ColumnSpacing = 18,
                Children =
                {
                    new StackPanel
                    {
                        // The title is 28 pt and wraps, so long install names add lines instead of
                        // being cut off.
                        [Grid.ColumnProperty] = 0,
                        Spacing = 7,
                        Children =
                        {
                            new TextBlock
                            {
                                // The install texts (InstallLabel, InstallTitle,
                                // InstallDescription, InstallHint) are bound again inside the
                                // picker overlay, so both views show the same values.
                                [!TextBlock.TextProperty] = new Binding("InstallLabel"),
                                FontSize = 12.5,
                                FontWeight = FontWeight.SemiBold,
                                Foreground = Brush.Parse("#FF087443"),
                                TextWrapping = TextWrapping.Wrap
                            },
                            new TextBlock
                            {
                                [!TextBlock.TextProperty] = new Binding("InstallTitle"),
                                FontSize = 28,
                                FontWeight = FontWeight.Bold,
                                Foreground = Brush.Parse("#FF0B1224"),
                                LineHeight = 32,
                                TextWrapping = TextWrapping.Wrap
                            },
                            new TextBlock
                            {
                                [!TextBlock.TextProperty] = new Binding("InstallDescription"),
                                FontSize = 13,
                                Foreground = Brush.Parse("#FF475467"),
                                TextWrapping = TextWrapping.Wrap,
                                LineHeight = 18
                            },
                            new Border
                            {
                                Background = Brush.Parse("#FFF8FAFC"),
                                BorderBrush = Brush.Parse("#FFE4E7EC"),
                                BorderThickness = new Thickness(1),
                                CornerRadius = new CornerRadius(8),
                                Padding = new Thickness(10, 7),
                                HorizontalAlignment = HorizontalAlignment.Left,
                                Child = new TextBlock
                                {
                                    [!TextBlock.TextProperty] = new Binding("InstallHint"),
                                    FontSize = 11.5,
                                    Foreground = Brush.Parse("#FF667085"),
                                    TextWrapping = TextWrapping.Wrap,
                                    MaxWidth = 330
                                }
                            }
                        }
                    },
                    changeInstallButton
                }
            }
        };
        // Adds the infoCard class, as on the system card.
        installCard.Classes.Add("infoCard");

        // Shown only while ShowWarningPrimaryAction is true. When it is hidden, the horizontal
        // stack closes up, so the secondary button moves left.
        var warningPrimaryButton = new Button
        {
            [!Visual.IsVisibleProperty] = new Binding("ShowWarningPrimaryAction"),
            HorizontalAlignment = HorizontalAlignment.Left,
            MinWidth = 176,
            [!Button.CommandProperty] = new Binding("WarningPrimaryCommand"),
            [!ContentControl.ContentProperty] = new Binding("WarningPrimaryText")
        };
        // Adds the outline style. Both warning actions share it, so neither competes with the
        // primary Start button.
        warningPrimaryButton.Classes.Add("secondaryBtn");

        // Shown only while ShowWarningSecondaryAction is true, with its own command and label,
        // independent of the primary warning action.
        var warningSecondaryButton = new Button
        {
            [!Visual.IsVisibleProperty] = new Binding("ShowWarningSecondaryAction"),
            HorizontalAlignment = HorizontalAlignment.Left,
            MinWidth = 190,
            [!Button.CommandProperty] = new Binding("WarningSecondaryCommand"),
            [!ContentControl.ContentProperty] = new Binding("WarningSecondaryText")
        };
        // Adds the outline style to the secondary warning action.
        warningSecondaryButton.Classes.Add("secondaryBtn");

        // Row 3: the whole card is hidden unless ShowWarning is true. The action buttons inside
        // also need their own flags, so a visible warning can show zero, one or two actions.
        var warningCard = new Border
        {
            [Grid.RowProperty] = 3,
            [!Visual.IsVisibleProperty] = new Binding("ShowWarning"),
            Background = Brush.Parse("#FFFFFAEB"),
            BorderBrush = Brush.Parse("#FFFEDF89"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(12, 10),
            Child = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*"),
                ColumnSpacing = 9,
                Children =
                {
                    CreateWarningIcon(20, 12),
                    new StackPanel
                    {
                        [Grid.ColumnProperty] = 1,
                        Spacing = 4,
                        Children =
                        {
                            new TextBlock
                            {
                                // Title and message use the same warm foreground as the card
                                // border, and only the message wraps.
                                [!TextBlock.TextProperty] = new Binding("WarningTitle"),
                                FontSize = 13,
                                FontWeight = FontWeight.SemiBold,
                                Foreground = Brush.Parse("#FF7A2E0E")
                            },
                            new TextBlock
                            {
                                [!TextBlock.TextProperty] = new Binding("WarningMessage"),
                                FontSize = 12.5,
                                Foreground = Brush.Parse("#FF7A2E0E"),
                                TextWrapping = TextWrapping.Wrap,
                                LineHeight = 18
                            },
                            new StackPanel
                            {
                                Orientation = Orientation.Horizontal,
                                Spacing = 8,
                                Margin = new Thickness(0, 4, 0, 0),
                                Children =
                                {
                                    warningPrimaryButton,
                                    warningSecondaryButton
                                }
                            }
                        }
                    }
                }
            }
        };

        // Row 4. The button follows StartCommand and is also disabled whenever CanStart is false,
        // and the :disabled primary styles then grey it out.
        var startButton = new Button
        {
            [Grid.RowProperty] = 4,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            [!Button.CommandProperty] = new Binding("StartCommand"),
            [!InputElement.IsEnabledProperty] = new Binding("CanStart"),
            [!ContentControl.ContentProperty] = new Binding("StartButtonText")
        };
        // The primary class gives the 52-high dark button. The Stretch alignment makes it fill the
        // panel width.
        startButton.Classes.Add("primaryBtn");

        // Column 2 of the outer layout takes the star width. MaxWidth 550 keeps lines readable
        // when that column is wide, and rows stay 10 apart.
        var panel = new Grid
        {
            [Grid.ColumnProperty] = 2,
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto,Auto"),
            RowSpacing = 10,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            MaxWidth = 550
        };
        // Rows come from each child's Grid.Row attached value, set when the child was built, so
        // the order of these Add calls matters only for drawing order.
        panel.Children.Add(header);
        panel.Children.Add(systemCard);
        panel.Children.Add(installCard);
        panel.Children.Add(warningCard);
        panel.Children.Add(startButton);
        return panel;
    }

    /// <summary>
    /// Builds the install-picker overlay. A semi-transparent backdrop, shown only while
    /// IsInstallPickerOpen is true, covers the whole root and holds a centred 480-wide card with
    /// the selectable list and a confirm button.
    /// </summary>
    private Border CreateInstallPicker()
    {
        // ItemsSource and SelectedItem are both bound, so choosing a row writes the item back to
        // SelectedInstallChoice through ListBox's two-way SelectedItem binding. MaxHeight 112
        // makes longer lists scroll inside the card.
        var choiceList = new ListBox
        {
            [!ItemsControl.ItemsSourceProperty] = new Binding("InstallChoices"),
            [!SelectingItemsControl.SelectedItemProperty] = new Binding("SelectedInstallChoice"),
            MaxHeight = 112,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            ItemTemplate = CreateTextTemplate(nameof(WindowsInstallChoice.DisplayName))
        };
        // Adds windowsChoiceList, which removes the list's own chrome and applies the row, hover
        // and selected styles from AddStyles.
        choiceList.Classes.Add("windowsChoiceList");

        // Confirming calls the same toggle command as the change button, which closes the picker.
        // The choice is already stored through the SelectedItem binding by then.
        var confirmChoiceButton = new Button
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            [!Button.CommandProperty] = new Binding("ToggleInstallPickerCommand"),
            [!ContentControl.ContentProperty] = new Binding("ConfirmInstallChoiceText")
        };
        // Gives the confirm button the primary look, so it stands out from the list above it.
        confirmChoiceButton.Classes.Add("primaryBtn");

        // Four Auto rows, 14 apart: the heading stack, the description, the hint box, and then the
        // list with the confirm button.
        var card = new Border
        {
            Width = 480,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Child = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto"),
                RowSpacing = 14,
                Children =
                {
                    new StackPanel
                    {
                        // Row 0 pairs InstallPickerLabel with InstallTitle, so the current
                        // choice's title is shown while another is being picked.
                        [Grid.RowProperty] = 0,
                        Spacing = 5,
                        Children =
                        {
                            new TextBlock
                            {
                                // Small muted label above the 24-pt title, smaller than the 28-pt
                                // title on the main card.
                                [!TextBlock.TextProperty] = new Binding("InstallPickerLabel"),
                                FontSize = 12.5,
                                FontWeight = FontWeight.SemiBold,
                                Foreground = Brush.Parse("#FF667085")
                            },
                            new TextBlock
                            {
                                [!TextBlock.TextProperty] = new Binding("InstallTitle"),
                                FontSize = 24,
                                FontWeight = FontWeight.Bold,
                                Foreground = Brush.Parse("#FF0B1224"),
                                LineHeight = 28,
                                TextWrapping = TextWrapping.Wrap
                            }
                        }
                    },
                    new TextBlock
                    {
                        [Grid.RowProperty] = 1,
                        [!TextBlock.TextProperty] = new Binding("InstallPickerDescription"),
                        FontSize = 13,
                        Foreground = Brush.Parse("#FF475467"),
                        TextWrapping = TextWrapping.Wrap,
                        LineHeight = 19
                    },
                    new Border
                    {
                        [Grid.RowProperty] = 2,
                        Background = Brush.Parse("#FFF8FAFC"),
                        BorderBrush = Brush.Parse("#FFE4E7EC"),
                        BorderThickness = new Thickness(1),
                        CornerRadius = new CornerRadius(8),
                        Padding = new Thickness(12, 10),
                        Child = new TextBlock
                        {
                            [!TextBlock.TextProperty] = new Binding("InstallHint"),
                            FontSize = 12,
                            Foreground = Brush.Parse("#FF667085"),
                            TextWrapping = TextWrapping.Wrap,
                            LineHeight = 17
                        }
                    },
                    new StackPanel
                    {
                        [Grid.RowProperty] = 3,
                        Spacing = 12,
                        Children =
                        {
                            new Border
                            {
                                // Bordered frame around the list with padding 4. It replaces the
                                // chrome the windowsChoiceList style strips off.
                                Background = Brush.Parse("#FFFFFFFF"),
                                BorderBrush = Brush.Parse("#FFD7E0EA"),
                                BorderThickness = new Thickness(1),
                                CornerRadius = new CornerRadius(8),
                                Padding = new Thickness(4),
                                Child = choiceList
                            },
                            confirmChoiceButton
                        }
                    }
                }
            }
        };
        // The infoCard style supplies padding and shadow. The width is set locally to 480.
        card.Classes.Add("infoCard");

        // The backdrop Border has a Background, so it takes pointer input over its whole area
        // while visible. It is added to the root after the main layout, so it is drawn on top and
        // blocks clicks to the controls underneath.
        return new Border
        {
            [!Visual.IsVisibleProperty] = new Binding("IsInstallPickerOpen"),
            Background = Brush.Parse("#8A0B1224"),
            Child = card
        };
    }

    /// <summary>
    /// Builds the confirmation overlay. Like the picker, it is a full-size backdrop shown while
    /// IsConfirmationOpen is true, holding a centred 520-wide dialog with a title, message, warning
    /// strip, and cancel and confirm buttons side by side. It is added last to the root, so it
    /// draws above the picker too.
    /// </summary>
    private static Border CreateConfirmation()
    {
        // Content is a TextBlock rather than a bound string, so this label can set its own font
        // size and trimming. CharacterEllipsis keeps a long label on one line. Height 44 overrides
        // the 36 from secondaryBtn.
        var cancelButton = new Button
        {
            [Grid.ColumnProperty] = 0,
            Height = 44,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            [!Button.CommandProperty] = new Binding("CancelConfirmationCommand"),
            Content = new TextBlock
            {
                [!TextBlock.TextProperty] = new Binding("CancelConfirmationText"),
                FontSize = 11.5,
                FontWeight = FontWeight.SemiBold,
                TextAlignment = TextAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis,
                VerticalAlignment = VerticalAlignment.Center
            }
        };
        // Cancel gets the outline style, so confirm is the stronger of the two actions.
        cancelButton.Classes.Add("secondaryBtn");

        // Column 2 of the "*,14,*" grid: both buttons get equal halves with a 14 gap. Height 44
        // overrides the primary style's 52, so the two buttons match.
        var confirmButton = new Button
        {
            [Grid.ColumnProperty] = 2,
            Height = 44,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            [!Button.CommandProperty] = new Binding("ConfirmCommand"),
            Content = new TextBlock
            {
                [!TextBlock.TextProperty] = new Binding("ConfirmButtonText"),
                FontSize = 12.5,
                FontWeight = FontWeight.SemiBold,
                TextAlignment = TextAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis,
                VerticalAlignment = VerticalAlignment.Center
            }
        };
        // Adds the primaryBtn class. Because ConfirmCommand is bound here, the disabled styles
        // apply if that command reports it cannot run.
        confirmButton.Classes.Add("primaryBtn");

        // Visible only while IsConfirmationOpen is true. The inner dialog draws its own border and
        // heavier shadow instead of using infoCard, and its warm border matches the warning strip
        // in row 1.
        return new Border
        {
            [!Visual.IsVisibleProperty] = new Binding("IsConfirmationOpen"),
            Background = Brush.Parse("#8A0B1224"),
            Child = new Border
            {
                Width = 520,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Background = Brush.Parse("#FFFFFFFF"),
                BorderBrush = Brush.Parse("#FFFEDF89"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(18, 16),
                BoxShadow = BoxShadows.Parse("0 20 50 0 #4D000000"),
                Child = new Grid
                {
                    RowDefinitions = new RowDefinitions("Auto,Auto,Auto"),
                    RowSpacing = 14,
                    Children =
                    {
                        new StackPanel
                        {
                            // Row 0 holds ConfirmationTitle and ConfirmationMessage, 6 apart. Both
                            // wrap within the 520 width less the 18 horizontal padding on each
                            // side.
                            [Grid.RowProperty] = 0,
                            Spacing = 6,
                            Children =
                            {
                                new TextBlock
                                {
                                    // The 24-pt title with LineHeight 28 matches the picker's
                                    // title sizing.
                                    [!TextBlock.TextProperty] = new Binding("ConfirmationTitle"),
                                    FontSize = 24,
                                    FontWeight = FontWeight.Bold,
                                    Foreground = Brush.Parse("#FF0B1224"),
                                    TextWrapping = TextWrapping.Wrap,
                                    LineHeight = 28
                                },
                                new TextBlock
                                {
                                    [!TextBlock.TextProperty] = new Binding("ConfirmationMessage"),
                                    FontSize = 13,
                                    Foreground = Brush.Parse("#FF475467"),
                                    TextWrapping = TextWrapping.Wrap,
                                    LineHeight = 19
                                }
                            }
                        },
                        new Border
                        {
                            [Grid.RowProperty] = 1,
                            Background = Brush.Parse("#FFFFFAEB"),
                            BorderBrush = Brush.Parse("#FFFEDF89"),
                            BorderThickness = new Thickness(1),
                            CornerRadius = new CornerRadius(8),
                            Padding = new Thickness(12, 10),
                            Child = new Grid
                            {
                                ColumnDefinitions = new ColumnDefinitions("Auto,*"),
                                ColumnSpacing = 9,
                                Children =
                                {
                                    CreateWarningIcon(22, 13),
                                    new TextBlock
                                    {
                                        [Grid.ColumnProperty] = 1,
                                        [!TextBlock.TextProperty] = new Binding("ConfirmationWarning"),
                                        FontSize = 12.5,
                                        Foreground = Brush.Parse("#FF7A2E0E"),
                                        TextWrapping = TextWrapping.Wrap,
                                        LineHeight = 18
                                    }
                                }
                            }
                        },
                        new Grid
                        {
                            [Grid.RowProperty] = 2,
                            ColumnDefinitions = new ColumnDefinitions("*,14,*"),
                            Children =
                            {
                                cancelButton,
                                confirmButton
                            }
                        }
                    }
                }
            }
        };
    }

    /// <summary>
    /// Returns a round badge with a bold "!" for column 0 of an "Auto,*" grid. CornerRadius is half
    /// the size, so it is a circle: size 20 gives radius 10, and size 22 gives radius 11. The
    /// callers pass (20, 12) for the warning card and (22, 13) for the dialog.
    /// </summary>
    private static Border CreateWarningIcon(double size, double fontSize)
    {
        // Top alignment keeps the icon beside the first line when the text next to it wraps to
        // several lines.
        return new Border
        {
            [Grid.ColumnProperty] = 0,
            Width = size,
            Height = size,
            CornerRadius = new CornerRadius(size / 2),
            Background = Brush.Parse("#FFF79009"),
            VerticalAlignment = VerticalAlignment.Top,
            Child = new TextBlock
            {
                Text = "!",
                FontSize = fontSize,
                FontWeight = FontWeight.Bold,
                Foreground = Brush.Parse("#FFFFFFFF"),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            }
        };
    }

    /// <summary>
    /// Loads a packaged image from an avares URI.
    /// </summary>
    private static Bitmap LoadBitmap(string uri)
    {
        // The using declaration disposes the asset stream when the method returns, after the
        // Bitmap constructor has read from it.
        using var stream = AssetLoader.Open(new Uri(uri));
        // The bitmap is created while the tree is built, so an asset that cannot be opened or
        // decoded raises an exception during construction, not when the image is drawn.
        return new Bitmap(stream);
    }
}
