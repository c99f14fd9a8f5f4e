/*
 * Represents one swim event as a root tree node whose children are its heats, fetched from the
 * current timer connection when LoadChildren runs. Each heat is linked back to this event and
 * wrapped in a SwimmingHeatTreeViewModel whose parent is this node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.Gen7.Swimming.Common.Extensions;
using LanviTia.Gen7.Swimming.Common.Helpers;
using LanviTia.Gen7.Swimming.Common.Interfaces;
using LanviTia.Gen7.Swimming.Common.Properties;
using LanviTia.Gen7.Swimming.WpfCommon.Helpers;
using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;
using LanviTia.WpfHelpers;
using LanviTia.WpfHelpers.Data;
using Microsoft.Extensions.Logging;

namespace LanviTia.Gen7.Swimming.ClientWin32.RaceDataModule.ViewModels;

public class SwimmingEventTreeViewModel : TreeViewItemViewModel
{
    #region Fields

    private readonly IExecute _execute;
    private readonly ILogger<SwimmingEventTreeViewModel> _logger;
    private readonly SwimEvent _swimmingEvent;
    private readonly ITimerClientManager _timerClientManager;

    #endregion Fields

    #region Constructors

    public SwimmingEventTreeViewModel(
        SwimEvent swimmingEvent,
        ITimerClientManager timerClientManager,
        IExecute execute,
        ILogger<SwimmingEventTreeViewModel> logger)
        : base(null, true)
    {
        _swimmingEvent = swimmingEvent;
        _timerClientManager = timerClientManager;
        _execute = execute;
        _logger = logger;
    }

    #endregion Constructors

    #region Properties

    public bool ChildrenLoaded { get; set; }

    /// <summary>
    /// Joins the localized event label, the event number and its description with round, separated
    /// by spaces.
    /// </summary>
    public string EventName => $@"{Resources.Event} {_swimmingEvent.EventNumber} {_swimmingEvent.EventDescriptionAndRound}";

    public SwimEvent SwimmingEvent => _swimmingEvent;

    private ISwimmingTimerClient? TimerClient => _timerClientManager.GetCurrentConnection<ISwimmingTimerClient>();

    #endregion Properties

    #region Methods

    protected override async void LoadChildren()
    {
        // ChildrenLoaded is false while the fetch runs and is set true in finally, even if the
        // request fails.
        ChildrenLoaded = false;

        try
        {
            var swimHeatsForEvent = await TimerClient.GetSwimHeatsForEventAsync(_swimmingEvent.Id);
            // Heats are ordered by HeatNumber; the Select is deferred, so assigning SwimEvent and
            // creating each node happen during AddRange, after the switch to the UI thread.
            var viewModels = swimHeatsForEvent.OrderBy(r => r.HeatNumber)
                .Select(h =>
                {
                    h.SwimEvent = _swimmingEvent;
                    return new SwimmingHeatTreeViewModel(h, this);
                });

            await UiThreadAwaiter.Thread;
            Children.AddRange(viewModels);
        }
        catch (Exception e)
        {
            // Failures are logged and not rethrown, since nothing awaits this async void method.
            _logger.LogErrorWithCallerName(e);
        }
        finally
        {
            ChildrenLoaded = true;
        }
    }

    #endregion Methods
}
