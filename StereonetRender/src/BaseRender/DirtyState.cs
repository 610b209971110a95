/*
 * Tracks a dirty flag that only a Driver can set or clear, and raises BecameDirty when the flag
 * goes from clean to dirty. A holder keeps the Driver to itself and exposes the DirtyState, so
 * listeners can subscribe but cannot change the flag. While a suppression token is held, the event
 * is held back; disposing the token raises it once if the flag is dirty at that moment. The static
 * helpers assign a backing field and then mark one to four drivers dirty, and one set of them does
 * so only when the value changed.
 */
namespace StereonetRender.BaseRender
{
    /// <summary>
    /// Represents whether an object or data structure is "dirty", bubbling this dirty state up when it does.
    /// </summary>
    public sealed class DirtyState : ISuppressable
    {
        private bool isSuppressed = false;

        /// <summary>
        /// Private so that only the nested Driver can create an instance, which also lets Driver
        /// use the private IsDirty setter.
        /// </summary>
        private DirtyState()
        { }

        public bool IsDirty { get; private set; }

        public event Action BecameDirty;

        

        public IDisposable AcquireSuppressionToken()
        {
            return new SupressionToken(this);
        }


        private void BeginSupressedAction()
        {
            this.isSuppressed = true;
        }

        /// <summary>
        /// Example: two MakeDirty calls while suppressed set the flag but raise nothing; disposing
        /// the token then raises BecameDirty once.
        /// </summary>
        private void EndSuppressedAction()
        {
            this.isSuppressed = false;

            if (IsDirty)
            {
                this.BecameDirty?.Invoke();
            }
        }


        /// <summary>
        /// A readonly struct that holds only a reference, so copies passed by value to the helpers
        /// below still change the same DirtyState.
        /// </summary>
        public readonly struct Driver
        {
            public readonly DirtyState DirtyState;

            public Driver()
            {
                this.DirtyState = new DirtyState();
            }

            public void MakeClean()
            {
                // Clearing raises no event; the next MakeDirty is what notifies listeners again.
                this.DirtyState.IsDirty = false;
            }

            public void MakeDirty()
            {
                bool wasDirty = this.DirtyState.IsDirty;
                this.DirtyState.IsDirty = true;

                // Raises only on a clean-to-dirty transition, so a second MakeDirty before
                // MakeClean changes nothing and raises nothing.
                if (!this.DirtyState.isSuppressed && !wasDirty)
                {
                    DirtyState.BecameDirty?.Invoke();
                }
            }
        }

        private sealed class SupressionToken : IDisposable
        {
            private readonly DirtyState drawableObjectDirtyState;

            public SupressionToken(DirtyState drawableObjectDirtyState)
            {
                this.drawableObjectDirtyState = drawableObjectDirtyState;

                this.drawableObjectDirtyState.BeginSupressedAction();
            }

            public void Dispose()
            {
                drawableObjectDirtyState.EndSuppressedAction();
            }
        }


        public static void SetPropertyAndNotifyDirty<T>(ref T backingField, T newValue, Driver driver1)
        {
            backingField = newValue;
            driver1.MakeDirty();
        }

        public static void SetPropertyAndNotifyDirty<T>(ref T backingField, T newValue, Driver driver1, Driver driver2)
        {
            backingField = newValue;
            driver1.MakeDirty();
            driver2.MakeDirty();
        }

        public static void SetPropertyAndNotifyDirty<T>(ref T backingField, T newValue, Driver driver1, Driver driver2, Driver driver3)
        {
            backingField = newValue;
            driver1.MakeDirty();
            driver2.MakeDirty();
            driver3.MakeDirty();
        }

        public static void SetPropertyAndNotifyDirty<T>(ref T backingField, T newValue, Driver driver1, Driver driver2, Driver driver3, Driver driver4)
        {
            backingField = newValue;
            driver1.MakeDirty();
            driver2.MakeDirty();
            driver3.MakeDirty();
            driver4.MakeDirty();
        }



        public static void SetPropertyAndNotifyDirtyIfNotEqual<T>(ref T backingField, T newValue, Driver driver1)
        {
            // When backingField is null the ?? yields false, so the value is assigned and the
            // drivers are marked dirty even if newValue is also null; otherwise the field's Equals
            // decides.
            if (!(backingField?.Equals(newValue) ?? false))
            {
                backingField = newValue;
                driver1.MakeDirty();
            }
        }

        public static void SetPropertyAndNotifyDirtyIfNotEqual<T>(ref T backingField, T newValue, Driver driver1, Driver driver2)
        {
            if (!(backingField?.Equals(newValue) ?? false))
            {
                backingField = newValue;
                driver1.MakeDirty();
                driver2.MakeDirty();
            }
        }

        public static void SetPropertyAndNotifyDirtyIfNotEqual<T>(ref T backingField, T newValue, Driver driver1, Driver driver2, Driver driver3)
        {
            if (!(backingField?.Equals(newValue) ?? false))
            {
                backingField = newValue;
                driver1.MakeDirty();
                driver2.MakeDirty();
                driver3.MakeDirty();
            }
        }

        public static void SetPropertyAndNotifyDirtyIfNotEqual<T>(ref T backingField, T newValue, Driver driver1, Driver driver2, Driver driver3, Driver driver4)
        {
            if (!(backingField?.Equals(newValue) ?? false))
            {
                backingField = newValue;
                driver1.MakeDirty();
                driver2.MakeDirty();
                driver3.MakeDirty();
                driver4.MakeDirty();
            }
        }
    }
}
