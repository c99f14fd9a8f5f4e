/*
 * Holds the team scores edited in a confirmation dialog: a home score and three guest scores, each
 * a nullable decimal so a team can be left without a value. The title comes from the TeamScores
 * resource.
 */
using LanviTia.Gen7.Swimming.WpfCommon.BaseClasses;
using Prism.Commands;
using Resources = LanviTia.Gen7.Swimming.Common.Properties.Resources;

namespace LanviTia.Gen7.Swimming.ClientWin32.MainModule.ViewModels
{
    public class SetTeamScoresViewModel : ConfirmationViewModelBindableBase
    {
        /// <summary>
        /// Null means no score has been entered for that team; decimal allows fractional scores
        /// such as 12.5.
        /// </summary>
        private decimal? _guest1Score;
        private decimal? _guest2Score;
        private decimal? _guest3Score;
        private decimal? _homeScore;

        public SetTeamScoresViewModel()
        {
            Title = Resources.TeamScores;
        }

        public decimal? Guest1Score
        {
            get { return _guest1Score; }
            set { SetProperty(ref _guest1Score, value); }
        }

        public decimal? Guest2Score
        {
            get { return _guest2Score; }
            set { SetProperty(ref _guest2Score, value); }
        }

        public decimal? Guest3Score
        {
            get { return _guest3Score; }
            set { SetProperty(ref _guest3Score, value); }
        }

        public decimal? HomeScore
        {
            get { return _homeScore; }
            set { SetProperty(ref _homeScore, value); }
        }
    }
}
