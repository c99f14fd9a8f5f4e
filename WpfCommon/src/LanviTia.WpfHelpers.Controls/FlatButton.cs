using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LanviTia.WpfHelpers.Controls
{
    /// <summary>
    /// A button without 3D chrome: its background and border only, slightly transparent while pressed or disabled.
    /// </summary>
    public class FlatButton : Button
    {
        static FlatButton()
        {
            // Its own style key keeps the theme's Button style (and its chrome template) away.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FlatButton), new FrameworkPropertyMetadata(typeof(FlatButton)));
            HorizontalContentAlignmentProperty.OverrideMetadata(typeof(FlatButton), new FrameworkPropertyMetadata(HorizontalAlignment.Center));
            VerticalContentAlignmentProperty.OverrideMetadata(typeof(FlatButton), new FrameworkPropertyMetadata(VerticalAlignment.Center));
            BackgroundProperty.OverrideMetadata(typeof(FlatButton), new FrameworkPropertyMetadata(Brushes.Transparent));
            BorderThicknessProperty.OverrideMetadata(typeof(FlatButton), new FrameworkPropertyMetadata(new Thickness(0)));

            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(BorderBrushProperty));
            border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(BorderThicknessProperty));
            border.SetValue(Border.PaddingProperty, new TemplateBindingExtension(PaddingProperty));
            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetValue(HorizontalAlignmentProperty, new TemplateBindingExtension(HorizontalContentAlignmentProperty));
            content.SetValue(VerticalAlignmentProperty, new TemplateBindingExtension(VerticalContentAlignmentProperty));
            border.AppendChild(content);

            var template = new ControlTemplate(typeof(FlatButton)) { VisualTree = border };
            template.Triggers.Add(new Trigger { Property = IsPressedProperty, Value = true, Setters = { new Setter(OpacityProperty, 0.7) } });
            template.Triggers.Add(new Trigger { Property = IsEnabledProperty, Value = false, Setters = { new Setter(OpacityProperty, 0.4) } });
            TemplateProperty.OverrideMetadata(typeof(FlatButton), new FrameworkPropertyMetadata(template));
        }
    }
}
