using Prism.Mvvm;

namespace LanviTia.Gen7.Swimming.Common.BaseClasses
{
    /// <summary>Change-notifying base of the models and of the view models built on them (SetProperty, RaisePropertyChanged).</summary>
    public abstract class ModelBase : BindableBase
    {
        private int _id;

        /// <summary>Identity of the model: its database id, or the bus address of a device's status row.</summary>
        public int Id { get => _id; set => SetProperty(ref _id, value); }
    }
}
