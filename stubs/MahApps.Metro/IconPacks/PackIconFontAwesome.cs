// Replacement for the unserved MahApps.Metro icon packs: the FontAwesome pack's icon element and the kinds the client uses.
namespace MahApps.Metro.IconPacks
{
    public enum PackIconFontAwesomeKind
    {
        SlidersSolid
    }

    public class PackIconFontAwesome : PackIconControlBase<PackIconFontAwesomeKind>
    {
    }
}
