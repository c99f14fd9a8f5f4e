/*
 * Dialog view model shared by firmware and software updates, holding the product type, the
 * installed and latest available versions, and the list of release notes to display. Each value is
 * stored through SetProperty for binding, and the constructor sets the title and an empty notes
 * list.
 */
using System;
using System.Collections.Generic;
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.FirmwareUpdateTypes;
using LanviTia.WpfHelpers.BaseClasses;
using LanviTia.WpfHelpers.Data;

namespace LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.ViewModels;

/// <summary>
/// This view model is used for Firmware and Software Updates.  They share release notes.
/// </summary>
public class ReleaseNotesViewModel : ConfirmationViewModelBase,IDialogViewModelBase
{
    #region member variables

    private Version _latestAvailableVersion;
    private Version _latestInstalledVersion;
    private ProductTypeGen7 _productType;
    private List<ReleaseNote> _releaseNotes;

    #endregion

    #region constructors

    public ReleaseNotesViewModel()
    {   
        Title = Common.Properties.Resources.ReleaseNotes;
        // Starts as an empty list, not null, so bindings see no notes until a caller supplies
        // them.
        ReleaseNotes = new List<ReleaseNote>();
    }   

    #endregion constructors

    #region properties

    public Version LatestAvailableVersion
    {
        get => _latestAvailableVersion;
        set => SetProperty(ref _latestAvailableVersion, value);
    }

    public Version LatestInstalledVersion
    {
        get => _latestInstalledVersion;
        set => SetProperty(ref _latestInstalledVersion, value);
    }
    public ProductTypeGen7 ProductType
    {
        get => _productType;
        set => SetProperty(ref _productType, value);
    }

    public List<ReleaseNote> ReleaseNotes
    {
        get => _releaseNotes;
        set => SetProperty(ref _releaseNotes, value);   
    }

    #endregion properties
}
