/*
 * Defines the race screen's shortcuts once, as static properties built when the class is first
 * used. Single-step shortcuts come from Gesture, which fixes each KeyGesture's display text in the
 * culture current at that moment. The per-lane shortcuts come from LaneChord, which builds a
 * two-step key sequence whose text ends in the lane placeholder.
 */
using System.Globalization;
using System.Windows.Input;

using LanviTia.KeySequenceLibrary;

namespace LanviTia.Gen7.Swimming.WpfCommon.Helpers
{
    /// <summary>
    /// The keyboard shortcuts of the race screen. Single shortcuts are key gestures; the lane chords are
    /// key sequences completed by the lane number (shown as "Lane #").
    /// </summary>
    public static class KeyGestures
    {
        /// <summary>
        /// Appended after the first step's text, so the second step reads as the lane number.
        /// </summary>
        private const string LaneSuffix = ", Lane #";

        /// <summary>
        /// Adding Shift to the same key gives the reverse step; the heat gestures below follow the
        /// same pattern.
        /// </summary>
        public static KeyGesture NextEventNavigationGesture { get; } = Gesture(Key.E, ModifierKeys.Control);

        public static KeyGesture PrevEventNavigationGesture { get; } = Gesture(Key.E, ModifierKeys.Control | ModifierKeys.Shift);

        public static KeyGesture NextHeatNavigationGesture { get; } = Gesture(Key.H, ModifierKeys.Control);

        public static KeyGesture PrevHeatNavigationGesture { get; } = Gesture(Key.H, ModifierKeys.Control | ModifierKeys.Shift);

        public static KeyGesture ManualStartGesture { get; } = Gesture(Key.G, ModifierKeys.Control);

        public static KeyGesture ResetGesture { get; } = Gesture(Key.R, ModifierKeys.Control);

        /// <summary>
        /// The Shift versions of S and F are single gestures, separate from the Control-only S and
        /// F lane chords below.
        /// </summary>
        public static KeyGesture SplitArmAllGesture { get; } = Gesture(Key.S, ModifierKeys.Control | ModifierKeys.Shift);

        public static KeyGesture FinishArmAllGesture { get; } = Gesture(Key.F, ModifierKeys.Control | ModifierKeys.Shift);

        public static KeyGesture ScoreboardClearLanesGesture { get; } = Gesture(Key.C, ModifierKeys.Control | ModifierKeys.Shift);

        public static KeySequenceGesture ToggleLaneGesture { get; } = LaneChord(Key.L, ModifierKeys.Control);

        public static KeySequenceGesture DisqualifyGesture { get; } = LaneChord(Key.D, ModifierKeys.Control);

        public static KeySequenceGesture SplitArmGesture { get; } = LaneChord(Key.S, ModifierKeys.Control);

        public static KeySequenceGesture FinishArmGesture { get; } = LaneChord(Key.F, ModifierKeys.Control);

        /// <summary>
        /// Add and Subtract take no modifier and pass their own text, so the list shows "+, Lane #"
        /// and "-, Lane #" rather than the keys' default names.
        /// </summary>
        public static KeySequenceGesture PlusTouchAddGesture { get; } = LaneChord(Key.Add, ModifierKeys.None, "+");

        public static KeySequenceGesture PlusTouchAlphaGesture { get; } = LaneChord(Key.P, ModifierKeys.Control);

        public static KeySequenceGesture MinusTouchSubtractGesture { get; } = LaneChord(Key.Subtract, ModifierKeys.None, "-");

        public static KeySequenceGesture MinusTouchAlphaGesture { get; } = LaneChord(Key.M, ModifierKeys.Control);

        // The display string is given explicitly: it is what the shortcut list shows and what the shell
        // matches when a binding is unregistered.
        private static KeyGesture Gesture(Key key, ModifierKeys modifiers) =>
            new(key, modifiers, new KeyGesture(key, modifiers).GetDisplayStringForCulture(CultureInfo.CurrentCulture));

        /// <summary>
        /// When keyText is given, it replaces the text the key sequence would produce by itself;
        /// the lane suffix is added either way.
        /// </summary>
        private static KeySequenceGesture LaneChord(Key key, ModifierKeys modifiers, string keyText = null) =>
            new(modifiers, key) { DisplayString = (keyText ?? new KeySequenceGesture(modifiers, key).DisplayString) + LaneSuffix };
    }
}
