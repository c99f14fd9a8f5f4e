/*
 * Edits the per-channel scoreboard module mappings and pushes them to the current timer
 * connection. Changes to single mappings arrive through the collection's ItemChanged event. While
 * swap tracking is on, picking a module already held by another channel gives that channel the
 * first channel's previous module. After each change, every LastMapping is refreshed and the board
 * is updated if definitions are shown. Toggling ShowDefsOnScoreboard sends either the mappings or
 * an empty list. _swapTrackingEnabled starts false, so the swap logic stays inactive until the
 * property is set.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using LanviTia.CommonData.BaseClasses;
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.Extensions;
using LanviTia.Gen7.Swimming.Common.Helpers;
using LanviTia.Gen7.Swimming.Common.Interfaces;
using LanviTia.Gen7.Swimming.Common.Properties;
using LanviTia.Gen7.Swimming.Common.Settings;
using LanviTia.Gen7.Swimming.WpfCommon.BaseClasses;
using LanviTia.Gen7.Swimming.WpfCommon.Helpers;
using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;
using Microsoft.Extensions.Logging;
using Prism.Commands;

#endregion

namespace LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.ViewModels
{
    public sealed class ScoreboardMappingsViewModel : ConfirmationViewModelBindableBase
    {
        private readonly ILogger<ScoreboardMappingsViewModel> _logger;

        private readonly ITimerClientManager _timerClientManager;
        private List<int?> _availableModules;
        private NotifyingObservableCollection<SessionSpecificScoreboardMapping> _mappings;
        private DelegateCommand _restoreDefaultsCommand;
        private bool _showDefsOnScoreboard;
        private bool _swapTrackingEnabled;

        /// <summary>
        /// Lets RestoreDefaults mute the per-item board send while it reassigns every mapping, so
        /// the board is updated once at the end instead of once per channel.
        /// </summary>
        private bool _autoSendToBoardOnChange = true;

        public ScoreboardMappingsViewModel(ITimerClientManager timerClientManager,
            ILogger<ScoreboardMappingsViewModel> logger)
        {
            _timerClientManager = timerClientManager;
            _logger = logger;
            Title = Resources.ScoreboardDefinitions;
            Mappings = new NotifyingObservableCollection<SessionSpecificScoreboardMapping>();
            // Edits inside individual mappings, not just adds or removes, reach the swap logic
            // through this event.
            Mappings.ItemChanged += MappingsOnItemChanged;
            PreSwapMappings = [];
            AvailableModules = [];
            // Fills modules 1 through 30; removing 15 afterwards leaves 29 selectable values.
            for (var i = 1; i < 31; i++)
            {
                AvailableModules.Add(i);
            }

            AvailableModules.Remove(15);
            // The view model listens to its own notifications so that setting ShowDefsOnScoreboard
            // sends to the board immediately.
            PropertyChanged += OnPropertyChanged;
        }

        /// <summary>
        ///     A temp list of mappings.
        /// </summary>
        public List<SessionSpecificScoreboardMapping> PreSwapMappings { get; set; }

        /// <summary>
        ///     Gets the <see cref="DelegateCommand" /> for the <see cref="RestoreDefaults" /> method.
        /// </summary>
        public DelegateCommand RestoreDefaultsCommand =>
            _restoreDefaultsCommand ??= new DelegateCommand(RestoreDefaults);

        /// <summary>
        /// Choices offered for a mapping's MappedModule.
        /// </summary>
        public List<int?> AvailableModules
        {
            get => _availableModules;
            set => SetProperty(ref _availableModules, value);
        }

        /// <summary>
        ///     Gets or sets the list of scoreboard mappings.
        /// </summary>
        public NotifyingObservableCollection<SessionSpecificScoreboardMapping> Mappings
        {
            get => _mappings;
            set => SetProperty(ref _mappings, value);
        }

        public bool ShowDefsOnScoreboard
        {
            get => _showDefsOnScoreboard;
            set => SetProperty(ref _showDefsOnScoreboard, value);
        }

        public bool SwapTrackingEnabled
        {
            get => _swapTrackingEnabled;
            set => SetProperty(ref _swapTrackingEnabled, value);
        }

        // ReSharper disable once ReplaceAutoPropertyWithComputedProperty
        private ISwimmingTimerClient TimerClient => _timerClientManager.GetCurrentConnection<ISwimmingTimerClient>();

        /// <summary>
        ///     Handles the <see cref="NotifyingObservableCollection{T}.ItemChanged" /> event of the
        ///     <see cref="Mappings" /> property.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The <see cref="PropertyChangedEventArgs" /> arguments.</param>
        private void MappingsOnItemChanged(object? sender, ItemChangedEventArgs args)
        {
            try
            {
                if (args.PropertyName == nameof(SessionSpecificScoreboardMapping.MappedModule) &&
                    SwapTrackingEnabled)
                {
                    // Cleared before any mapping is touched: assigning otherMapping.MappedModule
                    // raises ItemChanged again and re-enters this handler, and with the flag false
                    // that nested call does nothing, so one edit causes at most one swap.
                    SwapTrackingEnabled = false;
                    // Resets every marker so only the partner of this swap ends up flagged.
                    foreach (var m in Mappings)
                    {
                        m.JustChanged = false;
                    }

                    // args.Index locates the edited item in Mappings.
                    var mappingThatJustChanged = Mappings[args.Index];

                    // Only swap if the new mapping is not "none"
                    if (mappingThatJustChanged.MappedModule.GetValueOrDefault() != -1)
                    {
                        var newModule = mappingThatJustChanged.MappedModule;
                        var oldModule = mappingThatJustChanged.LastMapping;
                        if (newModule != null)
                        {
                            // Example: channel 3 goes from module 5 to 7 while channel 4 holds 7;
                            // channel 4 receives 5, taken from channel 3's LastMapping, and is
                            // flagged JustChanged. If no other channel holds 7, nothing else
                            // changes.
                            var otherMapping = Mappings.FirstOrDefault(m =>
                                m.ChannelNumber != mappingThatJustChanged.ChannelNumber &&
                                m.MappedModule == newModule);
                            if (otherMapping != null)
                            {
                                otherMapping.MappedModule = oldModule;
                                otherMapping.JustChanged = true;
                            }
                        }
                    }

                    // Taken after the swap so both channels record their new values; the next edit
                    // reads LastMapping as the module it is replacing.
                    foreach (var m in Mappings)
                    {
                        m.LastMapping = m.MappedModule;
                    }

                    SwapTrackingEnabled = true;
                    // The whole collection is sent; the task is discarded, so the handler returns
                    // without waiting for the send.
                    if (ShowDefsOnScoreboard && _autoSendToBoardOnChange)
                    {
                        _ = TimerClient
                            .ShowDefsOnScoreboardAsync(new ShowDefsOnScoreboardInfo(
                                ClientConstants.CurrentCourseId, Mappings))
                            .ConfigureAwait(false);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogErrorWithCallerName(ex, "{0}|", nameof(MappingsOnItemChanged));
                // Rethrown after logging, so the exception reaches whatever raised the event.
                throw;
            }
        }

        private void OnPropertyChanged(object? sender, PropertyChangedEventArgs args)
        {
            try
            {
                if (args.PropertyName == nameof(ShowDefsOnScoreboard))
                {
                    // When definitions are hidden, an empty mapping list is sent in place of the
                    // current mappings.
                    if (ShowDefsOnScoreboard)
                        _ = TimerClient
                            .ShowDefsOnScoreboardAsync(new ShowDefsOnScoreboardInfo(
                                ClientConstants.CurrentCourseId, Mappings))
                            .ConfigureAwait(false);
                    else
                        _ = TimerClient
                            .ShowDefsOnScoreboardAsync(new ShowDefsOnScoreboardInfo(
                                ClientConstants.CurrentCourseId,
                                new List<SessionSpecificScoreboardMapping>()))
                            .ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                _logger.LogErrorWithCallerName(ex, "{0}|", nameof(OnPropertyChanged));
                throw;
            }
        }

        /// <summary>
        /// Restores the scoreboard mappings to default
        /// </summary>
        private void RestoreDefaults()
        {
            try
            {
                // Each assignment below still raises ItemChanged, so the swap logic and
                // LastMapping updates still run per channel; only the board send is held back.
                _autoSendToBoardOnChange = false;
                var defaults = ScoreboardDefaults.DefaultMappings;
                foreach (var mapping in Mappings)
                {
                    // A channel with no entry in the defaults is left with a null module.
                    mapping.MappedModule = defaults.FirstOrDefault(m => m.ChannelNumber == mapping.ChannelNumber)
                        ?.MappedModule;
                }

                _autoSendToBoardOnChange = true;
                // A single send after all channels are reset, and only while definitions are
                // shown.
                if (ShowDefsOnScoreboard)
                {
                    _ = TimerClient
                        .ShowDefsOnScoreboardAsync(new ShowDefsOnScoreboardInfo(
                            ClientConstants.CurrentCourseId, Mappings))
                        .ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                // Logged and not rethrown, unlike the two event handlers above.
                _logger.LogErrorWithCallerName(ex, "{0}|", nameof(RestoreDefaults));
            }
        }
    }
}
