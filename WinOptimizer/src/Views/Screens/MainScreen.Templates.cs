/*
 * Builds Avalonia templates in code instead of markup: two button templates and a text item
 * template. Both button templates wrap a shared content presenter in a named border, and forward
 * the templated control's own properties with template bindings. The primary template forwards
 * only background and corner radius. The secondary template also forwards border brush and
 * thickness. The text template shows one bound property of each item in a bold, trimmed TextBlock.
 */
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace WinOptimizer.Views.Screens;

public partial class MainScreen : UserControl
{
    private static IControlTemplate CreatePrimaryButtonTemplate()
    {
        // The lambda runs once for each control that applies the template, so every control gets
        // its own border and presenter.
        return new FuncControlTemplate<ContentControl>((control, scope) =>
        {
            var border = new Border { Name = "PART_PrimaryBorder" };
            // Registering the name in the template scope makes the border findable by that name
            // from the templated control.
            scope.Register("PART_PrimaryBorder", border);
            border.Bind(Border.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty), BindingPriority.Template);
            border.Bind(Border.CornerRadiusProperty, new TemplateBinding(TemplatedControl.CornerRadiusProperty), BindingPriority.Template);
            border.Child = CreateContentPresenter();
            return border;
        });
    }

    private static IControlTemplate CreateSecondaryButtonTemplate()
    {
        return new FuncControlTemplate<ContentControl>((control, scope) =>
        {
            var border = new Border { Name = "PART_SecondaryBorder" };
            scope.Register("PART_SecondaryBorder", border);
            border.Bind(Border.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty), BindingPriority.Template);
            // These two extra bindings let the secondary button's outline come from its own
            // BorderBrush and BorderThickness.
            border.Bind(Border.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty), BindingPriority.Template);
            border.Bind(Border.BorderThicknessProperty, new TemplateBinding(TemplatedControl.BorderThicknessProperty), BindingPriority.Template);
            border.Bind(Border.CornerRadiusProperty, new TemplateBinding(TemplatedControl.CornerRadiusProperty), BindingPriority.Template);
            border.Child = CreateContentPresenter();
            return border;
        });
    }

    /// <summary>
    /// A new presenter is built on each call because one visual can belong to only one parent.
    /// </summary>
    private static ContentPresenter CreateContentPresenter()
    {
        var presenter = new ContentPresenter();
        presenter.Bind(ContentPresenter.ContentProperty, new TemplateBinding(ContentControl.ContentProperty), BindingPriority.Template);
        presenter.Bind(ContentPresenter.ContentTemplateProperty, new TemplateBinding(ContentControl.ContentTemplateProperty), BindingPriority.Template);
        // The button's content alignment becomes the presenter's own alignment inside the border.
        presenter.Bind(Layoutable.HorizontalAlignmentProperty, new TemplateBinding(ContentControl.HorizontalContentAlignmentProperty), BindingPriority.Template);
        presenter.Bind(Layoutable.VerticalAlignmentProperty, new TemplateBinding(ContentControl.VerticalContentAlignmentProperty), BindingPriority.Template);
        presenter.Bind(TextBlock.ForegroundProperty, new TemplateBinding(TemplatedControl.ForegroundProperty), BindingPriority.Template);
        return presenter;
    }

    /// <summary>
    /// textPath is resolved against each item; for example, "Name" shows the item's Name property.
    /// </summary>
    private static IDataTemplate CreateTextTemplate(string textPath)
    {
        return new FuncDataTemplate<object>((item, scope) =>
        {
            var text = new TextBlock
            {
                FontSize = 13.5,
                FontWeight = FontWeight.SemiBold,
                Foreground = new ImmutableSolidColorBrush(0xFF0B1224),
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            text.Bind(TextBlock.TextProperty, new Binding(textPath));
            return text;
        });
    }
}
