using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using LanviTia.Gen7.Swimming.ClientWin32.RaceDataModule.ViewModels;
using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;

namespace LanviTia.Gen7.Swimming.ClientWin32.RaceDataModule.Views
{
    public class RaceDataToolBar : UserControl, IComponentConnector
    {
        private bool _contentLoaded;

        public RaceDataToolBar()
        {
            this.InitializeComponent();
        }

        public RaceDataToolBar(RaceDataToolBarViewModel vm)
            : this()
        {
            this.DataContext = vm;
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            WpfHelpers.Controls.FlatButton btn = sender as WpfHelpers.Controls.FlatButton;
            btn.ContextMenu.PlacementTarget = btn;
            btn.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
            btn.ContextMenu.HorizontalOffset = btn.ActualWidth;
            btn.ContextMenu.VerticalOffset = btn.ActualHeight / 2;
            btn.ContextMenu.IsOpen = true;
            e.Handled = true;
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "9.0.18.0")]
        public void InitializeComponent()
        {
            if (this._contentLoaded)
            {
                return;
            }
            this._contentLoaded = true;
            Uri resourceLocator = new Uri("/Gen7Swimming;component/modules/racedatamodule/views/racedatatoolbar.xaml", UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "9.0.18.0")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            if (connectionId == 1)
            {
                ((WpfHelpers.Controls.FlatButton)target).Click += ButtonBase_OnClick;
            }
            else
            {
                this._contentLoaded = true;
            }
        }
    }
}
