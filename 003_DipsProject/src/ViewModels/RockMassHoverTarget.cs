namespace DipsProject.ViewModels
{
    /// <summary>
    /// Base type for the things a hover can point at.
    /// </summary>
    public abstract record RockMassHoverTarget
    {
    }
}
