/*
 * Holds the diagnostic picture of every timing input at both ends of one lane and routes updates
 * into it by end and input kind. Each end has six inputs: pad (addressed as Swimmerless), buttons
 * A, B and C, Rjp and start (addressed as StartPlug). Each input carries a detected type, an
 * InputState and a raw byte value, and the start input also carries a PlugState. Callers reach a
 * slot through SetDetectedType, SetState and SetValue, which take a TimingEventEnd and a
 * TimingEventType and switch to the matching property. ClearAllDetected, SetAllDetected and
 * ClearAllValues are built only from those dispatchers plus direct plug-state writes, and every
 * write goes through ModelBase.SetProperty.
 */
using LanviTia.Gen7.Swimming.Common.BaseClasses;
using LanviTia.Gen7.Swimming.Common.Enums;

namespace LanviTia.Gen7.Swimming.ClientWin32.DiagnosticsModule.Models;

/// <summary>
/// One instance describes one lane, and all its state lives in the backing fields below. The
/// methods at the end write only through the public properties, never the fields, so each change
/// passes through the base class's SetProperty.
/// </summary>
public class LaneInputStatus : ModelBase
{
    /// <summary>
    /// Kept apart from _laneNumber; nothing in this class derives one from the other, so whoever
    /// fills the model must set both.
    /// </summary>
    private int _displayLaneNumber = 0;
    /// <summary>
    /// Each input has the same three fields: detected type, input state and raw byte value.
    /// Near-end and far-end copies have identical shapes, so any new input needs fields, properties
    /// and a case in every dispatcher, for both ends.
    /// </summary>
    private TimingEventType _farEndButtonADetectedInputType;
    private InputState _farEndButtonAInputState;
    private byte _farEndButtonAValue;
    private TimingEventType _farEndButtonBDetectedInputType;
    private InputState _farEndButtonBInputState;
    private byte _farEndButtonBValue;
    private TimingEventType _farEndButtonCDetectedInputType;
    private InputState _farEndButtonCInputState;
    private byte _farEndButtonCValue;
    private TimingEventType _farEndPadDetectedInputType;
    private InputState _farEndPadInputState;
    private byte _farEndPadValue;
    private TimingEventType _farEndRjpDetectedInputType;
    private InputState _farEndRjpInputState;
    private byte _farEndRjpValue;
    private TimingEventType _farEndStartDetectedInputType;
    private InputState _farEndStartInputState;
    /// <summary>
    /// Only the two start inputs have a plug state. SetDetectedType derives it from the detected
    /// type it is given, and the bulk methods overwrite it afterwards.
    /// </summary>
    private PlugState _farEndStartPlugState;
    private byte _farEndStartValue;
    /// <summary>
    /// Stored here for binding only; no method in this class reads or changes it.
    /// </summary>
    private bool _isHidden;
    private int _laneNumber = 0;
    private TimingEventType _nearEndButtonADetectedInputType;
    private InputState _nearEndButtonAInputState;
    private byte _nearEndButtonAValue;
    private TimingEventType _nearEndButtonBDetectedInputType;
    private InputState _nearEndButtonBInputState;
    private byte _nearEndButtonBValue;
    private TimingEventType _nearEndButtonCDetectedInputType;
    private InputState _nearEndButtonCInputState;
    private byte _nearEndButtonCValue;
    private TimingEventType _nearEndPadDetectedInputType;
    private InputState _nearEndPadInputState;
    private byte _nearEndPadValue;
    private TimingEventType _nearEndRjpDetectedInputType;
    private InputState _nearEndRjpInputState;
    private byte _nearEndRjpValue;
    private TimingEventType _nearEndStartDetectedInputType;
    private InputState _nearEndStartInputState;
    private PlugState _nearEndStartPlugState;
    private byte _nearEndStartValue;

    /// <summary>
    /// Both lane-number properties default to 0 until a caller assigns them.
    /// </summary>
    public int DisplayLaneNumber
    {
        get => _displayLaneNumber;
        set => SetProperty(ref _displayLaneNumber, value);
    }

    /// <summary>
    /// For buttons B and C, SetDetectedType folds B and C to ButtonA first. So the ButtonB and
    /// ButtonC detected-type properties only receive ButtonA, never B or C, when written through
    /// that method.
    /// </summary>
    public TimingEventType FarEndButtonADetectedInputType
    {
        get => _farEndButtonADetectedInputType;
        set => SetProperty(ref _farEndButtonADetectedInputType, value);
    }

