using System.Collections.ObjectModel;
using LanviTia.Gen7.Swimming.Common.OtherModels;

namespace LanviTia.Gen7.Swimming.WpfCommon.Helpers
{
    /// <summary>The features a timer is licensed for; stored on the timer as JSON. No features: nothing licensed.</summary>
    public class License
    {
        public ObservableCollection<LicensedFeature> FeatureCollection { get; set; } = new();
    }
}
