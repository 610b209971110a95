namespace LORRAVIA.Serialization
{
    public static class SerializerOptions
    {
        /// <summary>
        /// How objects are written as JSON: AllowPrivate also writes and reads non-public fields
        /// and properties (and sets properties through private setters); ExcludeNull leaves out
        /// members whose value is null.
        /// </summary>
        public sealed class Json
        {
            public bool AllowPrivate { get; init; }
            public bool ExcludeNull { get; init; }

            public static readonly Json Default = new Json();
        }
    }
}
