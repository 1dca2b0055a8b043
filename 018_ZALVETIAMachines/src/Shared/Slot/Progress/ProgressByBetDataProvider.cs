using ZALVETIA.Machines.Shared.Maas.Api.Dto.Progression;

namespace ZALVETIA.Machines.Shared.Slot.Progress
{
    /// <summary>
    /// The progress of every bet as the server's answers last told it (their progressions): a bet's item replaced by
    /// the one an answer tells, the others kept.
    /// </summary>
    public class ProgressByBetDataProvider : IProgressByBetDataProvider
    {
        private readonly ProgressByBetModel _model = new ProgressByBetModel();

        public ProgressByBetModel GetData() => _model;

        public void Update(ProgressStateDto progressions)
        {
            foreach (var item in progressions?.Items ?? new System.Collections.Generic.List<ProgressByBetItemModel>())
            {
                _model.Items.RemoveAll(i => i.BetValue == item.BetValue);
                _model.Items.Add(item);
            }
        }
    }
}
