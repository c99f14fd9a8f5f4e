/*
 * Confirmation dialog offering three settings actions: restore factory defaults, restore user
 * defaults, or save the current settings as the defaults. Each command forwards to the matching
 * command on CommandService with a null parameter and then calls Ok.
 */
using LanviTia.Gen7.Swimming.ClientWin32.Services;
using LanviTia.Gen7.Swimming.Common;
using LanviTia.WpfHelpers.BaseClasses;
using Prism.Commands;
using Prism.Ioc;

namespace LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.ViewModels;

public class RestoreDefaultsViewModel : ConfirmationViewModelBase
{
    #region member variables

    private CommandService _commandService;
    private DelegateCommand _restoreFactoryDefaultsCommand;
    private DelegateCommand _restoreUserDefaultsCommand;
    private DelegateCommand _setCurrentSettingsAsDefaultCommand;

    #endregion

    #region constructors

    public RestoreDefaultsViewModel()
    {
        Title = Gen7.Swimming.Common.Properties.Resources.DefaultSettings;
        // Resolved through ContainerLocator rather than the constructor, so the container must
        // already be set up when this view model is created.
        _commandService = ContainerLocator.Current.Resolve<CommandService>();
    }   

    #endregion constructors

    #region properties

    /// <summary>
    /// Each command is created on first access and reused afterwards.
    /// </summary>
    public DelegateCommand RestoreFactoryDefaultsCommand => _restoreFactoryDefaultsCommand ??=
        new DelegateCommand(RestoreFactoryDefaults);
    public DelegateCommand RestoreUserDefaultsCommand => _restoreUserDefaultsCommand ??=
        new DelegateCommand(RestoreUserDefaults);
    public DelegateCommand SetCurrentSettingsAsDefaultCommand => _setCurrentSettingsAsDefaultCommand ??=
        new DelegateCommand(SetCurrentSettingsAsDefaults);

    #endregion properties

    #region methods

    private void RestoreFactoryDefaults()
    {
        // Ok is called only after Execute returns; if Execute throws, Ok is never reached.
        _commandService.RestoreFactoryDefaultsCommand.Execute(null); 
        Ok();
    }

    private void RestoreUserDefaults()
    {
        _commandService.RestoreUserDefaultsCommand.Execute(null);
        Ok();
    }

    private void SetCurrentSettingsAsDefaults()
    {
        _commandService.SetCurrentSettingsAsDefaultsCommand.Execute(null);
        Ok();
    }

    #endregion methods
}
