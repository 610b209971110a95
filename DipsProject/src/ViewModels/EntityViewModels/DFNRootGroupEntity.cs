/*
 * Root visibility group titled "DFNs" that holds realization template entities, driven by the
 * given settable visibility state.
 */
using LORRAVIA.CommonCode;

namespace DipsProject.ViewModels.EntityViewModels;

public class DFNRootGroupEntity : TypeGroupEntity<DFNRealizationTemplateEntity>
{
    public DFNRootGroupEntity(SettableState<bool> rootGroupVisibility) : base("DFNs", rootGroupVisibility)
    {
    }
}
