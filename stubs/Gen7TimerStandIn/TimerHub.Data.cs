// Stand-in for the timer's hardware side: the timer hub's meet data operations (meets down to splits, teams, athletes, results).
using System.Collections.ObjectModel;
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.BaseClasses;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.Gen7.Swimming.Common.Extensions;
using LanviTia.Gen7.Swimming.Common.Helpers;
using LanviTia.Gen7.Swimming.Common.PubSubEvents;
using LanviTia.Gen7.Swimming.Common.Settings;
using Microsoft.AspNetCore.SignalR;

namespace LanviTia.Gen7.Swimming.TimerStandIn
{
    public partial class TimerHub
    {
        #region Meets, sessions, events, heats

        public List<SwimMeet> GetAllSwimMeetsAsync() => Locked(() => _store.Meets.Select(m => _store.Copy(m)).ToList());

        public SwimMeet GetSwimMeetAsync(int swimMeetId, string[] includes) => Locked(() => _store.Copy(_store.FindMeet(swimMeetId), includes));

        public Session GetSessionAsync(int sessionId, string[] includes) => Locked(() => _store.Copy(_store.FindSession(sessionId), includes));

        public SwimEvent GetSwimEventAsync(int swimEventId, string[] includes) => Locked(() => _store.Copy(_store.FindEvent(swimEventId), includes));

        public List<SwimEvent> GetSwimEventsForSessionAsync(int sessionId, string[] includes) => Locked(() =>
            (_store.FindSession(sessionId)?.Events ?? new()).OrderBy(e => e.Order).Select(e => _store.Copy(e, includes)).ToList());

        public SwimHeat GetSwimHeatAsync(int swimHeatId, string[] includes) => Locked(() => _store.Copy(_store.FindHeat(swimHeatId), includes));

        public List<SwimHeat> GetSwimHeatsForEventAsync(int swimEventId, string[] includes) => Locked(() =>
            (_store.FindEvent(swimEventId)?.Heats ?? new()).OrderBy(h => h.HeatNumber).Select(h => _store.Copy(h, includes)).ToList());

        public void SetSwimMeetArchiveAsync(int swimMeetId, bool isArchived) => Change(() => _store.FindMeet(swimMeetId)?.IsArchived = isArchived);

        /// <summary>Adds the meet (id 0, with whatever sessions it brings) or updates its own details.</summary>
        public void UpdateSwimMeetAsync(UpdateSwimMeetInfo info) => Change(() =>
        {
            var meet = _store.FindMeet(info.SwimMeet.Id);
            if (meet == null)
            {
                info.SwimMeet.Id = 0;
                _store.AssignIds(info.SwimMeet);
                _store.Meets.Add(info.SwimMeet);
                return;
            }

            meet.Title = info.SwimMeet.Title;
            meet.StartDate = info.SwimMeet.StartDate;
            meet.EndDate = info.SwimMeet.EndDate;
            meet.GoverningBody = info.SwimMeet.GoverningBody;
            meet.IsArchived = info.SwimMeet.IsArchived;
            meet.IndividualPoints = info.SwimMeet.IndividualPoints;
            meet.RelayPoints = info.SwimMeet.RelayPoints;
        });

        /// <summary>Adds the session to its meet (id 0) or updates its own details.</summary>
        public void UpdateSessionAsync(UpdateSessionInfo info) => Change(() =>
        {
            var update = info.Session;
            var session = _store.FindSession(update.Id);
            if (session == null)
            {
                var meet = _store.FindMeet(update.SwimMeetId) ?? _store.FindMeet(update.SwimMeet?.Id ?? 0)
                    ?? throw new HubException($"No meet {update.SwimMeetId} for the session.");
                update.Id = 0;
                update.SwimMeetId = meet.Id;
                update.SwimMeet = null;
                _store.AssignIds(update);
                meet.Sessions.Add(update);
                return;
            }

            session.SessionNumber = update.SessionNumber;
            session.StartTime = update.StartTime;
            session.Tag = update.Tag;
        });

        public async Task UpdateSessionSettingsAsync(UpdateSessionSettingsInfo info)
        {
            Change(() =>
            {
                info.Settings.Id = info.SessionId;
                _store.FindSession(info.SessionId)?.Settings = info.Settings;
            });
            await Clients.All.SendAsync(nameof(SessionSettingsChangedEvent), new SessionSettingsChangedEventInfo(info.CourseId, info.SessionId));
        }

