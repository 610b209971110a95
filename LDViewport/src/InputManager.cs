using LDViewport;

namespace LDViewport
{
    /// <summary>
    /// Manages user input for GUI interactions.
    /// </summary>
    public class InputManager
    {
        /// <summary>
        /// Stores the previous input state for comparison.
        /// </summary>
        public Input PreviousInput;

        /// <summary>
        /// Stores the input state of the current frame.
        /// </summary>
        public Input CurrentInput;


        /// <summary>
        /// Tracks the id of the last ui item that was active.
        /// </summary>
        public string PreviousActiveItem = "";

        /// <summary>
        /// Tracks the id of the ui item that is active in the current frame.
        /// </summary>
        public string CurrentActiveItem = "";

        /// <summary>
        /// Updates the input state with the current frame's input.
        /// </summary>
        /// <param name="input">The input state for the current frame.</param>
        public void UpdateInput(Input input)
        {
            //Store the active widget as the last one we had, that one is going
            //to become what is the previous as we are now going to be
            //filling it with the latest active widget of the current frame.
            PreviousActiveItem = CurrentActiveItem;

            //Clear this up for the next time it is filled now
            //that we have stored the id of the ui item in the previous item
            CurrentActiveItem = "";

            //Store the last saved most recent input
            PreviousInput = CurrentInput;

            //Store the new input as the most recent input
            CurrentInput = input;
        }

        /// <summary>
        /// Determines whether any UI item is currently active.
        /// </summary>
        /// <returns>True if a UI item is active; otherwise, false.</returns>
        public bool IsAnyItemActive()
        {
            // An empty string marks "no item active"; ids must therefore never be empty.
            return CurrentActiveItem != "";
        }

        /// <summary>
        /// Gets the mouse position difference from the previous frame to the current frame.
        /// </summary>
        /// <returns>The difference in mouse position between the previous and current frames.</returns>
        public Vector2 GetMouseDelta()
        {
            // Before a second UpdateInput, PreviousInput still holds its default, so the first
            // delta is measured from that default position.
            return CurrentInput.MousePosition - PreviousInput.MousePosition;
        }

        /// <summary>
        /// Determines whether a specified mouse button is currently being pressed.
        /// </summary>
        /// <param name="button">The mouse button to check.</param>
        /// <returns>True if the specified mouse button is currently pressed; otherwise, false.</returns>
        public bool IsMouseDown(MouseButton button)
        {
            // Requires every bit of button to be set, so a combined flag value is true only when
            // all of those buttons are held.
            return (CurrentInput.MouseButtonsDown & button) == button;
        }

        /// <summary>
        /// Determines whether a specified mouse button was pressed down in the current frame but
        /// not in the previous frame.
        /// </summary>
        /// <param name="button">The mouse button to check.</param>
        /// <returns>True if the mouse button was newly pressed; otherwise, false.</returns>
        public bool IsMouseJustDown(MouseButton button)
        {
            // Edge detection depends on PreviousInput being exactly one frame old; calling
            // UpdateInput twice per frame would hide presses and releases.
            bool down_in_prev_frame = (PreviousInput.MouseButtonsDown & button) == button;
            bool down_in_cur_frame = (CurrentInput.MouseButtonsDown & button) == button;
            return
                !down_in_prev_frame && down_in_cur_frame;
        }

        /// <summary>
        /// Determines whether a specified mouse button was released in the current frame
        /// but was pressed in the previous frame.
        /// </summary>
        /// <param name="button">The mouse button to check.</param>
        /// <returns>True if the mouse button was just released; otherwise, false.</returns>
        public bool IsMouseJustReleased(MouseButton button)
        {
            bool down_in_prev_frame = (PreviousInput.MouseButtonsDown & button) == button;
            bool down_in_cur_frame = (CurrentInput.MouseButtonsDown & button) == button;
            return down_in_prev_frame && !down_in_cur_frame;
        }

        /// <summary>
        /// Gets the mouse scroll delta value for the current frame.
        /// </summary>
        /// <returns>The scroll delta value.</returns>
        public float GetScrollDelta()
        {
            // Read straight from the current frame's input, not from the difference against the
            // previous frame.
            return CurrentInput.ScrollDelta;
        }

        /// <summary>
        /// Gets the current mouse position.
        /// </summary>
        /// <returns>The current mouse position.</returns>
        public Vector2 GetMousePosition()
        {
            return CurrentInput.MousePosition;
        }
    }
}
