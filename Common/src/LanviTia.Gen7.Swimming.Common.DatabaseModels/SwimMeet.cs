using System.Collections.ObjectModel;
using LanviTia.Gen7.Swimming.Common.BaseClasses;
using LanviTia.Gen7.Swimming.Common.Enums;

namespace LanviTia.Gen7.Swimming.Common.DatabaseModels
{
    /// <summary>A meet: its sessions, record tags and scoring.</summary>
    public class SwimMeet : ModelBase
    {
        private DateTime? _endDate;
        private GoverningBody _governingBody;
        private IList<int?> _individualPoints = new List<int?>();
        private bool _isArchived;
        private ObservableCollection<RecordTag> _recordTags = new();
        private IList<int?> _relayPoints = new List<int?>();
        private DateTime? _startDate;
        private string _title;

        public string Title { get => _title; set => SetProperty(ref _title, value); }

        public DateTime? StartDate { get => _startDate; set => SetProperty(ref _startDate, value); }

        public DateTime? EndDate { get => _endDate; set => SetProperty(ref _endDate, value); }

        public bool IsArchived { get => _isArchived; set => SetProperty(ref _isArchived, value); }

        public GoverningBody GoverningBody { get => _governingBody; set => SetProperty(ref _governingBody, value); }

        /// <summary>Points for 1st, 2nd, ... place in individual events (null: no points); an IList, so settings change tracking sees a new list.</summary>
        public IList<int?> IndividualPoints { get => _individualPoints; set => SetProperty(ref _individualPoints, value); }

        /// <summary>Points for 1st, 2nd, ... place in relays (null: no points).</summary>
        public IList<int?> RelayPoints { get => _relayPoints; set => SetProperty(ref _relayPoints, value); }

        public ObservableCollection<RecordTag> RecordTags { get => _recordTags; set => SetProperty(ref _recordTags, value); }

        public List<Session> Sessions { get; set; } = new();

        public override string ToString() => Title;
    }
}
