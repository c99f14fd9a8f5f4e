using LanviTia.WpfHelpers.BaseClasses;

namespace LanviTia.Gen7.Swimming.ClientWin32.DiagnosticsModule.Models
{
    /// <summary>The outcome of a speed light segment test: the lanes whose lights answered, failed or were not found.</summary>
    public class SpeedlightTestResultsViewModel : ConfirmationViewModelBase
    {
        private List<int> _badLanes = new();
        private List<int> _goodLanes = new();
        private List<int> _missingLanes = new();

        public SpeedlightTestResultsViewModel()
        {
            CanEscape = true;
            UpdateTitle();
        }

        public List<int> GoodLanes
        {
            get => _goodLanes;
            set => SetProperty(ref _goodLanes, value ?? new List<int>(), UpdateTitle);
        }

        public List<int> BadLanes
        {
            get => _badLanes;
            set => SetProperty(ref _badLanes, value ?? new List<int>(), UpdateTitle);
        }

        public List<int> MissingLanes
        {
            get => _missingLanes;
            set => SetProperty(ref _missingLanes, value ?? new List<int>(), UpdateTitle);
        }

        /// <summary>The title sums the results up, e.g. "Speed lights - good: 1, 2; bad: 3; missing: none".</summary>
        private void UpdateTitle()
        {
            static string Lanes(List<int> lanes) => lanes.Count == 0 ? "none" : string.Join(", ", lanes.OrderBy(l => l));
            Title = $"Speed lights - good: {Lanes(GoodLanes)}; bad: {Lanes(BadLanes)}; missing: {Lanes(MissingLanes)}";
        }
    }
}
