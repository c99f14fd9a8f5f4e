/*
 * Returns the unexpired feature with the latest expiration whose name contains the requested text,
 * ignoring case, or null when none matches or the collection is null.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using LanviTia.Gen7.Swimming.Common.OtherModels;

#endregion

namespace LanviTia.Gen7.Swimming.ClientWin32.Services;

public static class LicensingServiceExtensions
{
    public static LicensedFeature? FindFeature(this IEnumerable<LicensedFeature>? featureCollection,
        string requestedFeature)
    {
        if (featureCollection == null)
        {
            return null;
        }

        // Sorting before filtering makes the first match the latest-expiring one: with "Scoring"
        // features expiring tomorrow and next year, the next-year entry wins.
        return featureCollection
            .OrderByDescending(x => x.Expiration)
            .Where(lf => lf.Expiration > DateTimeOffset.Now)
            .FirstOrDefault(t => t.Name.Contains(requestedFeature, StringComparison.OrdinalIgnoreCase));
    }
}
