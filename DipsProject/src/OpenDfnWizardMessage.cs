namespace DipsProject
{
    /// <summary> Message to launch the DFN wizard. </summary>
    public record OpenDfnWizardMessage
    {
    }
}
