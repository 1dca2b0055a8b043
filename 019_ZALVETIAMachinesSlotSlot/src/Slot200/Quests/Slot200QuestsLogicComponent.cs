/*
 * Keeps the quest panels in step with the QUEST_FEATURE values of the current response. On game
 * init it draws each quest. After each stop of the main reel engine it plays win animations for
 * finished tasks and then redraws task and prizes. A bet change only rescales prizes. Each pass
 * also stores the quests by id as the previous state, which the next stop's win animation reads,
 * and sends the icon ids to highlight in hotspots.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot200.Quests
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using ZALVETIA.Machines.Slot.Components;
    using ZALVETIA.Machines.Slot.Events.BetEvents;
    using ZALVETIA.Machines.Slot.MultiEngine;
    using ReelsEngine;
    using Slots.Common;
    using Slots.Common.API.Model.Machine;

    internal class Slot200QuestsLogicComponent : ListenerSlotComponent, IListener<BetChanged>
    {
        private const int QuestTextUpdateDelay = 400;
        private const int IconInHotSpotsTaskId = 1;
        private const int WildInHotSpotsTaskId = 2;
        private const int AllMonstersOnAReelTaskId = 3;

        private readonly IQuestAnimation _animator;
        /// <summary>
        /// Quests of the last handled response, keyed by Id. AnimateQuestWinAsync reads them so the
        /// win animation uses the task shown before this stop rather than model.TaskId.
        /// </summary>
        private IReadOnlyDictionary<int, QuestInfoResponse> _previous;
        /// <summary>
        /// Set once the all-monsters reel has been highlighted during the current stop, so several
        /// finished quests of that task highlight it only once; cleared when each stop starts.
        /// </summary>
        private bool _animatedReelMonster;

        public Slot200QuestsLogicComponent(IQuestAnimation animator)
        {
            this._animator = animator;
        }

        private ReelEngine MainEngine
        {
            // The cast requires the environment to be a MultiEngineMachineEnvironment; engine 0 is
            // the one whose stops drive quest updates.
            get { return ((MultiEngineMachineEnvironment)this.MachineEnvironment).MultiReelEngines.ReelEngines[0]; }
        }

        /// <summary>
        /// Maps a quest's position in the feature list to the icon id sent for the icon-in-hotspots
        /// task; position 1 gives icon 4.
        /// </summary>
        private readonly Dictionary<int, int> MapQuestIndexToMonsterIconIdTo = new Dictionary<int, int>
        {
            { 0, 3 },
            { 1, 4 },
            { 2, 5 },
        };

        public override void Subscribe()
        {
            base.Subscribe();
            this.GameStateMachine.InitGame.Entered += this.OnInitGame;
            this.MainEngine.SlotsStoped += this.OnSlotsStoped;
        }

        public override void Unsubscribe()
        {
            if (this.GameStateMachine != null)
            {
                this.GameStateMachine.InitGame.Entered -= this.OnInitGame;
            }

            this.MainEngine.SlotsStoped -= this.OnSlotsStoped;

            base.Unsubscribe();
        }

        public void Handle(BetChanged message)
        {
            // Only prize texts are redrawn, since both prize formulas scale with the bet manager's
            // TotalFeatureValue.
            foreach (var model in this.GetQuests())
            {
                this.UpdateQuestPrize(model);
                this.UpdateMainPrize(model);
            }
        }

        private void OnInitGame()
        {
            var models = this.GetQuests();
            foreach (var model in models)
            {
                this.InitQuests(model);
            }

            // Storing the init state lets the first stop find each quest's earlier task by id.
            this.SetAsPrevious(models);
            this.NotifyAboutValidIconsInHotspots(models);
        }

        /// <summary>
        /// Quests update one after another, so each finished quest adds its 400 ms delay; two
        /// finished quests take at least 800 ms before the hotspot message is sent.
        /// </summary>
        private async void OnSlotsStoped()
        {
            this._animatedReelMonster = false;
            var models = this.GetQuests();
            foreach (var model in models)
            {
                await this.UpdateQuestAsync(model.Id, model);
            }

            // Stored only after every quest has updated, so the win animations above still read
            // the state from before this stop.
            this.SetAsPrevious(models);
            this.NotifyAboutValidIconsInHotspots(models);
        }

        private async Task UpdateQuestAsync(int questId, QuestInfoResponse model)
        {
            if (model.TaskFinished)
            {
                // The win animation is started but not awaited; after 400 ms the panel switches to
                // the new task while the animation may still be running.
                this.AnimateQuestWinAsync(questId);
                await Task.Delay(QuestTextUpdateDelay);
            }

            this._animator.SetQuest(questId, model.TaskId);
            this.UpdateQuestPrize(model);
            this.UpdateMainPrize(model);
        }

        private Task AnimateQuestWinAsync(int questId)
        {
            // Needs _previous to hold questId, meaning quest ids must match those stored on the
            // previous pass.
            if (this._previous[questId].TaskId == AllMonstersOnAReelTaskId
                && !this._animatedReelMonster)
            {
                var reelIndex = this.GetAllMonstersReelIndex();
                // GetAllMonstersReelIndex returns -1 when no reel qualifies; then nothing is
                // highlighted and the flag stays false.
                if (reelIndex >= 0)
                {
                    this._animator.HighlightReel(reelIndex);
                    this._animatedReelMonster = true;
                }
            }

            return this._animator.ShowQuestWinAsync(questId, this._previous[questId].TaskId);
        }

        private void InitQuests(QuestInfoResponse model)
        {
            this._animator.SetQuest(model.Id, model.TaskId);
            this.UpdateMainPrize(model);
            this.UpdateQuestPrize(model);
        }

        private void SetAsPrevious(IList<QuestInfoResponse> quests)
        {
            // ToDictionary throws on a duplicate Id, so each quest in the feature list must have
            // its own Id.
            this._previous = quests.ToDictionary(x => x.Id, y => y);
        }

        private IList<QuestInfoResponse> GetQuests()
        {
            return this.CurrentResponse.GetFeatureValues<QuestInfoResponse>("QUEST_FEATURE");
        }

        private void UpdateQuestPrize(QuestInfoResponse model)
        {
            // Prize 5 at a TotalFeatureValue of 20 shows 100.
            var totalPrize = model.Prize * this.MachineEnvironment.BetManager.TotalFeatureValue;
            this._animator.SetQuestPrize(model.Id, totalPrize);
        }

        private void UpdateMainPrize(QuestInfoResponse model)
        {
            // Balance scales with the bet while PrizePool is added unscaled: Balance 2,
            // TotalFeatureValue 10 and PrizePool 50 show 70.
            var totalPrize = model.Balance * this.MachineEnvironment.BetManager.TotalFeatureValue + model.PrizePool;
            this._animator.SetMainPrize(model.Id, totalPrize);
        }

        private int GetAllMonstersReelIndex()
        {
            for (int i = 0; i < this.CurrentResponse.ViewReels.Count; i++)
            {
                // A reel matches when every id in Slot200Constants.AllMonsterIds appears somewhere
                // on it, in any rows; the leftmost match wins.
                if (Slot200Constants.AllMonsterIds.All(x => this.CurrentResponse.ViewReels[i].Contains(x)))
                {
                    return i;
                }
            }

            return -1;
        }

        private void NotifyAboutValidIconsInHotspots(IList<QuestInfoResponse> quests)
        {
            var iconIds = new List<int>();
            // The icon is chosen by list position, not by the quest's Id. Task ids other than 1
            // and 2 add nothing.
            for (int i = 0; i < quests.Count; i++)
            {
                var task = quests[i];
                switch (task.TaskId)
                {
                    case IconInHotSpotsTaskId:
                        iconIds.Add(this.MapQuestIndexToMonsterIconIdTo[i]);
                        break;
                    case WildInHotSpotsTaskId:
                        // Each wild-in-hotspots quest adds id 2, so two such quests add it twice.
                        iconIds.Add(2);
                        break;
                }
            }

            // Sent on every pass, even with an empty list.
            this.MachineEnvironment.EventAggregator.SendMessage(new HighlightIconsInHotspotsEvent(iconIds));
        }
    }
}
