/*
 * Holds the user's choices for applying one of the built-in event sequences: which sequence,
 * whether junior varsity events are included and grouped by event, and whether existing events are
 * overwritten. The constructor loads the available sequences from DefaultEventSequenceGenerator
 * and preselects the first. SelectedSequence stays null if the generator returns an empty list.
 * Every other property is a plain bindable flag with change notification.
 */
using System.Collections.Generic;
using System.Linq;
using LanviTia.Gen7.Swimming.Common.Properties;
using LanviTia.Gen7.Swimming.WpfCommon.Helpers;
using LanviTia.Gen7.Swimming.WpfCommon.Models;
using LanviTia.WpfHelpers.BaseClasses;

namespace LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.ViewModels;

public class DefaultSequenceViewModel : ConfirmationViewModelBase
{
    private bool _includeJuniorVarsity;
    private bool _jvByEvent;
    private bool _okCancelVisible;
    private bool _overwrite;
    private DefaultEventSequence _selectedSequence;
    private List<DefaultEventSequence> _sequences;

    public DefaultSequenceViewModel()
    {
        Sequences = DefaultEventSequenceGenerator.GetDefaultEventSequences();
        // FirstOrDefault gives null on an empty list, so consumers must allow for no selection.
        SelectedSequence = Sequences.FirstOrDefault();
        Title = Resources.UseDefaultEventSequence;
    }

    public bool IncludeJuniorVarsity
    {
        get => _includeJuniorVarsity;
        set => SetProperty(ref _includeJuniorVarsity, value);
    }

    public bool JvByEvent
    {
        get => _jvByEvent;
        set => SetProperty(ref _jvByEvent, value);
    }

    public bool OkCancelVisible
    {
        get => _okCancelVisible;
        set => SetProperty(ref _okCancelVisible, value);
    }

    public bool Overwrite
    {
        get => _overwrite;
        set => SetProperty(ref _overwrite, value);
    }

    public DefaultEventSequence SelectedSequence
    {
        get => _selectedSequence;
        set => SetProperty(ref _selectedSequence, value);
    }

    public List<DefaultEventSequence> Sequences
    {
        get => _sequences;
        set => SetProperty(ref _sequences, value);
    }
}
