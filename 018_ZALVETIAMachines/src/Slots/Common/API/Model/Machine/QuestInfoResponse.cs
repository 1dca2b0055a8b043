namespace Slots.Common.API.Model.Machine
{
    /// <summary>
    /// One quest of a spin's quest feature (machine 200's quests): its index, its current task and whether the spin
    /// finished it, the task's prize and the main prize's balance (both per unit of total bet) and pool.
    /// </summary>
    public class QuestInfoResponse
    {
        public int Id;
        public int TaskId;
        public bool TaskFinished;
        public long Prize;
        public long Balance;
        public long PrizePool;
    }
}