    public InputState FarEndButtonAInputState
    {
        get => _farEndButtonAInputState;
        set => SetProperty(ref _farEndButtonAInputState, value);
    }

    public byte FarEndButtonAValue
    {
        get => _farEndButtonAValue;
        set => SetProperty(ref _farEndButtonAValue, value);
    }

    public TimingEventType FarEndButtonBDetectedInputType
    {
        get => _farEndButtonBDetectedInputType;
        set => SetProperty(ref _farEndButtonBDetectedInputType, value);
    }

    public InputState FarEndButtonBInputState
    {
        get => _farEndButtonBInputState;
        set => SetProperty(ref _farEndButtonBInputState, value);
    }

    public byte FarEndButtonBValue
    {
        get => _farEndButtonBValue;
        set => SetProperty(ref _farEndButtonBValue, value);
    }

    public TimingEventType FarEndButtonCDetectedInputType
    {
        get => _farEndButtonCDetectedInputType;
        set => SetProperty(ref _farEndButtonCDetectedInputType, value);
    }

    public InputState FarEndButtonCInputState
    {
        get => _farEndButtonCInputState;
        set => SetProperty(ref _farEndButtonCInputState, value);
    }

    public byte FarEndButtonCValue
    {
        get => _farEndButtonCValue;
        set => SetProperty(ref _farEndButtonCValue, value);
    }

    /// <summary>
    /// The pad properties are the ones the dispatchers select with TimingEventType.Swimmerless. No
    /// case uses a separate pad value.
    /// </summary>
    public TimingEventType FarEndPadDetectedInputType
    {
        get => _farEndPadDetectedInputType;
        set => SetProperty(ref _farEndPadDetectedInputType, value);
    }

    public InputState FarEndPadInputState
    {
        get => _farEndPadInputState;
        set => SetProperty(ref _farEndPadInputState, value);
    }

    public byte FarEndPadValue
    {
        get => _farEndPadValue;
        set => SetProperty(ref _farEndPadValue, value);
    }

    public TimingEventType FarEndRjpDetectedInputType
    {
        get => _farEndRjpDetectedInputType;
        set => SetProperty(ref _farEndRjpDetectedInputType, value);
    }

    public InputState FarEndRjpInputState
    {
        get => _farEndRjpInputState;
        set => SetProperty(ref _farEndRjpInputState, value);
    }

    public byte FarEndRjpValue
    {
        get => _farEndRjpValue;
        set => SetProperty(ref _farEndRjpValue, value);
    }

    /// <summary>
    /// This property is written only as TimingEventType.StartPlug by SetDetectedType, whatever
    /// detected type the caller passes. The caller's value shows up only in FarEndStartPlugState.
    /// </summary>
    public TimingEventType FarEndStartDetectedInputType
    {
        get => _farEndStartDetectedInputType;
        set => SetProperty(ref _farEndStartDetectedInputType, value);
    }

    public InputState FarEndStartInputState
    {
        get => _farEndStartInputState;
        set => SetProperty(ref _farEndStartInputState, value);
    }

    public PlugState FarEndStartPlugState
    {
        get => _farEndStartPlugState;
        set => SetProperty(ref _farEndStartPlugState, value);
    }

    /// <summary>
    /// Set through SetValue with TimingEventType.StartPlug, and reset to 0 by ClearAllValues.
    /// </summary>
    public byte FarEndStartValue
    {
        get => _farEndStartValue;
        set => SetProperty(ref _farEndStartValue, value);
    }

    public bool IsHidden
    {
        get => _isHidden;
        set => SetProperty(ref _isHidden, value);
    }

    public int LaneNumber
    {
        get => _laneNumber;
        set => SetProperty(ref _laneNumber, value);
    }

    public TimingEventType NearEndButtonADetectedInputType
    {
        get => _nearEndButtonADetectedInputType;
        set => SetProperty(ref _nearEndButtonADetectedInputType, value);
    }

    public InputState NearEndButtonAInputState
    {
        get => _nearEndButtonAInputState;
        set => SetProperty(ref _nearEndButtonAInputState, value);
    }

    public byte NearEndButtonAValue
    {
        get => _nearEndButtonAValue;
        set => SetProperty(ref _nearEndButtonAValue, value);
    }

