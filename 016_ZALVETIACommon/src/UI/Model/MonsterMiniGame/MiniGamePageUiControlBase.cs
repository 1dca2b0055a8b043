using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Evtero.Actions.Interval;
using Evtero.Scene.V3;
using Slots.Common.Screen;
using Slots.Common.Utils;

namespace ZALVETIA.Common.UI.Model.MonsterMiniGame
{
    /// <summary>
    /// The page of an album's monster mini game: a wheel spun by the player, its shots hitting the
    /// monsters. The page tells its spin, stop and touch clicks and each hit; the mini game's
    /// controller drives its buttons, wheel, walkthrough and states.
    /// </summary>
    public abstract class MiniGamePageUiControlBase : UiControl
    {
        /// <summary>
        /// Each monster's avatar: the pages fill it as they initialize, one entry per monster.
        /// </summary>
        protected readonly Dictionary<MonsterNameType, MonsterNode> _monstersNodes = new Dictionary<MonsterNameType, MonsterNode>();

        protected MiniGamePageUiControlBase(AbstractNode rootNode) : base(rootNode)
        {
        }

        /// <summary>The game's progress that the page shows; the mini game's controller sets it.</summary>
        public MonsterGameInfo MonsterGameInfo { get; set; }

        /// <summary>
        /// Puts each monster's avatar in its state (a killed monster completed, the one being fought
        /// active, the others locked) and shows its reward; where the reward grew from its initial
        /// amount, the initial amount is shown beside it.
        /// </summary>
        protected void MonstertsStates()
        {
            MonsterNameType active = MonsterGameInfo.ActiveMonsterData?.MonsterData.MonsterNameType ?? default;
            foreach (MonsterData monster in MonsterGameInfo.MonsterDatas)
            {
                if (!_monstersNodes.TryGetValue(monster.MonsterNameType, out MonsterNode node))
                {
                    continue;
                }
                MonsterStatus status = monster.IsKilled ? MonsterStatus.Completed
                    : MonsterGameInfo.ActiveMonsterData != null && monster.MonsterNameType == active ? MonsterStatus.Active
                    : MonsterStatus.Lock;
                node.StatusStates[status]();
                if (node.RewardTextNode != null)
                {
                    node.RewardTextNode.TextRenderer.Text = monster.CoinReward.ToShortenedString();
                }
                if (node.ShowInitialPriceAction != null && monster.InitialCoinReward > 0 && monster.InitialCoinReward != monster.CoinReward)
                {
                    node.InitialRewardTextNode.TextRenderer.Text = monster.InitialCoinReward.ToShortenedString();
                    node.ShowInitialPriceAction();
                }
            }
        }

        public abstract event Action OnSpinButtonClicked;

        public abstract event Action OnStopButtonClicked;

        public abstract event Action OnScreenTouched;

        /// <summary>The page is ready for the next spin.</summary>
        public abstract event Action GameReadyForSpin;

        /// <summary>A shot hit, with its damage.</summary>
        public abstract event Action<int> OnHitAction;

        public abstract void UpdateSpinCount(int spinCount);

        public abstract void EnableSpinButton(bool value);

        public abstract void EnableStopButton(bool value);

        public virtual void RefreshSpinButton()
        {
        }

        public abstract void EnableBgSound(bool value);

        public abstract void WheelStartSpinningFx();

        public abstract void WheelStopSpinningFx();

        public abstract void StartWalkthrough();

        public abstract void ShowWalkthroughNextStep();

        /// <summary>The page of a mini game already played to its end.</summary>
        public abstract void SetMemorialMode();

        public abstract void SetWheel(AbstractNode wheelNode);

        public abstract void RemoveWheel();

        public abstract Task PrepareToStart();

        public abstract Task PrepareDisabledState();

        /// <summary>The shots' flight and hits on the monster.</summary>
        protected abstract SequenceInterval ShotsAction(int shotsCount, int damage, bool isDefeated);

        protected abstract void InitializeMonstersState();

        protected abstract void InitializePromotionMode();

        protected abstract void MainCharacterDefaultState();

        protected abstract void MainCharacterIdleState();
    }

    /// <summary>
    /// Where a monster stands in the mini game.
    /// </summary>
    public enum MonsterStatus
    {
        Lock,
        Active,
        Completed
    }

    /// <summary>
    /// A monster's avatar on the page: the state each status puts it in, its reward's text and,
    /// where the page shows one, the initial reward's text and the layout that shows both.
    /// </summary>
    public class MonsterNode
    {
        public Dictionary<MonsterStatus, Func<Task>> StatusStates { get; set; } = new Dictionary<MonsterStatus, Func<Task>>();

        public BitmapTextNode RewardTextNode { get; set; }

        public BitmapTextNode InitialRewardTextNode { get; set; }

        public Action ShowInitialPriceAction { get; set; }
    }
}
