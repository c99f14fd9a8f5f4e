/*
 * Edits a scoring table. ScoreThrough sets how many places earn points, and SetScoreThroughCommand
 * rebuilds PlacePoints as one ScoreLine for each place from 1 to ScoreThrough. Each ScoreLine
 * carries its place and optional individual and relay points, with change notification through
 * SetProperty.
 */
using System.Collections.ObjectModel;
using LanviTia.Gen7.Swimming.Common.BaseClasses;
using LanviTia.Gen7.Swimming.Common.Properties;
using LanviTia.WpfHelpers.BaseClasses;
using Prism.Commands;

namespace LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.ViewModels;

public class EditScoringViewModel : ConfirmationViewModelBase
{
	#region Constructors
        private ObservableCollection<ScoreLine> _placePoints;
        private int _scoreThrough;
        private DelegateCommand _setScoreThroughCommand;

        public EditScoringViewModel()
    {
        Title = Resources.EditScoring;
    }

    #endregion Constructors
    #region Properties

    public ObservableCollection<ScoreLine> PlacePoints
    {
        // The collection is created on first read, so after it is set to null the next read
        // returns a new empty collection.
        get => _placePoints ?? (_placePoints = new());
        set => SetProperty(ref _placePoints, value);
    }

    public int ScoreThrough
    {
        get => _scoreThrough;
        set => SetProperty(ref _scoreThrough, value);
    }

    public DelegateCommand SetScoreThroughCommand => _setScoreThroughCommand ?? (_setScoreThroughCommand = new(SetScoreThrough));
    #endregion Properties

    #region Methods

    /// <summary>
    /// The list is cleared and rebuilt, so any points entered before are lost. ScoreThrough 3 gives
    /// places 1, 2 and 3, and zero or a negative value leaves the list empty.
    /// </summary>
    private void SetScoreThrough()
	{
        PlacePoints.Clear();

        for (var i = 1; i <= ScoreThrough; i++)
			PlacePoints.Add(new()
            {
                Place = i
            });
	}

    #endregion Methods
}

public class ScoreLine : ModelBase
{
	#region Properties
            private int? _individualPoints;
            private int _place;
            private int? _relayPoints;

            /// <summary>
            /// Null means no individual points have been entered for this place.
            /// </summary>
            public int? IndividualPoints
	{
        get => _individualPoints;
        set => SetProperty(ref _individualPoints, value);
	}

	public int Place
	{
        get => _place;
        set => SetProperty(ref _place, value);
	}

	public int? RelayPoints
	{
        get => _relayPoints;
        set => SetProperty(ref _relayPoints, value);
    }
        #endregion Properties
}
