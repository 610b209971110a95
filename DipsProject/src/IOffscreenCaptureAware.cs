using System;

namespace DipsProject;

/// <summary>
/// A view whose capture callbacks may be swapped for an off-screen capture and put back afterwards.
/// </summary>
public interface IOffscreenCaptureAware
{
    /// <summary>
    /// Returns an action that puts back the capture callbacks as they are now.
    /// </summary>
    Action GetCallbackRestoreAction();
}
