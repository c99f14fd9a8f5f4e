using System.Reflection;

namespace LanviTia.Gen7.Swimming.ClientWin32.Services
{
    /// <summary>The client program's version and its machine-wide data folder.</summary>
    public static class SwimmingConstants
    {
        /// <summary>The running program's version: major, minor and patch (the assembly version's build number).</summary>
        public static ProgramVersion Version { get; } = ProgramVersion.Of(Assembly.GetEntryAssembly());

        /// <summary>The version as shown to the user, e.g. "7.2.5".</summary>
        public static string FormattedVersion => $"{Version.MajorVersion}.{Version.MinorVersion}.{Version.PatchVersion}";

        /// <summary>The program's data shared by all users of this computer (e.g. its Updates folder with firmware packages).</summary>
        public static string ProgramDataDirectory => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "LanviTia", "Gen7Swimming");
    }

    /// <summary>A program version in its three parts.</summary>
    public sealed record ProgramVersion(int MajorVersion, int MinorVersion, int PatchVersion)
    {
        public static ProgramVersion Of(Assembly assembly)
        {
            var version = assembly?.GetName().Version ?? new Version(0, 0, 0);
            return new ProgramVersion(version.Major, version.Minor, Math.Max(0, version.Build));
        }
    }
}
