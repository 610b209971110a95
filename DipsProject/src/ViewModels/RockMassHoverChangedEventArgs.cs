/*
 * Carries a RockMassHoverTarget to hover-change handlers; the target is fixed at construction.
 */
using System;

namespace DipsProject.ViewModels
{
    public sealed class RockMassHoverChangedEventArgs : EventArgs
    {
        public RockMassHoverTarget Target { get; }
        public RockMassHoverChangedEventArgs(RockMassHoverTarget target)
        {
            Target = target;
        }
    }
}
