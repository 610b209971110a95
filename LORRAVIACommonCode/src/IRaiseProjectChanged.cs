/*
 * Exposes the active project and a settable handler for changes to it.
 */
using System;

namespace LORRAVIA.CommonCode
{
    public interface IRaiseProjectChanged
    {
        IProject ActiveProject { get; }
        EventHandler<IProject> ActiveProjectChanged { get; set; }
    }
}