    public TimingEventType NearEndButtonBDetectedInputType
    {
        get => _nearEndButtonBDetectedInputType;
        set => SetProperty(ref _nearEndButtonBDetectedInputType, value);
    }

    public InputState NearEndButtonBInputState
    {
        get => _nearEndButtonBInputState;
        set => SetProperty(ref _nearEndButtonBInputState, value);
    }

    public byte NearEndButtonBValue
    {
        get => _nearEndButtonBValue;
        set => SetProperty(ref _nearEndButtonBValue, value);
    }

    public TimingEventType NearEndButtonCDetectedInputType
    {
        get => _nearEndButtonCDetectedInputType;
        set => SetProperty(ref _nearEndButtonCDetectedInputType, value);
    }

    public InputState NearEndButtonCInputState
    {
        get => _nearEndButtonCInputState;
        set => SetProperty(ref _nearEndButtonCInputState, value);
    }

    public byte NearEndButtonCValue
    {
        get => _nearEndButtonCValue;
        set => SetProperty(ref _nearEndButtonCValue, value);
    }

    public TimingEventType NearEndPadDetectedInputType
    {
        get => _nearEndPadDetectedInputType;
        set => SetProperty(ref _nearEndPadDetectedInputType, value);
    }

    public InputState NearEndPadInputState
    {
        get => _nearEndPadInputState;
        set => SetProperty(ref _nearEndPadInputState, value);
    }

    public byte NearEndPadValue
    {
        get => _nearEndPadValue;
        set => SetProperty(ref _nearEndPadValue, value);
    }

    public TimingEventType NearEndRjpDetectedInputType
    {
        get => _nearEndRjpDetectedInputType;
        set => SetProperty(ref _nearEndRjpDetectedInputType, value);
    }

    public InputState NearEndRjpInputState
    {
        get => _nearEndRjpInputState;
        set => SetProperty(ref _nearEndRjpInputState, value);
    }

    public byte NearEndRjpValue
    {
        get => _nearEndRjpValue;
        set => SetProperty(ref _nearEndRjpValue, value);
    }

    /// <summary>
    /// Mirrors FarEndStartDetectedInputType: SetDetectedType always stores StartPlug here, and the
    /// passed detected type decides only NearEndStartPlugState.
    /// </summary>
    public TimingEventType NearEndStartDetectedInputType
    {
        get => _nearEndStartDetectedInputType;
        set => SetProperty(ref _nearEndStartDetectedInputType, value);
    }

    public InputState NearEndStartInputState
    {
        get => _nearEndStartInputState;
        set => SetProperty(ref _nearEndStartInputState, value);
    }

    public PlugState NearEndStartPlugState
    {
        get => _nearEndStartPlugState;
        set => SetProperty(ref _nearEndStartPlugState, value);
    }

    public byte NearEndStartValue
    {
        get => _nearEndStartValue;
        set => SetProperty(ref _nearEndStartValue, value);
    }

    /// <summary>
    /// Resets the detection display for all twelve inputs. Pad, buttons and Rjp get NotDetected,
    /// the start inputs keep StartPlug as their type, and both plug states end as Unknown. Values
    /// and input states are left alone; ClearAllValues covers those.
    /// </summary>
    public void ClearAllDetected()
    {
        SetDetectedType(TimingEventEnd.NearEnd, TimingEventType.Swimmerless, TimingEventType.NotDetected);
        SetDetectedType(TimingEventEnd.NearEnd, TimingEventType.ButtonA, TimingEventType.NotDetected);
        SetDetectedType(TimingEventEnd.NearEnd, TimingEventType.ButtonB, TimingEventType.NotDetected);
        SetDetectedType(TimingEventEnd.NearEnd, TimingEventType.ButtonC, TimingEventType.NotDetected);
        SetDetectedType(TimingEventEnd.NearEnd, TimingEventType.Rjp, TimingEventType.NotDetected);
        SetDetectedType(TimingEventEnd.NearEnd, TimingEventType.StartPlug, TimingEventType.StartPlug);
        SetDetectedType(TimingEventEnd.FarEnd, TimingEventType.Swimmerless, TimingEventType.NotDetected);
        SetDetectedType(TimingEventEnd.FarEnd, TimingEventType.ButtonA, TimingEventType.NotDetected);
        SetDetectedType(TimingEventEnd.FarEnd, TimingEventType.ButtonB, TimingEventType.NotDetected);
        SetDetectedType(TimingEventEnd.FarEnd, TimingEventType.ButtonC, TimingEventType.NotDetected);
        SetDetectedType(TimingEventEnd.FarEnd, TimingEventType.Rjp, TimingEventType.NotDetected);
        SetDetectedType(TimingEventEnd.FarEnd, TimingEventType.StartPlug, TimingEventType.StartPlug);
        // These writes must come after the SetDetectedType calls. Those calls left both plug
        // states at PlugIn, and moving these lines earlier would leave the cleared model showing a
        // plugged-in start.
        NearEndStartPlugState = PlugState.Unknown;
        FarEndStartPlugState = PlugState.Unknown;
    }

