// Replacement for the unserved MahApps.Metro icon packs: the Modern pack's icon element and the kinds the client uses.
namespace MahApps.Metro.IconPacks
{
    public enum PackIconModernKind
    {
        LampDesk,
        Printer
    }

    public class PackIconModern : PackIconControlBase<PackIconModernKind>
    {
    }
}
