/*
 * Drives a dialog where the operator accepts one of the received unexpected starts or ignores
 * them. Starts are added to StartsReceived. Its change handler selects a start automatically when
 * exactly one is present, and clears the selection and switches the guidance text when several are
 * present. A handler on the view model's own PropertyChanged ties IsOk to whether a start is
 * selected, so Accept is only possible with a selection. ResetStarts returns the dialog to its
 * empty state between uses.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using LanviTia.Gen7.Swimming.Common.Properties;
using LanviTia.Gen7.Swimming.WpfCommon.Models;
using LanviTia.WpfHelpers.BaseClasses;

namespace LanviTia.Gen7.Swimming.ClientWin32.ViewModels;

public sealed class ResolveUnexpectedStartViewModel : ConfirmationViewModelBase
{
    #region Public Properties

    public string GuidanceText
    {
        get => _guidanceText;
        set => SetProperty(ref _guidanceText, value);
    }

    public UnexpectedStartInfo SelectedUnexpectedStart
    {
        get => _selectedUnexpectedStart;
        set => SetProperty(ref _selectedUnexpectedStart, value);
    }

    public ObservableCollection<UnexpectedStartInfo> StartsReceived
    {
        get => _startsReceived;
        set => SetProperty(ref _startsReceived, value);
    }

    #endregion Public Properties

    #region Public Methods

    /// <summary>
    /// Clearing raises CollectionChanged with a count of 0. That matches neither branch of the
    /// handler, so GuidanceText keeps its last value. Setting the selection to null then re-derives
    /// IsOk as false through OnPropertyChanged.
    /// </summary>
    public void ResetStarts()
    {
        IsOk = false;
        StartsReceived.Clear();
        SelectedUnexpectedStart = null;
    }

    #endregion Public Methods

    #region Private Fields

    private string _guidanceText;
    private UnexpectedStartInfo _selectedUnexpectedStart;
    private ObservableCollection<UnexpectedStartInfo> _startsReceived;

    #endregion Private Fields

    #region Public Constructors

    /// <summary>
    /// Only the collection created here gets the CollectionChanged handler. A collection assigned
    /// later through the StartsReceived setter is not hooked.
    /// </summary>
    public ResolveUnexpectedStartViewModel()
    {
        Title = Resources.UnexpectedStart;
        GuidanceText = Resources.UnexpectedStartHasOccurred;
        StartsReceived = new ObservableCollection<UnexpectedStartInfo>();

        PropertyChanged += OnPropertyChanged;
        StartsReceived.CollectionChanged += StartsReceivedOnCollectionChanged;

        OkText = Resources.Accept;
        CancelText = Resources.Ignore;
    }

    #endregion Public Constructors

    #region Private Methods

    /// <summary>
    /// Runs for every property change but reacts only to selection changes. It keeps IsOk equal to
    /// "a start is selected".
    /// </summary>
    private void OnPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
        if (args.PropertyName == nameof(SelectedUnexpectedStart))
        {
            IsOk = SelectedUnexpectedStart != null;
        }
    }

    /// <summary>
    /// Example: the first start arrives, so Count is 1, it is selected, and IsOk becomes true. A
    /// second arrives, so Count is 2, the selection is cleared, and IsOk drops to false until the
    /// user picks one.
    /// </summary>
    private void StartsReceivedOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
    {
        if (StartsReceived.Count == 1)
        {
            GuidanceText = Resources.UnexpectedStartHasOccurred;
            SelectedUnexpectedStart = StartsReceived[0];
        }
        else if (StartsReceived.Count > 1)
        {
            GuidanceText = Resources.MultipleUnexpectedStartsHaveOccurred;
            SelectedUnexpectedStart = null;
        }
    }

    #endregion Private Methods
}