        public void SetBackstrokeStartReactionAsync(SetBackstrokeStartReactionInfo info) =>
            Change(() => _store.FindSession(info.SessionId)?.Settings.DisableStartReactionForBackstroke = !info.IsBackstrokeStartReactionEnabled);

        public void UpdateRecordTagsAsync(UpdateRecordTagsInfo info) => Change(() =>
        {
            var meet = _store.FindMeet(info.SwimMeetId);
            if (meet != null)
            {
                meet.RecordTags = new ObservableCollection<RecordTag>(info.RecordTags);
                _store.AssignIds(meet);
            }
        });

        /// <summary>
        /// Replaces a session's event sequence in three stages: clear, the events in chunks (new ones get ids and a
        /// first heat, known ones their new details and place), finalize (events not sent are dropped).
        /// </summary>
        public async Task UpdateEventsSequenceForSessionAsync(UpdateEventsSequenceForSessionInfo info)
        {
            Change(() =>
            {
                var session = _store.FindSession(info.SessionId) ?? throw new HubException($"No session {info.SessionId}.");
                var received = _store.HardwareState.TryGetValue(SequenceKey(info.SessionId), out var list) ? (List<int>)list : new List<int>();
                switch (info.Stage)
                {
                    case EventSequenceUpdateStage.ClearExistingSequences:
                        received.Clear();
                        break;
                    case EventSequenceUpdateStage.UpdateSequences:
                        foreach (var update in info.Events)
                        {
                            var known = session.Events.FirstOrDefault(e => e.Id == update.Id && e.Id != 0);
                            update.SessionId = session.Id;
                            update.Heats = known?.Heats ?? update.Heats;
                            update.Heats.ForEach(h => Shape(h, update));
                            if (update.Heats.Count == 0)
                            {
                                update.Heats.Add(NewHeat(update, 1, session.Settings.LanesInPool));
                            }

                            update.Id = known?.Id ?? 0;
                            _store.AssignIds(update);
                            session.Events.Remove(known);
                            session.Events.Add(update);
                            received.Add(update.Id);
                        }

                        break;
                    case EventSequenceUpdateStage.FinalizePhasingIndexes:
                        session.Events.RemoveAll(e => !received.Contains(e.Id));
                        break;
                }

                _store.HardwareState[SequenceKey(info.SessionId)] = received;
            });

            if (info.Stage == EventSequenceUpdateStage.FinalizePhasingIndexes)
            {
                await Clients.All.SendAsync(nameof(EventSequenceUpdatedEvent), new EventSequenceUpdatedEventInfo { FromMm = false });
            }
        }

        #endregion

        #region Teams and athletes

        public List<Team> GetTeamsForMeetAsync(int swimMeetId, string[] includes) =>
            Locked(() => _store.Teams.Where(t => t.SwimMeetId == swimMeetId).Select(t => _store.Copy(t, includes)).ToList());

        public List<Athlete> GetAthletesForTeamAsync(int teamId) => Locked(() => _store.Copy(_store.FindTeam(teamId)?.Athletes ?? new()));

        public void AddTeamAsync(Team team, int swimMeetId) => Change(() =>
        {
            team.Id = 0;
            team.SwimMeetId = swimMeetId;
            _store.AssignIds(team);
            _store.Teams.Add(team);
        });

        public void UpdateTeamAsync(Team team) => Change(() =>
        {
            var known = _store.FindTeam(team.Id);
            if (known != null)
            {
                known.FullName = team.FullName;
                known.Abbreviation = team.Abbreviation;
            }
        });

        public void RemoveTeamAsync(int teamId) => Change(() => _store.Teams.RemoveAll(t => t.Id == teamId));

        public void AddAthleteAsync(Athlete athlete, int teamId) => Change(() =>
        {
            var team = _store.FindTeam(teamId) ?? throw new HubException($"No team {teamId}.");
            athlete.Id = 0;
            team.Athletes.Add(athlete);
            _store.AssignIds(team);
        });

        public void UpdateAthleteAsync(Athlete athlete) => Change(() =>
        {
            var known = _store.Teams.SelectMany(t => t.Athletes).FirstOrDefault(a => a.Id == athlete.Id);
            if (known != null)
            {
                known.FamilyName = athlete.FamilyName;
                known.GivenName = athlete.GivenName;
                known.Gender = athlete.Gender;
            }
        });

        public void RemoveAthleteAsync(int athleteId) => Change(() => _store.Teams.ForEach(t => t.Athletes.RemoveAll(a => a.Id == athleteId)));

        #endregion

        #region Saved race edits

