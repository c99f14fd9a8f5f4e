using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using LanviTia.Gen7.Swimming.ClientWin32.RaceDataModule.ViewModels;

namespace LanviTia.Gen7.Swimming.ClientWin32.RaceDataModule.Views
{
    public class RaceDataQuickOptionsView : UserControl, IComponentConnector
    {
        private bool _contentLoaded;

        public RaceDataQuickOptionsView()
        {
            this.InitializeComponent();
        }

        public RaceDataQuickOptionsView(RaceDataQuickOptionsViewModel vm)
            : this()
        {
            this.DataContext = vm;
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
            Uri resourceLocator = new Uri("/Gen7Swimming;component/modules/racedatamodule/views/racedataquickoptionsview.xaml", UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "9.0.18.0")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            this._contentLoaded = true;
        }
    }
}
