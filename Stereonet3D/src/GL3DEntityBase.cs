/*
 * Base for drawable 3D entities that tracks visibility and raises InvalidateRequested when it
 * changes; subclasses supply Draw and Shader.
 */
using System;

namespace Stereonet3D
{
    public abstract class GL3DEntityBase : I3DEntity
    {
        public abstract void Draw(Shader shader);
        public event Action? InvalidateRequested;
        
        private bool _isVisible = true;
        public virtual bool IsVisible 
        { 
            get => _isVisible; 
            set 
            {
                // Assigning the current value does nothing, so no redundant invalidation is
                // raised; OnVisibilityChanged runs before the event.
                if (_isVisible != value)
                {
                    _isVisible = value;
                    OnVisibilityChanged(value);
                    OnInvalidateRequested();
                }
            }
        }

        protected virtual void OnInvalidateRequested()
            => InvalidateRequested?.Invoke();

        protected virtual void OnVisibilityChanged(bool isVisible)
        {
        }
        
        public abstract Shader Shader { get; }
        public virtual void Dispose() { }
    }
}
