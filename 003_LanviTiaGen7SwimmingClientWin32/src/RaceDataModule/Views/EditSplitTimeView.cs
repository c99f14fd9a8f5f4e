using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using LanviTia.Gen7.Swimming.WpfCommon.Controls;

namespace LanviTia.Gen7.Swimming.ClientWin32.RaceDataModule.Views
{
    public class EditSplitTimeView : UserControl, IComponentConnector
    {
        internal TimeSpanTextBox TimeSpanTextBox;

        private bool _contentLoaded;

        public EditSplitTimeView()
        {
            this.InitializeComponent();
        }

        private void EditSplitTimeView_OnLoaded(object sender, RoutedEventArgs e)
        {
            FocusManager.SetFocusedElement(this, TimeSpanTextBox);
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
            Uri resourceLocator = new Uri("/Gen7Swimming;component/modules/racedatamodule/views/editsplittimeview.xaml", UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "9.0.18.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
            case 1:
                ((EditSplitTimeView)target).Loaded += EditSplitTimeView_OnLoaded;
                break;
            case 2:
                this.TimeSpanTextBox = (TimeSpanTextBox)target;
                break;
            default:
                this._contentLoaded = true;
                break;
            }
        }
    }
}
