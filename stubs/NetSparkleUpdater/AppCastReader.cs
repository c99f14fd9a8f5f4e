// Replacement for the unserved NetSparkleUpdater library: reads the items of a Sparkle-style RSS app cast.
using System.Xml.Linq;

namespace NetSparkleUpdater
{
    /// <summary>
    /// Each RSS item gives a release: its enclosure's url and its version from the
    /// enclosure's sparkle:version attribute or the item's sparkle:version element. Items for another
    /// operating system (sparkle:os other than Windows) and items without a readable version are left out.
    /// </summary>
    internal static class AppCastReader
    {
        public static List<(AppCastItem Item, Version Version)> Read(string appCast)
        {
            var items = new List<(AppCastItem, Version)>();
            foreach (var element in XDocument.Parse(appCast).Descendants().Where(e => e.Name.LocalName == "item"))
            {
                var enclosure = Child(element, "enclosure");
                var os = Attribute(enclosure, "os") ?? Child(element, "os")?.Value;
                if (os != null && !os.StartsWith("win", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                var versionText = Attribute(enclosure, "version") ?? Child(element, "version")?.Value;
                var version = ParseVersion(versionText);
                if (version == null)
                {
                    continue;
                }

                items.Add((new AppCastItem
                {
                    Version = versionText.Trim(),
                    DownloadLink = Attribute(enclosure, "url")
                }, version));
            }

            return items;
        }

        /// <summary>"7.2.5", "7.2" or "7.2.5-beta" as a four-part version (missing parts 0); null if unreadable.</summary>
        public static Version ParseVersion(string text)
        {
            var core = text?.Trim().Split('-', '+')[0];
            return System.Version.TryParse(core, out var version) ? Normalize(version) : null;
        }

        public static Version Normalize(Version version)
        {
            return new Version(version.Major, version.Minor, Math.Max(version.Build, 0), Math.Max(version.Revision, 0));
        }

        private static XElement Child(XElement element, string localName)
        {
            return element?.Elements().FirstOrDefault(e => e.Name.LocalName == localName);
        }

        private static string Attribute(XElement element, string localName)
        {
            return element?.Attributes().FirstOrDefault(a => a.Name.LocalName == localName)?.Value;
        }
    }
}
