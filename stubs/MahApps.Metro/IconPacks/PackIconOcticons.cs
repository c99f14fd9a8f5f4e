// Replacement for the unserved MahApps.Metro icon packs: the Octicons pack's icon element and the kinds the client uses.
namespace MahApps.Metro.IconPacks
{
    public enum PackIconOcticonsKind
    {
        Download
    }

    public class PackIconOcticons : PackIconControlBase<PackIconOcticonsKind>
    {
    }
}
