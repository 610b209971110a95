using DipsProject.ViewModels.EntityViewModels;

namespace DipsProject
{
    /// <summary> Message to launch the edit wizard. Opens directly to the realization page with the entity's settings. </summary>
    /// <param name="Entity"> The existing realization entity with the settings and size distributions to edit. </param>
    public record OpenDfnWizardEditMessage(DFNRealizationTemplateEntity Entity)
    {
        /// <summary> Message to launch the edit wizard. Opens directly to the realization page with the entity's settings. </summary>
        /// <param name="Entity"> The existing realization entity with the settings and size distributions to edit. </param>
        public DFNRealizationTemplateEntity Entity { get; init; } = Entity;
    }
}
