namespace LanviTia.Gen7.Swimming.ClientWin32.ClientCommands
{
    /// <summary>The client's options from the configuration section "ClientOptions" (appsettings.json or the command line).</summary>
    public class ClientOptions
    {
        /// <summary>Leaves the version out of the window title and shows a fixed clock (for screenshots).</summary>
        public bool HideVersionInTitle { get; set; }
    }
}
