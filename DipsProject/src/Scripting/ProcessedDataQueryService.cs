/*
 * Reads per-pole processed data from the active project's pole grid view model for script callers,
 * giving one list entry per pole in the order GetAllPoles yields them. Numeric and text queries
 * resolve a column from the descriptor and read each pole's cell. The planar query builds
 * orientation, quantity and weight records. The work runs on the calling thread, and results are
 * returned as completed Tasks.
 */
namespace DipsProject.Scripting
{
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using AppAPI;
    using DipsAPI;
    using DipsAPI.DipsModel;
    using LORRAVIA.CommonCode;

    public class ProcessedDataQueryService : DipsAPI.IProcessedDataManager
    {
        private readonly Workspace ws;
        private SynchronizationContext _mainSyncContext;

        public ProcessedDataQueryService(Workspace ws, SynchronizationContext mainSyncContext)
        {
            this.ws = ws;
            _mainSyncContext = mainSyncContext;
        }

        private Project p => (this.ws.ActiveProject as Project);

        public Task<List<double>> NumericRequest(ProtoMemberFunction<ProtoReference<ProjStub>, DataDescriptor> input)
        {
            var col = p.PoleDataGridProcessedDataVM.GetColumnFromDescriptor(input.Input1);
            // Only boxed double cells pass through. Anything else, such as null or a boxed int 3,
            // becomes NaN, so the list still has exactly one value per pole.
            var result = p.PoleDataGridProcessedDataVM.GetAllPoles().Select(x =>
            {
                var data = col.GetDataFromPole(x);
                if (data is double d)
                {
                    return d;
                }

                return double.NaN;
            }).ToList();

            return Task.FromResult(result);
        }

        public Task<List<ProcessedData>> PlanarRequest(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            // Every pole maps to one record: its orientation is converted through ToAPI, and its
            // Quantity and Weight are copied alongside.
            var result = p.PoleDataGridProcessedDataVM.GetAllPoles().Select(x =>
            {
                return new ProcessedData
                {
                    Orientation = x.ToAPI(),
                    Quantity = x.Quantity,
                    Weight = x.Weight
                };
            }).ToList();

            return Task.FromResult(result);
        }

        public Task<List<string>> TextRequest(ProtoMemberFunction<ProtoReference<ProjStub>, DataDescriptor> input)
        {
            var col = p.PoleDataGridProcessedDataVM.GetColumnFromDescriptor(input.Input1);
            var result = p.PoleDataGridProcessedDataVM.GetAllPoles().Select(x =>
            {
                // An empty cell (a pole outside every set) reads as an empty string.
                return col.GetDataFromPole(x)?.ToString() ?? string.Empty;
            }).ToList();

            return Task.FromResult(result);
        }

    }
}