    /// <summary>
    /// Puts every input at both ends back to value 0 and InputState.Fall. Detected types and plug
    /// states are not touched, so a full reset needs this plus ClearAllDetected.
    /// </summary>
    public void ClearAllValues()
    {
        // Values are cleared first, then states, through the same end and type routing as live
        // updates. Each of the twelve inputs therefore gets exactly one SetValue and one SetState
        // call.
        SetValue(TimingEventEnd.NearEnd, TimingEventType.Swimmerless, 0);
        SetValue(TimingEventEnd.NearEnd, TimingEventType.ButtonA, 0);
        SetValue(TimingEventEnd.NearEnd, TimingEventType.ButtonB, 0);
        SetValue(TimingEventEnd.NearEnd, TimingEventType.ButtonC, 0);
        SetValue(TimingEventEnd.NearEnd, TimingEventType.Rjp, 0);
        SetValue(TimingEventEnd.NearEnd, TimingEventType.StartPlug, 0);
        SetValue(TimingEventEnd.FarEnd, TimingEventType.Swimmerless, 0);
        SetValue(TimingEventEnd.FarEnd, TimingEventType.ButtonA, 0);
        SetValue(TimingEventEnd.FarEnd, TimingEventType.ButtonB, 0);
        SetValue(TimingEventEnd.FarEnd, TimingEventType.ButtonC, 0);
        SetValue(TimingEventEnd.FarEnd, TimingEventType.Rjp, 0);
        SetValue(TimingEventEnd.FarEnd, TimingEventType.StartPlug, 0);
        SetState(TimingEventEnd.NearEnd, TimingEventType.Swimmerless, InputState.Fall);
        SetState(TimingEventEnd.NearEnd, TimingEventType.ButtonA, InputState.Fall);
        SetState(TimingEventEnd.NearEnd, TimingEventType.ButtonB, InputState.Fall);
        SetState(TimingEventEnd.NearEnd, TimingEventType.ButtonC, InputState.Fall);
        SetState(TimingEventEnd.NearEnd, TimingEventType.Rjp, InputState.Fall);
        SetState(TimingEventEnd.NearEnd, TimingEventType.StartPlug, InputState.Fall);
        SetState(TimingEventEnd.FarEnd, TimingEventType.Swimmerless, InputState.Fall);
        SetState(TimingEventEnd.FarEnd, TimingEventType.ButtonA, InputState.Fall);
        SetState(TimingEventEnd.FarEnd, TimingEventType.ButtonB, InputState.Fall);
        SetState(TimingEventEnd.FarEnd, TimingEventType.ButtonC, InputState.Fall);
        SetState(TimingEventEnd.FarEnd, TimingEventType.Rjp, InputState.Fall);
        SetState(TimingEventEnd.FarEnd, TimingEventType.StartPlug, InputState.Fall);
    }

