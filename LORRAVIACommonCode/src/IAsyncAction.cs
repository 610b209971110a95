using CommunityToolkit.Mvvm.ComponentModel;
using System.Runtime.CompilerServices;
using LORRAVIA.CommonCode;

namespace LORRAVIA.CommonCode
{
    /// <summary>
    /// An asynchronous action, that also handles the progress, stopping/starting etc?
    /// </summary>
    public interface IAsyncAction
    {
        /// <summary>
        /// The worker that runs this action.
        /// </summary>
        IBackgroundWorker Worker { get; set; }
    }
}
