/*
 * Holds a start node's plug state, input state and raw byte value as bindable properties; each
 * setter passes its backing field to the base class's SetProperty.
 */
using LanviTia.Gen7.Swimming.Common.BaseClasses;
using LanviTia.Gen7.Swimming.Common.Enums;

namespace LanviTia.Gen7.Swimming.ClientWin32.DiagnosticsModule.Models;

public class StartNodeStatus : ModelBase
{
    private PlugState _plugState;
    private InputState _state;
    private byte _value;

    public PlugState PlugState
    {
        get => _plugState;
        set => SetProperty(ref _plugState, value);
    }

    public InputState State
    {
        get => _state;
        set => SetProperty(ref _state, value);
    }

    public byte Value
    {
        get => _value;
        set => SetProperty(ref _value, value);
    }
}
