/*
 * Exposes the active document view model together with the operation manager.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace LORRAVIA.CommonCode
{
    public interface IActiveOpViewRetriever
    {
        IDocumentViewModel ActiveDocumentView { get; }
        IOperationManager OperationManager { get; }
    }
}
