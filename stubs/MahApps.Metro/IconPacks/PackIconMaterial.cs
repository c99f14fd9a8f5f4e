// Replacement for the unserved MahApps.Metro icon packs: the Material pack's icon element and the kinds the client uses.
namespace MahApps.Metro.IconPacks
{
    public enum PackIconMaterialKind
    {
        Timer
    }

    public class PackIconMaterial : PackIconControlBase<PackIconMaterialKind>
    {
    }
}
