/*
 * Shows every swim meet from the current timer connection and lets the user archive or unarchive
 * each one. Each command sends the archive flag to the server, then calls RefreshMeetsAsync, which
 * reloads the full list newest-first and re-evaluates both commands' enabled state. The owner must
 * call RefreshMeetsAsync once before AllMeets holds anything.
 */
using System.Threading.Tasks;
using LanviTia.CommonData.BaseClasses;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Interfaces;
using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;
using LanviTia.WpfHelpers.BaseClasses;
using MoreLinq;
using Prism.Commands;

namespace LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.ViewModels;

internal class ArchiveMultipleMeetsViewModel : ConfirmationViewModelBase
{
    private readonly ITimerClientManager _timerClientManager;
    /// <summary>
    /// Replaced as a whole on every refresh rather than edited in place, so bindings see a new
    /// collection each time.
    /// </summary>
    private NotifyingObservableCollection<SwimMeet> _allMeets;
    private DelegateCommand<SwimMeet> _archiveMeetCommand;
    private DelegateCommand<SwimMeet> _unarchiveMeetCommand;

    public ArchiveMultipleMeetsViewModel(ITimerClientManager timerClientManager)
    {
        _timerClientManager = timerClientManager;
        Title = "Bulk Meet Archive";
    }

    public NotifyingObservableCollection<SwimMeet> AllMeets
    {
        get => _allMeets;
        set => SetProperty(ref _allMeets, value);
    }

    public DelegateCommand<SwimMeet> ArchiveMeetCommand => _archiveMeetCommand ??= new DelegateCommand<SwimMeet>(ArchiveMeet, CanArchiveMeet);

    /// <summary>
    /// Looked up on each access, so calls go to whatever connection the manager holds at that
    /// moment.
    /// </summary>
    private ISwimmingTimerClient TimerClient => _timerClientManager.GetCurrentConnection<ISwimmingTimerClient>();

    public DelegateCommand<SwimMeet> UnarchiveMeetCommand => _unarchiveMeetCommand ??= new DelegateCommand<SwimMeet>(UnarchiveMeet, CanUnarchiveMeet);

    private async void ArchiveMeet(SwimMeet parameter)
    {
        // Resuming on the captured context keeps the refresh, and the AllMeets assignment it
        // makes, on the UI thread.
        await TimerClient.SetSwimMeetArchiveAsync(parameter.Id, true).ConfigureAwait(true);
        await RefreshMeetsAsync();
    }

    /// <summary>
    /// The property pattern fails for null, so a null parameter disables the command as well as an
    /// already archived meet.
    /// </summary>
    private bool CanArchiveMeet(SwimMeet parameter) => parameter is { IsArchived: false };

    private bool CanUnarchiveMeet(SwimMeet parameter) => parameter is { IsArchived: true };

    public async Task RefreshMeetsAsync()
    {
        var meets = await TimerClient.GetAllSwimMeetsAsync();
        // Sorted by StartDate with the latest first, so a meet starting next month is listed above
        // one from last year.
        AllMeets = new NotifyingObservableCollection<SwimMeet>(meets.OrderBy(m => m.StartDate, MoreLinq.OrderByDirection.Descending));
        // Without these calls, buttons bound to the old items would keep their previous enabled
        // state.
        ArchiveMeetCommand.RaiseCanExecuteChanged();
        UnarchiveMeetCommand.RaiseCanExecuteChanged();
    }

    private async void UnarchiveMeet(SwimMeet parameter)
    {
        await TimerClient.SetSwimMeetArchiveAsync(parameter.Id, false).ConfigureAwait(true);
        await RefreshMeetsAsync();
    }
}
