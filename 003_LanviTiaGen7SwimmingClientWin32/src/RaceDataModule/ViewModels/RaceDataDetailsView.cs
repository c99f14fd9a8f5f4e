/*
 * Lists five race-data detail states: none, session, event, race and loading.
 */
namespace LanviTia.Gen7.Swimming.ClientWin32.RaceDataModule.ViewModels;

public enum RaceDataDetailsView
{
    None,

    Session,

    Event,

    Race,

    Loading
}