    /// <summary>
    /// Marks every input at both ends as detected. Each slot gets its own type, except buttons B
    /// and C, which get ButtonA to match the folding in SetDetectedType. Both plug states end as
    /// Unknown.
    /// </summary>
    public void SetAllDetected()
    {
        SetDetectedType(TimingEventEnd.NearEnd, TimingEventType.Swimmerless, TimingEventType.Swimmerless);
        SetDetectedType(TimingEventEnd.NearEnd, TimingEventType.ButtonA, TimingEventType.ButtonA);
        // Passing ButtonB instead would give the same result, since SetDetectedType turns ButtonB
        // into ButtonA before storing it.
        SetDetectedType(TimingEventEnd.NearEnd, TimingEventType.ButtonB, TimingEventType.ButtonA);
        SetDetectedType(TimingEventEnd.NearEnd, TimingEventType.ButtonC, TimingEventType.ButtonA);
        SetDetectedType(TimingEventEnd.NearEnd, TimingEventType.Rjp, TimingEventType.Rjp);
        SetDetectedType(TimingEventEnd.NearEnd, TimingEventType.StartPlug, TimingEventType.StartPlug);
        SetDetectedType(TimingEventEnd.FarEnd, TimingEventType.Swimmerless, TimingEventType.Swimmerless);
        SetDetectedType(TimingEventEnd.FarEnd, TimingEventType.ButtonA, TimingEventType.ButtonA);
        SetDetectedType(TimingEventEnd.FarEnd, TimingEventType.ButtonB, TimingEventType.ButtonA);
        SetDetectedType(TimingEventEnd.FarEnd, TimingEventType.ButtonC, TimingEventType.ButtonA);
        SetDetectedType(TimingEventEnd.FarEnd, TimingEventType.Rjp, TimingEventType.Rjp);
        SetDetectedType(TimingEventEnd.FarEnd, TimingEventType.StartPlug, TimingEventType.StartPlug);
        // As in ClearAllDetected, this overrides the PlugIn that the StartPlug calls above just
        // set. Both bulk detection methods therefore finish with the plug states at Unknown.
        NearEndStartPlugState = PlugState.Unknown;
        FarEndStartPlugState = PlugState.Unknown;
    }

    /// <summary>
    /// Routes a detected type to the slot named by end and type. An end or type not matched by a
    /// case leaves every property unchanged, with no error. For example, FarEnd with ButtonC and
    /// ButtonB stores ButtonA in FarEndButtonCDetectedInputType.
    /// </summary>
    public void SetDetectedType(TimingEventEnd end, TimingEventType type, TimingEventType detectedType)
    {
        // The fold happens before the switch, so it applies to every slot. Pad, Rjp or ButtonA
        // slots given ButtonB or ButtonC also end up holding ButtonA.
        if (detectedType == TimingEventType.ButtonB || detectedType == TimingEventType.ButtonC)
        {
            detectedType = TimingEventType.ButtonA;
        }

        switch (end)
        {
            case TimingEventEnd.NearEnd:
                switch (type)
                {
                    case TimingEventType.Swimmerless:
                        NearEndPadDetectedInputType = detectedType;
                        break;

                    case TimingEventType.ButtonA:
                        NearEndButtonADetectedInputType = detectedType;
                        break;

                    case TimingEventType.ButtonB:
                        NearEndButtonBDetectedInputType = detectedType;
                        break;

                    case TimingEventType.ButtonC:
                        NearEndButtonCDetectedInputType = detectedType;
                        break;

                    case TimingEventType.Rjp:
                        NearEndRjpDetectedInputType = detectedType;
                        break;

                    // For the start input the detected type is not stored; it only selects the
                    // plug state. For example, NearEnd with StartPlug and None gives Unknown plus
                    // a StartPlug type, while NearEnd with StartPlug and Rjp gives PlugIn plus a
                    // StartPlug type.
                    case TimingEventType.StartPlug:
                        // Only None counts as unplugged here. Any other value, including
                        // NotDetected or the folded ButtonA, sets PlugIn.
                        if (detectedType == TimingEventType.None)
                        {
                            NearEndStartPlugState = PlugState.Unknown;
                        }
                        else
                        {
                            NearEndStartPlugState = PlugState.PlugIn;
                        }

                        // Written after the plug state, and always as StartPlug, so the start
                        // slot's type stays fixed whatever detectedType was passed in.
                        NearEndStartDetectedInputType = TimingEventType.StartPlug;
                        break;
                }

                break;

            // Same mapping as the near-end branch, applied to the far-end properties.
            case TimingEventEnd.FarEnd:
                switch (type)
                {
                    case TimingEventType.Swimmerless:
                        FarEndPadDetectedInputType = detectedType;
                        break;

                    case TimingEventType.ButtonA:
                        FarEndButtonADetectedInputType = detectedType;
                        break;

                    case TimingEventType.ButtonB:
                        FarEndButtonBDetectedInputType = detectedType;
                        break;

                    case TimingEventType.ButtonC:
                        FarEndButtonCDetectedInputType = detectedType;
                        break;

                    case TimingEventType.Rjp:
                        FarEndRjpDetectedInputType = detectedType;
                        break;

                    // The far-end start input follows the same rule: None gives Unknown, any other
                    // value gives PlugIn, and the detected type is fixed at StartPlug.
                    case TimingEventType.StartPlug:
                        if (detectedType == TimingEventType.None)
                        {
                            FarEndStartPlugState = PlugState.Unknown;
                        }
                        else
                        {
                            FarEndStartPlugState = PlugState.PlugIn;
                        }

                        FarEndStartDetectedInputType = TimingEventType.StartPlug;
                        break;
                }

                break;
        }
    }

