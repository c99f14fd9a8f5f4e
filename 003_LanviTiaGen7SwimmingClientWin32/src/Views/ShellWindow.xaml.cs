/*
 * Wires the main window to its view model and Prism services, and turns window-level input into
 * events. A mouse press outside any open popup, or the window losing focus, publishes
 * ClosePopupsEvent. Key-sequence registration events add bindings to, or remove them from, the
 * window's InputBindings. Closing is routed through the shutdown command. On load, demo mode opens
 * the demo race view owned by this window, and an update check starts.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using LanviTia.Gen7.Swimming.ClientWin32.Services;
using LanviTia.Gen7.Swimming.ClientWin32.ViewModels;
using LanviTia.Gen7.Swimming.WpfCommon.Models;
using LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents;
using LanviTia.KeySequenceLibrary;
using MahApps.Metro.Controls;
using Microsoft.Extensions.Logging;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;

namespace LanviTia.Gen7.Swimming.ClientWin32.Views;

public partial class ShellWindow : MetroWindow
{
    private readonly CommandService _commandService;
    private readonly IEventAggregator _eventAggregator;
    private readonly ShellWindowViewModel _vm;

    public ShellWindow(ShellWindowViewModel vm, CommandService commandService, ILogger<ShellWindow> logger,
        IEventAggregator eventAggregator)
    {
        // A failure while loading the XAML is logged rather than rethrown, so construction
        // continues with the remaining setup.
        try
        {
            InitializeComponent();
        }
        catch (Exception e)
        {
            logger.LogError(e.ToString());
        }

        // The window is maximized only without a debugger attached; under a debugger it keeps the
        // state set in XAML.
        if (!Debugger.IsAttached)
        {
            WindowState = WindowState.Maximized;
        }

        // Icon customization for demo applications.
        if (ClientSettings.Instance.IsDemo)
        {
            var bitmapSource = Imaging.CreateBitmapSourceFromHIcon(
                Properties.Resources.gen7_demo.Handle,
                Int32Rect.Empty,
                BitmapSizeOptions.FromEmptyOptions());
            Icon = bitmapSource;
        }

        _vm = vm;
        _commandService = commandService;
        _eventAggregator = eventAggregator;

        DataContext = _vm;

        // Register events to close popups when clicking outside them or when the window loses focus.
        PreviewMouseDown += OnPreviewMouseDown;
        Deactivated += OnDeactivated;

        // Handlers run on the UI thread because InputBindings belongs to the window, while the
        // events may be published from other threads.
        _eventAggregator.GetEvent<KeySequenceRegistrationEvent>().Subscribe(RegisterKeySequence, ThreadOption.UIThread);

        _eventAggregator.GetEvent<KeySequenceUnregistrationEvent>().Subscribe(UnregisterKeySequence, ThreadOption.UIThread);

        // Assign PRISM region to our flyout
        var rm = ContainerLocator.Current.Resolve<IRegionManager>();
        // Attaching the shared region manager to the flyout lets regions declared inside it be
        // found and filled through that manager.
        RegionManager.SetRegionManager(QuickOptionsFlyout, rm);
    }

    private void OnDeactivated(object sender, EventArgs eventArgs)
    {
        _eventAggregator.GetEvent<ClosePopupsEvent>().Publish();
    }

    private void OnPreviewMouseDown(object sender, MouseButtonEventArgs mouseButtonEventArgs)
    {
        // Parent Popup control - exists if clicking on an open popup, in which case, don't close it.
        var dep = mouseButtonEventArgs?.OriginalSource as DependencyObject;
        // Walks up from the clicked element looking for a Popup ancestor, so a click inside an
        // open popup leaves it open.
        var parentPopup = dep != null ? TreeHelper.TryFindParent<Popup>(dep) : null;
        if (parentPopup != null)
        {
            return;
        }

        _eventAggregator.GetEvent<ClosePopupsEvent>().Publish();
    }

    private void RegisterKeySequence(InputBinding ks)
    {
        InputBindings.Add(ks);
    }

    private void ShellWindow_OnClosing(object sender, CancelEventArgs e)
    {
        // The closing CancelEventArgs is passed as the command parameter, so the command can act
        // on the close, including setting Cancel.
        if (_commandService.ShutdownCommand.CanExecute(e))
        {
            _commandService.ShutdownCommand.Execute(e);
        }
    }

    private void ShellWindow_OnLoaded(object sender, RoutedEventArgs e)
    {
        Application.Current.Resources["HorizontalThumbWidth"] = 15.0;

        // In demo mode the demo race window opens beside the shell and lives as long as the client:
        // its closing is always cancelled.
        if (ClientSettings.Instance.IsDemo)
        {
            var demoRaceView = ContainerLocator.Current.Resolve<DemoRaceView>();
            demoRaceView.Owner = this;
            demoRaceView.Show();
        }

        (DataContext as ShellWindowViewModel).CheckForUpdatesAsync(true);
    }

    private void UnregisterKeySequence(InputBinding binding)
    {
        // Bindings are matched by gesture DisplayString, not by reference. Unregistering a fresh
        // KeyBinding for Ctrl+S therefore removes whichever registered binding shows Ctrl+S. Any
        // other binding type leaves the string empty.
        var displayString = string.Empty;
        switch (binding)
        {
            case KeyBinding kb:
                displayString = (kb.Gesture as KeyGesture).DisplayString;
                break;
            case KeySequenceBinding ksb:
                displayString = (ksb.Gesture as KeySequenceGesture).DisplayString;
                break;
        }

        InputBinding toRemove = null;
        // Only the first match is removed. The inner break just leaves the switch, so the toRemove
        // check is what ends the loop. Removal waits until after the loop because changing
        // InputBindings during foreach would break the enumeration.
        foreach (var item in InputBindings)
        {
            switch (item)
            {
                case KeyBinding kb:
                {
                    if ((kb.Gesture as KeyGesture).DisplayString == displayString)
                    {
                        toRemove = kb;
                        break;
                    }
                }
                    break;
                case KeySequenceBinding ksb:
                {
                    if ((ksb.Gesture as KeySequenceGesture).DisplayString == displayString)
                    {
                        toRemove = ksb;
                        break;
                    }
                }
                    break;
            }

            if (toRemove != null)
            {
                break;
            }
        }

        if (toRemove != null)
        {
            InputBindings.Remove(toRemove);
        }
    }
}
