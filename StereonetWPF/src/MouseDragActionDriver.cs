/*
 * Forwards left-button press, mouse move and release on one element to every registered drag
 * action. Pressing captures the mouse, so moves and the release outside the element still arrive.
 * Moves count as drags only between press and release. Adding or removing an action first ends any
 * drag in progress.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
namespace StereonetWPF;

public class MouseDragActionDriver
{
    private UIElement ToTrack;
    private bool isMouseDown;

    private readonly List<IMouseDragAction> registeredDragActions = new();

    public MouseDragActionDriver(UIElement ToTrack)
    {
        this.ToTrack = ToTrack;
        ToTrack.PreviewMouseLeftButtonDown += Start;
        ToTrack.MouseMove += Move;
        ToTrack.PreviewMouseLeftButtonUp += End;
    }

    public void AddMouseDragAction(IMouseDragAction action)
    {
        // Ends the current interaction for the actions registered so far, so the new action never
        // sees a drag that began before it was added.
        Execute();
        registeredDragActions.Add(action);
    }

    public void RemoveMouseDragAction(IMouseDragAction action)
    {
        // Runs before removal, so the removed action still receives HandleExecutionEnd.
        Execute();
        registeredDragActions.Remove(action);
    }

    private void Start(object sender, MouseButtonEventArgs e)
    {
        Mouse.Capture(ToTrack);
        isMouseDown = true;
        registeredDragActions.ForEach(x => x.HandleStart(e));
    }

    private void Move(object sender, MouseEventArgs e)
    {
        if (isMouseDown)
        {
            registeredDragActions.ForEach(x => x.HandleDrag(e));
        }
        else
        {
            registeredDragActions.ForEach(x => x.HandleMove(e));
        }
    }

    private void End(object sender, MouseButtonEventArgs e)
    {
        isMouseDown = false;
        registeredDragActions.ForEach(x => x.HandleGracefulEnd(e));

        Mouse.Capture(null);
    }

    private void Execute()
    {
        // Unlike End, this calls HandleExecutionEnd rather than HandleGracefulEnd, and it runs
        // even when no button is down.
        isMouseDown = false;
        registeredDragActions.ForEach(x => x.HandleExecutionEnd());
        Mouse.Capture(null);
    }
}
