/*
 * Immutable event payload carrying a value's old and new states, both fixed at construction.
 */
using System;

namespace LORRAVIA
{
    public class ValueChangedEventArgs<ValueType> : EventArgs
    {
        public ValueChangedEventArgs(ValueType oldValue, ValueType newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public ValueType OldValue { get; }
        public ValueType NewValue { get; }
    }
}
