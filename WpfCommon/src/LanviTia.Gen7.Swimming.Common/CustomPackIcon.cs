using LanviTia.CommonData.Enums;
using MahApps.Metro.IconPacks;

namespace LanviTia.Gen7.Swimming.Common
{
    /// <summary>An icon element for the program's own icons (e.g. a settings page's tab icon).</summary>
    public class CustomPackIcon : PackIconControlBase<CustomPackIconKind>
    {
    }
}
