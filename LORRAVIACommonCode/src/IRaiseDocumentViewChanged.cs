/*
 * Exposes the active document view and a settable handler for changes to it.
 */
using System;

namespace LORRAVIA.CommonCode
{
    public interface IRaiseDocumentViewChanged
    {
        IDocumentViewModel ActiveDocumentView { get; }
        EventHandler<IDocumentViewModel> ActiveDocumentViewChanged { get; set; }
    }
}