        public Task UpdateRaceLaneTimeAsync(UpdateRaceLaneTimeInfo info) => ChangeLane(info.SwimHeatId, info.LaneId, lane =>
        {
            switch (info.TimingEventType)
            {
                case TimingEventType.BackupFinish: lane.BackupATime = info.Time; break;
                case TimingEventType.BackupFinish2: lane.BackupBTime = info.Time; break;
                case TimingEventType.BackupFinish3: lane.BackupCTime = info.Time; break;
                case TimingEventType.StartReaction: lane.StartReaction = info.Time; break;
                default: lane.OfficialFinishTime = info.Time; break;
            }
        });

        public Task UpdateRaceLaneSplitTimeAsync(UpdateRaceLaneSplitTimeInfo info) => ChangeLane(info.SwimHeatId, info.LaneId, lane =>
        {
            var split = lane.SplitTimes.FirstOrDefault(s => s.Id == info.SplitTimeId);
            if (split != null && info.TimingEventType == TimingEventType.Relay)
            {
                split.RelayTime = info.Time;
            }
            else if (split != null)
            {
                split.PadTime = info.Time;
            }
        });

        public Task UpdateRaceLaneBackupDiscardsAsync(UpdateRaceLaneBackupDiscardsInfo info) => ChangeLane(info.SwimHeatId, info.LaneId, lane =>
        {
            lane.DiscardBackupATime = info.DiscardBackupA;
            lane.DiscardBackupBTime = info.DiscardBackupB;
            lane.DiscardBackupCTime = info.DiscardBackupC;
        });

        public Task UpdateRacePlaceAdjustmentFlagAsync(UpdateRaceLanePlaceAdjustmentInfo info) => ChangeLane(info.SwimHeatId, info.LaneId,
            lane => lane.PlaceAdjustments = info.IsSet ? lane.PlaceAdjustments | info.Flag : lane.PlaceAdjustments & ~info.Flag);

        /// <summary>The finish becomes the time the backup buttons give.</summary>
        public Task UpdateRacePromoteBackupAsync(UpdateRacePromoteBackupInfo info) =>
            ChangeLane(info.SwimHeatId, info.LaneId, lane => lane.OfficialFinishTime = lane.CalculatedBackupTime ?? lane.OfficialFinishTime);

        /// <summary>The finish goes back to the pad's touch at the last length.</summary>
        public Task UpdateRaceRestoreOriginalPadAsync(UpdateRaceRestoreOriginalPadInfo info) => ChangeLane(info.SwimHeatId, info.LaneId, lane =>
            lane.OfficialFinishTime = lane.SplitTimes.Where(s => s.Length != int.MaxValue).MaxBy(s => s.Length)?.PadTime ?? lane.OfficialFinishTime);

        public async Task SetFalseStartAsync(SetFalseStartInfo info)
        {
            Change(() => _store.FindHeat(info.HeatId)?.FalseStart = info.IsFalseStart);
            await Clients.All.SendAsync(nameof(SavedRaceUpdatedEvent), new SavedRaceUpdatedEventInfo { HeatId = info.HeatId });
        }

        #endregion

        #region Meet management (what it sends through the clients is kept)

        /// <summary>Puts a start list's swimmers into their heat, adding the event or heat when the session lacks it.</summary>
        public async Task UpdateStartListAsync(UpdateStartListInfo info)
        {
            var newEvent = false;
            var heatId = 0;
            Change(() =>
            {
                var session = _store.FindSession(info.SessionId) ?? throw new HubException($"No session {info.SessionId}.");
                var startList = info.StartList;
                var swimEvent = session.Events.FirstOrDefault(e => e.EventNumber == startList.EventNumber);
                if (swimEvent == null)
                {
                    newEvent = true;
                    swimEvent = new SwimEvent
                    {
                        EventNumber = startList.EventNumber, Order = session.Events.Select(e => e.Order).DefaultIfEmpty().Max() + 1,
                        PoolLength = session.Settings.PoolLength, PoolUnit = session.Settings.PoolUnit, Distance = session.Settings.PoolLength * 2
                    };
                    session.Events.Add(swimEvent);
                }

                var heat = swimEvent.Heats.FirstOrDefault(h => h.HeatNumber == startList.HeatNumber);
                if (heat == null)
                {
                    swimEvent.Heats.Add(heat = NewHeat(swimEvent, startList.HeatNumber, session.Settings.LanesInPool));
                }

                swimEvent.SessionId = session.Id;
                _store.AssignIds(swimEvent);
                foreach (var entry in startList.Entries)
                {
                    var lane = heat.Lanes.FirstOrDefault(l => l.LaneNumber == entry.LaneNumber);
                    if (lane == null)
                    {
                        heat.Lanes.Add(lane = new Lane(entry.LaneNumber) { Id = _store.NextId(), SwimHeatId = heat.Id });
                    }

                    lane.IsActive = true;
                    lane.AthleteId = Athlete(session.SwimMeetId, entry.Team, entry.Name).Id;
                }

                heatId = heat.Id;
                _store.MeetMgmtData.Add(info);
            });

            if (newEvent)
            {
                await Clients.All.SendAsync(nameof(EventSequenceUpdatedEvent), new EventSequenceUpdatedEventInfo { FromMm = true });
            }

            await Clients.All.SendAsync(nameof(SavedRaceUpdatedEvent), new SavedRaceUpdatedEventInfo { HeatId = heatId });
        }

