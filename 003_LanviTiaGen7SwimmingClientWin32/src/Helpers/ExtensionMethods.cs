/*
 * Adds and removes views in the settings tab region to switch between the full settings screen and
 * one that shows only firmware updates, and opens that screen in the main region. The region name
 * and the list of removable views are shared static state. The disable step re-adds only views on
 * that list, so a firmware view removed by HideUpdatesView is not brought back by it.
 */
using System.Collections.ObjectModel;
using LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.Views;
using Prism.Regions;

namespace LanviTia.Gen7.Swimming.ClientWin32.Helpers;

public static class ExtensionMethods
    {
        private static string settingsRegionName = "SettingsTabRegion";

        private static Collection<Type> RemovableSettingsViews = new()
        {
            typeof(GeneralSettingsView),
            typeof(TimingSettingsView),
            typeof(PrintingSettingsView),
            typeof(SessionSettingsView),
            typeof(ScoreboardSettingsView)
        };

        public static void DisableUpdateOnlyMode(this IRegionManager regionManager)
        {
            // Types already present in the region are skipped, so calling this twice registers no
            // duplicate views.
            foreach (Type? removedView in RemovableSettingsViews
                         .Where(view => regionManager.Regions[settingsRegionName].Views
                                 .All(v => v.GetType() != view)))
            {
                regionManager.RegisterViewWithRegion(settingsRegionName, removedView);
            }
        }

        public static void EnableUpdateOnlyMode(this IRegionManager regionManager)
        {
            // ToList takes a snapshot first, because removing from Views while enumerating it
            // directly would alter the sequence being iterated.
            foreach (object view in regionManager.Regions[settingsRegionName].Views
                         .ToList()
                         .Where(view => view.GetType() != typeof(FirmwareUpdateView)))
            {
                regionManager.Regions[settingsRegionName].Remove(view);
            }
        }

        public static void HideUpdatesView(this IRegionManager regionManager)
        {
            foreach (object view in regionManager.Regions[settingsRegionName].Views
                         .ToList()
                         .Where(view => view.GetType() == typeof(FirmwareUpdateView)))
            {
                regionManager.Regions[settingsRegionName].Remove(view);
            }
        }

        /// <summary>
        /// goBackEnabled feeds both the canGoBack and ShowDefaultButton parameters, and
        /// settingsPage carries the firmware view's type name.
        /// </summary>
        public static void NavigateToFirmwareUpdateScreen(this IRegionManager regionManager, bool goBackEnabled)
        {
            NavigationParameters navigationParameters = new()
            {
                { "from", "MainView" },
                { "canGoBack", goBackEnabled },
                { "settingsPage", nameof(FirmwareUpdateView) },
                { "ShowDefaultButton", goBackEnabled }
            };

            regionManager.RequestNavigate("MainRegion", new Uri(nameof(SettingsView), UriKind.Relative),
                navigationParameters);
        }
    }
