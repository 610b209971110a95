using System;

namespace LORRAVIA.Attributes
{
    /// <summary>
    /// Marker attributes carrying a free-text note. Note stays null when the parameterless
    /// constructor is used.
    /// </summary>
    public abstract class AnnotatedAttribute : Attribute
    {
        protected AnnotatedAttribute() { }
        protected AnnotatedAttribute(string note) { Note = note; }

        public string Note { get; protected set; }
    }

    public class RedesignRequired : AnnotatedAttribute
    {
        public RedesignRequired(string note) : base(note) { }
    }
    public class Duplicate : AnnotatedAttribute // parsing state classes which don't have any state pass through orders.
    {
        public Duplicate(string note) : base(note) { }
    }
}
