// Replacement for the licence server's client (plain stand-in): one licensed item as the server names its fields.
namespace LanviTia.TenDukeClients.Models
{
    public class LicensedItem
    {
        public string name { get; set; }

        public string displayName { get; set; }

        public int licensedItemCount { get; set; }

        public DateTimeOffset? validUntil { get; set; }
    }
}
