using LanviTia.Gen7.Swimming.Common.Enums;

namespace LanviTia.Gen7.Swimming.Common
{
    /// <summary>What a timer reports about itself when a client connects.</summary>
    public record ServerInfo
    {
        public BackplaneType BackplaneType { get; set; }
        public string SerialNumber { get; set; }
    }
}
