namespace DipsProject
{
    /// <summary>
    /// The user's defaults of one kind of settings: read, saved as the new defaults, or reset to the
    /// program's own.
    /// </summary>
    public interface IStreamDefaultsProvider<T>
    {
        T Defaults();

        void SaveDefaultsToFile(T newDefaults);

        void ResetDefaultsToProgramDefaults();
    }
}
