namespace Stereonet3D
{
    using OpenTK.Wpf;

    public class OpenTKWpfContext : IOpenGLContext
    {
        private readonly GLWpfControl glControl;
        /// <summary>
        /// The static field records which context was made current last, and it is shared by every
        /// instance.
        /// </summary>
        private static IOpenGLContext? _currentContext = null;

        public OpenTKWpfContext(GLWpfControl glControl)
        {
            this.glControl = glControl ?? throw new ArgumentNullException(nameof(glControl));
        }

        public void MakeCurrent()
        {
            // Skip if already current - avoid unnecessary context switching
            if (ReferenceEquals(_currentContext, this))
            {
                return;
            }

            // Only make current if context exists and is valid
            if (glControl?.Context != null)
            {
                glControl.Context.MakeCurrent();
                _currentContext = this;
            }
        }

        // Forces a context switch even if this context is already marked current
        public void ForceMakeCurrent()
        {
            // Clearing the cached context makes the ReferenceEquals shortcut fail, so MakeCurrent
            // always calls into GL.
            _currentContext = null; // Force context switch
            MakeCurrent();
        }
    }
}
