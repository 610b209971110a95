/*
 * Declares the callbacks a mouse drag action receives: press, drag, plain move, button release,
 * and a parameterless end.
 */
using System.Windows.Input;

namespace StereonetWPF;

public interface IMouseDragAction
{
    void HandleStart(
        MouseButtonEventArgs e);

    void HandleDrag(
        MouseEventArgs e);

    void HandleMove(
        MouseEventArgs e);

    void HandleGracefulEnd(
        MouseButtonEventArgs e);

    void HandleExecutionEnd();
}
