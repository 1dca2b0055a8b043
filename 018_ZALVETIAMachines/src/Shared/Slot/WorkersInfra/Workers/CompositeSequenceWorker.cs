namespace ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers
{
    /// <summary>The series worker under the name some modules give it: its workers one after another.</summary>
    public class CompositeSequenceWorker : CompositeSeriesWorker
    {
        public CompositeSequenceWorker(params IWorker[] workers) : base(workers)
        {
        }
    }
}
