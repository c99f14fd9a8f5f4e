/*
 * Pairs a lane number with an on/off flag; only IsOn raises change notification, through
 * ModelBase.SetProperty.
 */
using System.Diagnostics.CodeAnalysis;
using LanviTia.Gen7.Swimming.Common.BaseClasses;

namespace LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.Models
{
    public class LaneOnOffFlag : ModelBase
    {
        private bool _isOn;

        public bool IsOn
        {
            [ExcludeFromCodeCoverage]
            get => _isOn;
            set => SetProperty(ref _isOn, value);
        }

        /// <summary>
        /// Plain auto-property, so changing it after binding updates no view.
        /// </summary>
        public int LaneNumber { get; set; }
    }
}
