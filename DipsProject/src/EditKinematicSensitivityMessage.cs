namespace DipsProject
{
    /// <summary> Message to launch the edit kinematic sensitivity modal. </summary>
    public record EditKinematicSensitivityMessage
    {
    }
}
