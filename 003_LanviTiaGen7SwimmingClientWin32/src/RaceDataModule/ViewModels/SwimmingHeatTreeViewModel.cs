/*
 * Tree node for one heat, a child of its event's node, that keeps the SwimHeat and formats its
 * label.
 */
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Properties;
using LanviTia.WpfHelpers;

namespace LanviTia.Gen7.Swimming.ClientWin32.RaceDataModule.ViewModels;

public class SwimmingHeatTreeViewModel : TreeViewItemViewModel
{
    #region Constructors

    public SwimmingHeatTreeViewModel(SwimHeat heat, SwimmingEventTreeViewModel swimmingEventTreeViewModel)
        : base(swimmingEventTreeViewModel, false)
    {
        Heat = heat;
    }

    #endregion Constructors

    #region Properties

    public SwimHeat Heat { get; }

    /// <summary>
    /// Heat 3 of race 12 gives the localized heat label followed by 3 [Race # 12].
    /// </summary>
    public string HeatName => $@"{Resources.Heat} {Heat.HeatNumber} [Race # {Heat.RaceNumber}]";

    #endregion Properties
}
