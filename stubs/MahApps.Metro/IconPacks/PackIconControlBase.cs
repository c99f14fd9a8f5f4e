// Replacement for the unserved MahApps.Metro icon packs: an icon element with a Kind; the glyph is a blank placeholder.
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.IconPacks
{
    public abstract class PackIconControlBase<TKind> : Control where TKind : struct, Enum
    {
        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
            nameof(Kind), typeof(TKind), typeof(PackIconControlBase<TKind>), new PropertyMetadata(default(TKind)));

        /// <summary>Which icon this is. The stand-in draws no glyph; the element keeps its size.</summary>
        public TKind Kind
        {
            get => (TKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }
    }
}
