/*
 * Adjusts the four event counters of one FirstPersonPlayerCommands sample by another sample's
 * counts. DecrementEvents subtracts a previous sample's counts and IncrementEvents adds another
 * sample's counts back. Move, look, hover and shift fields are left untouched.
 */
using Unity.NetCode;

namespace RalroLio {
    internal struct RalroLio_FirstPersonPlayerCommandsEventHelper : Unity.NetCode.IInputEventHelper<DORVILIN.Components.FirstPersonPlayerCommands> {
        /// <summary>
        /// Turns running totals into per-sample amounts: with JumpPressed.Count at 5 and a previous
        /// count of 3, the input is left with 2.
        /// </summary>
        public void DecrementEvents(ref DORVILIN.Components.FirstPersonPlayerCommands input, in DORVILIN.Components.FirstPersonPlayerCommands prevInput) {
            input.JumpPressed.Count -= prevInput.JumpPressed.Count;
            input.LeftClickPressed.Count -= prevInput.LeftClickPressed.Count;
            input.LeftClickReleased.Count -= prevInput.LeftClickReleased.Count;
            input.TeleportPressed.Count -= prevInput.TeleportPressed.Count;
        }
        /// <summary>
        /// Inverse of DecrementEvents: adding lastInput's counts back onto the sample turns the 2
        /// from the example above into 5 again.
        /// </summary>
        public void IncrementEvents(ref DORVILIN.Components.FirstPersonPlayerCommands input, in DORVILIN.Components.FirstPersonPlayerCommands lastInput) {
            input.JumpPressed.Count += lastInput.JumpPressed.Count;
            input.LeftClickPressed.Count += lastInput.LeftClickPressed.Count;
            input.LeftClickReleased.Count += lastInput.LeftClickReleased.Count;
            input.TeleportPressed.Count += lastInput.TeleportPressed.Count;
        }
        /// <summary>
        /// Interface entry points that forward to the public methods, so callers holding only
        /// IInputEventHelper run the same arithmetic.
        /// </summary>
        void Unity.NetCode.IInputEventHelper<DORVILIN.Components.FirstPersonPlayerCommands>.DecrementEvents(ref DORVILIN.Components.FirstPersonPlayerCommands inputData, in DORVILIN.Components.FirstPersonPlayerCommands prevInputData) { DecrementEvents(ref inputData, in prevInputData); }
        void Unity.NetCode.IInputEventHelper<DORVILIN.Components.FirstPersonPlayerCommands>.IncrementEvents(ref DORVILIN.Components.FirstPersonPlayerCommands inputData, in DORVILIN.Components.FirstPersonPlayerCommands lastInputData) { IncrementEvents(ref inputData, in lastInputData); }
    }
}
