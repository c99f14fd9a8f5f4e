/*
 * Prism pub/sub event carrying a RaceDataDetailsView as its payload.
 */
using Prism.Events;

namespace LanviTia.Gen7.Swimming.ClientWin32.RaceDataModule.ViewModels;

internal class RaceDataSelectedItemChangedEvent : PubSubEvent<RaceDataDetailsView>
{
}
