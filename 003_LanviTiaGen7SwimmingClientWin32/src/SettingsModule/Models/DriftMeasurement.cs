using System;
using System.Diagnostics.CodeAnalysis;
using LanviTia.Gen7.Swimming.Common.BaseClasses;

namespace LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.Models
{
    /// <summary>
    /// One drift reading: when it was taken and its value. Both properties raise change
    /// notification.
    /// </summary>
    public class DriftMeasurement : ModelBase
    {
        private DateTime _timeStamp;
        private long _value;

        /// <summary>
        /// Gets or sets the time stamp.
        /// </summary>
        /// <value>The time stamp.</value>
        public DateTime TimeStamp
        {
            [ExcludeFromCodeCoverage]
            get { return _timeStamp; }
            set { SetProperty(ref _timeStamp, value); }
        }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public long Value
        {
            [ExcludeFromCodeCoverage]
            get { return _value; }
            set { SetProperty(ref _value, value); }
        }
    }
}
