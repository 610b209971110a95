using AppAPI;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;

namespace DipsProject.Scripting
{
    /// <summary>
    /// The program itself as a script sees it: the reference to its project, which the project's
    /// services take as the object they are called on, a liveness check, and the main window shown,
    /// hidden or closed. The window requests are sent to the program on the main context; Close asks
    /// to save as the Exit command does, ForceClose closes without asking.
    /// </summary>
    public class AppService : IAppService
    {
        private readonly SynchronizationContext _mainSyncContext;
        private readonly ProtoReference<ProjStub> projectReference = ProtoReference<ProjStub>.Create(new ProjStub());

        public AppService(SynchronizationContext mainSyncContext)
        {
            _mainSyncContext = mainSyncContext;
        }

        /// <summary>
        /// One reference for the program's life: the project services act on the active project
        /// whichever project reference they are given.
        /// </summary>
        public ValueTask<ProtoReference<ProjStub>> GetProjectReference() => new(projectReference);

        public Task Ping() => Task.CompletedTask;

        public Task Hide() => SendToProgram(new HideProgramMessage());

        public Task Show() => SendToProgram(new ShowProgramMessage());

        public Task Close() => SendToProgram(new ExitProgramMessage());

        public Task ForceClose() => SendToProgram(new ForceExitProgramMessage());

        private Task SendToProgram<TMessage>(TMessage message) where TMessage : class
        {
            _mainSyncContext.Send(_ => WeakReferenceMessenger.Default.Send(message), null);
            return Task.CompletedTask;
        }
    }
}