    /// <summary>
    /// Stores an InputState in the slot named by end and type, without changing the value passed
    /// in. Unmatched ends or types are ignored silently. ClearAllValues uses this to put all twelve
    /// slots to Fall.
    /// </summary>
    public void SetState(TimingEventEnd end, TimingEventType type, InputState state)
    {
        switch (end)
        {
            case TimingEventEnd.NearEnd:
                switch (type)
                {
                    case TimingEventType.Swimmerless:
                        NearEndPadInputState = state;
                        break;

                    case TimingEventType.ButtonA:
                        NearEndButtonAInputState = state;
                        break;

                    case TimingEventType.ButtonB:
                        NearEndButtonBInputState = state;
                        break;

                    case TimingEventType.ButtonC:
                        NearEndButtonCInputState = state;
                        break;

                    case TimingEventType.Rjp:
                        NearEndRjpInputState = state;
                        break;

                    // Unlike SetDetectedType, the start input here takes the given state as is,
                    // and its plug state is not touched.
                    case TimingEventType.StartPlug:
                        NearEndStartInputState = state;
                        break;
                }

                break;

            case TimingEventEnd.FarEnd:
                switch (type)
                {
                    case TimingEventType.Swimmerless:
                        FarEndPadInputState = state;
                        break;

                    case TimingEventType.ButtonA:
                        FarEndButtonAInputState = state;
                        break;

                    case TimingEventType.ButtonB:
                        FarEndButtonBInputState = state;
                        break;

                    case TimingEventType.ButtonC:
                        FarEndButtonCInputState = state;
                        break;

                    case TimingEventType.Rjp:
                        FarEndRjpInputState = state;
                        break;

                    case TimingEventType.StartPlug:
                        FarEndStartInputState = state;
                        break;
                }

                break;
        }
    }

    /// <summary>
    /// Stores the raw byte for the slot named by end and type. The byte is copied unchanged, with
    /// no scaling or range check beyond the byte type itself, and an unmatched end or type changes
    /// nothing. For example, NearEnd with Rjp and 5 sets NearEndRjpValue to 5.
    /// </summary>
    public void SetValue(TimingEventEnd end, TimingEventType type, byte value)
    {
        switch (end)
        {
            case TimingEventEnd.NearEnd:
                switch (type)
                {
                    case TimingEventType.Swimmerless:
                        NearEndPadValue = value;
                        break;

                    case TimingEventType.ButtonA:
                        NearEndButtonAValue = value;
                        break;

                    case TimingEventType.ButtonB:
                        NearEndButtonBValue = value;
                        break;

                    case TimingEventType.ButtonC:
                        NearEndButtonCValue = value;
                        break;

                    case TimingEventType.Rjp:
                        NearEndRjpValue = value;
                        break;

                    // The start input's value is kept apart from its plug state. Setting a value
                    // never changes PlugState, and only SetDetectedType or a direct write does.
                    case TimingEventType.StartPlug:
                        NearEndStartValue = value;
                        break;
                }

                break;

            case TimingEventEnd.FarEnd:
                switch (type)
                {
                    case TimingEventType.Swimmerless:
                        FarEndPadValue = value;
                        break;

                    case TimingEventType.ButtonA:
                        FarEndButtonAValue = value;
                        break;

                    case TimingEventType.ButtonB:
                        FarEndButtonBValue = value;
                        break;

                    case TimingEventType.ButtonC:
                        FarEndButtonCValue = value;
                        break;

                    case TimingEventType.Rjp:
                        FarEndRjpValue = value;
                        break;

                    case TimingEventType.StartPlug:
                        FarEndStartValue = value;
                        break;
                }

                break;
        }
    }
}