        public void UpdateCompleteResultsAsync(CompleteResultsUpdatedEventInfo info) => Change(() => _store.MeetMgmtData.Add(info));

        public void UpdateTeamScoresAsync(TeamScoresUpdatedEventInfo info) => Change(() => _store.MeetMgmtData.Add(info));

        /// <summary>Asking meet management is the timer's serial link's part: the request is kept.</summary>
        public void RequestCompleteResultsAsync(CompleteResultsUpdatedEventInfo info) => Acknowledge(info);

        public void RequestTeamScoresAsync(TeamScoresUpdatedEventInfo info) => Acknowledge(info);

        #endregion

        /// <summary>A heat of the event with the pool's lanes, all in use.</summary>
        public static SwimHeat NewHeat(SwimEvent swimEvent, int heatNumber, int lanesInPool)
        {
            var heat = Shape(new SwimHeat { HeatNumber = heatNumber }, swimEvent);
            heat.Lanes.AddRange(Enumerable.Range(1, Math.Max(1, lanesInPool)).Select(n => new Lane(n) { IsActive = true }));
            return heat;
        }

        /// <summary>Gives the heat the event's race: its lengths, pool, relay and options, and the ends it starts and finishes at.</summary>
        private static SwimHeat Shape(SwimHeat heat, SwimEvent swimEvent)
        {
            var lengths = swimEvent.PoolLength > 0 ? Math.Max(1, swimEvent.Distance / swimEvent.PoolLength) : 1;
            heat.Lengths = lengths;
            heat.IsRelay = swimEvent.IsRelay;
            heat.PoolLength = swimEvent.PoolLength;
            heat.PoolUnit = swimEvent.PoolUnit;
            heat.RaceOptions = swimEvent.RaceOptions;
            heat.FinishEnd = TimingEventEnd.NearEnd;
            heat.StartEnd = lengths % 2 == 0 ? TimingEventEnd.NearEnd : TimingEventEnd.FarEnd;
            return heat;
        }

        private static string SequenceKey(int sessionId) => $"{nameof(UpdateEventsSequenceForSessionAsync)}:{sessionId}";

        /// <summary>The meet's athlete of that name ("Family, Given") in that team, added when new.</summary>
        private Athlete Athlete(int swimMeetId, string teamName, string name)
        {
            var team = _store.Teams.FirstOrDefault(t => t.SwimMeetId == swimMeetId && (t.Abbreviation == teamName || t.FullName == teamName));
            if (team == null)
            {
                _store.Teams.Add(team = new Team { SwimMeetId = swimMeetId, FullName = teamName, Abbreviation = teamName });
            }

            var parts = (name ?? string.Empty).Split(',', 2, StringSplitOptions.TrimEntries);
            var athlete = team.Athletes.FirstOrDefault(a => a.FamilyName == parts[0] && a.GivenName == parts.ElementAtOrDefault(1));
            if (athlete == null)
            {
                team.Athletes.Add(athlete = new Athlete { FamilyName = parts[0], GivenName = parts.ElementAtOrDefault(1) });
            }

            _store.AssignIds(team);
            return athlete;
        }

        private void Change(Action change) => Locked(change);

        private async Task ChangeLane(int heatId, int laneId, Action<Lane> change)
        {
            Change(() =>
            {
                var lane = _store.FindLane(heatId, laneId) ?? throw new HubException($"No lane {laneId} in heat {heatId}.");
                change(lane);
                TimerStore.PlaceHeat(_store.FindHeat(heatId));
            });
            await Clients.All.SendAsync(nameof(SavedRaceUpdatedEvent), new SavedRaceUpdatedEventInfo { HeatId = heatId });
        }
    }
}
