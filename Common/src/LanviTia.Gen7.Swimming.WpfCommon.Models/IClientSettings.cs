namespace LanviTia.Gen7.Swimming.WpfCommon.Models
{
    /// <summary>The client's own settings, as registered in the container.</summary>
    public interface IClientSettings
    {
        /// <summary>The address to connect to (null: discover the timer).</summary>
        string TimerAddress { get; }
    }
}
