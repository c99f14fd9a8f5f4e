/*
 * Offers a lane a choice of race distances, each shorter than its current one, and records the
 * pick. A caller sets Lane, PoolLength, PoolUnit and OriginalDistance, then calls
 * UpdateAvailableDistances. That call fills Distances, sets Title and Units, and sizes the list
 * through DistancesHeight. SetDistanceCommand, bound to a chosen entry, stores it in Distance and
 * calls Ok.
 */
using System.Collections.ObjectModel;
using LanviTia.CommonData.Enums;
using LanviTia.CommonData.Helpers;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Properties;
using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;
using LanviTia.WpfHelpers.BaseClasses;
using Prism.Commands;

namespace LanviTia.Gen7.Swimming.ClientWin32.MainModule.ViewModels
{
    public class ChangeLaneRaceDistanceViewModel : ConfirmationViewModelBase, IChangeLaneRaceDistanceViewModel
    {
        public ChangeLaneRaceDistanceViewModel()
        {
            Distances = new ObservableCollection<int>();
        }


        #region Public Properties

        public int Distance { get; set; }


        public ObservableCollection<int> Distances
        {
            get { return _distances; }
            set { SetProperty(ref _distances, value); }
        }

        public int DistancesHeight
        {
            get { return _distancesHeight; }
            set { SetProperty(ref _distancesHeight, value); }
        }


        public Lane Lane { get; set; }


        public int OriginalDistance { get; set; }

        public int PoolLength { get; set; }

        public PoolUnit PoolUnit { get; set; }


        public DelegateCommand<int?> SetDistanceCommand
        {
            get { return _setDistanceCommand ?? (_setDistanceCommand = new DelegateCommand<int?>(SetDistance)); }
        }

        public string Units
        {
            get { return _units; }
            set { SetProperty(ref _units, value); }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Appends to Distances without clearing it, so each call adds the entries again. Lane must
        /// be set before the call, because Title reads Lane.LaneNumber.
        /// </summary>
        public void UpdateAvailableDistances()
        {
            Title = string.Format(Resources.SetDistanceForLane, Lane.LaneNumber);

            Units = UnitAbbreviator.Shorten(PoolUnit);

            var isMeters = PoolUnit == PoolUnit.Meters;

            // 25 is offered only for pools of 25 units or shorter, whatever OriginalDistance is.
            if (PoolLength <= 25)
                Distances.Add(25);

            // Each check is strict, so the original distance itself is never listed.
            if (OriginalDistance > 50)
                Distances.Add(50);

            if (OriginalDistance > 100)
                Distances.Add(100);

            if (OriginalDistance > 200)
                Distances.Add(200);

            // Yards use 500, 1000 and 1650 where meters use 400, 800 and 1500. For 400 m the list
            // is 50, 100 and 200, and 25 is added when the pool is 25 m or shorter.
            if (OriginalDistance > (isMeters ? 400 : 500))
                Distances.Add(isMeters ? 400 : 500);

            if (OriginalDistance > (isMeters ? 800 : 1000))
                Distances.Add(isMeters ? 800 : 1000);

            if (OriginalDistance > (isMeters ? 1500 : 1650))
                Distances.Add(isMeters ? 1500 : 1650);

            // Allows 46 per entry, so four entries give 184.
            DistancesHeight = Distances.Count * 46;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// A null parameter is ignored, which leaves Distance unchanged and the dialog open.
        /// </summary>
        private void SetDistance(int? parameter)
        {
            if (parameter == null) return;

            Distance = parameter.Value;

            Ok();
        }

        #endregion Private Methods

        #region Private Fields

        private ObservableCollection<int> _distances;

        private int _distancesHeight;

        private DelegateCommand<int?> _setDistanceCommand;
        private string _units;

        #endregion Private Fields

        #region IChangeLaneRaceDistanceViewModel Implementation

        /// <summary>
        /// Forwards the interface property to the base class's Confirmed.
        /// </summary>
        bool IChangeLaneRaceDistanceViewModel.Confirmed
        {
            get => Confirmed;
            set => Confirmed = value;
        }

        #endregion
    }
}
