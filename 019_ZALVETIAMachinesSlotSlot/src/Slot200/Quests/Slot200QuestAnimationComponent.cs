/*
 * Drives the on-screen quest panels. Initialize finds three quest holders and a reel highlight
 * node in the slot scene. The setters then write formatted prize text, or post state machine
 * events, to the controls picked by quest index. Indexes 0 to 2 follow the list order built in
 * Initialize, and every member needs Initialize to have run. ShowQuestWinAsync plays a quest's
 * character and info win animations at once.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot200.Quests
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using ZALVETIA.Machines.Slot.Components;
    using Evtero.Components;
    using Evtero.Ext;
    using Evtero.Scene.V3;
    using ReelsEngine.V2ToV3Migration;
    using Slots.Common.Utils;
    using Evtero.Utils;

    internal class Slot200QuestAnimationComponent : SlotComponent, IQuestAnimation
    {
        private const int QuestsCount = 3;
        private const string QuestHolderId = "progressive_prize_{0}";
        private const string MainPrizePoolId = "prize_pool";
        private const string QuestPrizeTextId = "prize_quest";
        private const string QuestInfoId = "quest_info";
        private const string CharacterId = "char";
        private const string HighlightReelId = "all_highs_reel";

        private List<QuestControls> _quests;

        private AbstractNode _reelHighlight;

        private readonly ValueAnimatorFactory _valueAnimatorFactory;

        public Slot200QuestAnimationComponent(ValueAnimatorFactory valueAnimatorFactory)
        {
            this._valueAnimatorFactory = valueAnimatorFactory;
        }

        public override void Initialize()
        {
            base.Initialize();
            this._quests = new List<QuestControls>();
            for (int i = 0; i < QuestsCount; i++)
            {
                // Holder ids come from the loop index, so i = 2 looks up "progressive_prize_2".
                // Each holder must contain all four child ids used below.
                var questScene = this.MachineEnvironment.SlotScene.FindById(string.Format(QuestHolderId, i));
                var mainPrize = questScene.FindById<BitmapTextNode>(MainPrizePoolId);
                var questInfo = questScene.FindById<AbstractNode>(QuestInfoId);
                var prize = questScene.FindById<BitmapTextNode>(QuestPrizeTextId);
                var character = questScene.FindById<AbstractNode>(CharacterId);
                this._quests.Add(new QuestControls(mainPrize, questInfo, prize, character));
            }

            // A single highlight node shared by all quests.
            this._reelHighlight = this.MachineEnvironment.SlotScene.FindById<AbstractNode>(HighlightReelId);
        }

        public void SetQuestPrize(int questIndex, long prize)
        {
            // The quest prize is a long shown in short notation, while the main prize below is a
            // double shown with comma separators.
            this._quests[questIndex].QuestPrize.TextRenderer.Text = prize.ToShortNotationWithComma();
        }

        public void SetQuest(int questIndex, int newQuestId)
        {
            ((GameComponent)this._quests[questIndex].QuestInfo).PostStateMachineEvent(string.Format("quest_{0}", newQuestId));
        }

        public void SetMainPrize(int questIndex, double prize)
        {
            this._quests[questIndex].MainPrize.TextRenderer.Text = prize.ToCommaSeparatedString();
        }

        public void HighlightReel(int reelIndex)
        {
            ((GameComponent)this._reelHighlight).PostStateMachineEvent(string.Format("reel_{0}", reelIndex));
        }

        /// <summary>
        /// The returned task completes only when both animations have finished; taskId 3 plays
        /// "quest_3_win" beside the character's "win".
        /// </summary>
        public Task ShowQuestWinAsync(int questIndex, int taskId)
        {
            var charTask = this._quests[questIndex].Character.PostStateMachineEventAsync("win");
            var questTask = this._quests[questIndex].QuestInfo.PostStateMachineEventAsync($"quest_{taskId}_win");
            return Task.WhenAll(charTask, questTask);
        }
    }
}
