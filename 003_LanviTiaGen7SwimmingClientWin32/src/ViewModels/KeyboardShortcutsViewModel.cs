/*
 * Builds the content of a confirmation-style window that lists keyboard shortcuts in two groups:
 * plain shortcuts and chords. Each entry pairs a localized description from Resources with display
 * text read from the gesture definitions in KeyGestures, so the listed key text follows those
 * definitions and is not typed here. The constructor fills both collections once, and nothing adds
 * to them later. KeyboardShortcutDescription holds one entry, and its FirstCombo gives views a
 * single string to show.
 */
using LanviTia.Gen7.Swimming.Common.BaseClasses;
using LanviTia.Gen7.Swimming.Common.Properties;
using LanviTia.Gen7.Swimming.WpfCommon.Helpers;
using LanviTia.WpfHelpers.BaseClasses;

namespace LanviTia.Gen7.Swimming.ClientWin32.ViewModels;

using System.Collections.Generic;
using System.Collections.ObjectModel;

/// <summary>
/// A view model for a keyboard shortcuts window
/// </summary>
public class KeyboardShortcutsViewModel : ConfirmationViewModelBase
{
    #region Public Constructors

    /// <summary>
    /// All content is built here at construction time. A new shortcut appears in the window only if
    /// an entry is added to one of these initializers.
    /// </summary>
    public KeyboardShortcutsViewModel()
    {
        Title = Resources.KeyboardShortcuts;

        // Each entry carries exactly one combo string, taken from the DisplayString of a single
        // gesture.
        Shortcuts = new ObservableCollection<KeyboardShortcutDescription>()
        {
            new KeyboardShortcutDescription()
            {
                Description = Resources.NextEvent, 
                Combos = new List<string>() { KeyGestures.NextEventNavigationGesture.DisplayString }
            },
            new KeyboardShortcutDescription()
            {
                Description = Resources.PreviousEvent,
                Combos = new List<string>() { KeyGestures.PrevEventNavigationGesture.DisplayString }
            },
            new KeyboardShortcutDescription()
            {
                Description = Resources.NextHeat,
                Combos = new List<string>() { KeyGestures.NextHeatNavigationGesture.DisplayString }
            },
            new KeyboardShortcutDescription()
            {
                Description = Resources.PreviousHeat,
                Combos = new List<string>() { KeyGestures.PrevHeatNavigationGesture.DisplayString }
            },
            new KeyboardShortcutDescription()
            {
                Description = Resources.ManualStart,
                Combos = new List<string>() { KeyGestures.ManualStartGesture.DisplayString }
            },
            new KeyboardShortcutDescription()
            {
                Description = Resources.ResetShortcut,
                Combos = new List<string>() { KeyGestures.ResetGesture.DisplayString }
            },
            new KeyboardShortcutDescription()
            {
                Description = Resources.SplitArmAll,
                Combos = new List<string>() { KeyGestures.SplitArmAllGesture.DisplayString }
            },
            new KeyboardShortcutDescription()
            {
                Description = Resources.FinishArmAll,
                Combos = new List<string>() { KeyGestures.FinishArmAllGesture.DisplayString }
            },
            new KeyboardShortcutDescription()
            {
                Description = Resources.ClearLanes,
                Combos = new List<string>() { KeyGestures.ScoreboardClearLanesGesture.DisplayString }
            },
        };

        // Chords use the same entry shape. The PlusTouch and MinusTouch entries join two gestures
        // into one string with " or ", so their Combos still hold one element and FirstCombo shows
        // both alternatives.
        Chords = new ObservableCollection<KeyboardShortcutDescription>()
        {
            new KeyboardShortcutDescription()
            {
                Description = Resources.LaneOnOff,
                Combos = new List<string>()
                    {KeyGestures.ToggleLaneGesture.DisplayString }
            },
            new KeyboardShortcutDescription()
            {
                Description = Resources.DQ,
                Combos = new List<string>()
                    {KeyGestures.DisqualifyGesture.DisplayString }
            },
            new KeyboardShortcutDescription()
            {
                Description = Resources.SplitArm,
                Combos = new List<string>()
                {KeyGestures.SplitArmGesture.DisplayString }
            },
            new KeyboardShortcutDescription()
            {
                Description = Resources.FinishArm,
                Combos = new List<string>()
                {KeyGestures.FinishArmGesture.DisplayString }
            },
            new KeyboardShortcutDescription()
            {
                Description = Resources.PlusTouch,
                Combos = new List<string>()
                {KeyGestures.PlusTouchAddGesture.DisplayString + " or " + KeyGestures.PlusTouchAlphaGesture.DisplayString }
            },
            new KeyboardShortcutDescription()
            {
                Description = Resources.MinusTouch,
                Combos = new List<string>()
                {KeyGestures.MinusTouchSubtractGesture.DisplayString + " or " + KeyGestures.MinusTouchAlphaGesture.DisplayString}
            }
        };
    }

    #endregion Public Constructors

    #region Public Properties

    /// <summary>
    /// Replacing the whole collection notifies bindings through SetProperty. Adding or removing
    /// entries inside it is reported by ObservableCollection itself.
    /// </summary>
    public ObservableCollection<KeyboardShortcutDescription> Chords
    {
        get { return _chords; }
        set { SetProperty(ref _chords, value); }
    }

    public ObservableCollection<KeyboardShortcutDescription> Shortcuts
    {
        get { return _shortcuts; }
        set { SetProperty(ref _shortcuts, value); }
    }

    #endregion Public Properties

    #region Private Fields

    private ObservableCollection<KeyboardShortcutDescription> _chords;
    private ObservableCollection<KeyboardShortcutDescription> _shortcuts;

    #endregion Private Fields
}

/// <summary>
/// A keyboard shortcut description with its key combinations
/// </summary>
public class KeyboardShortcutDescription : ModelBase
{
    #region Public Properties

    /// <summary>
    /// A plain List, so changes made to its contents after assignment raise no notification. Only
    /// assigning a new list does.
    /// </summary>
    public List<string> Combos
    {
        get => _combos;
        set => SetProperty(ref _combos, value);
    }

    public string Description
    {
        get => _description;
        set => SetProperty(ref _description, value);
    }

    /// <summary>
    /// Read-only and derived from Combos. It raises no notification of its own.
    /// </summary>
    public string FirstCombo
    {
        get
        {
            // A null Combos list or a null first element yields an empty string. A non-null list
            // must hold at least one element, because indexing [0] on an empty List throws.
            return Combos?[0] ?? string.Empty;
        }
    }

    #endregion Public Properties

    #region Private Fields

    private List<string> _combos;

    private string _description;

    #endregion Private Fields
}
