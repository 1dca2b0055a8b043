/*
 * Wraps the mini-game's loaded scene in typed node references and one-line commands.
 * InitializeComponents looks each node up by id and caches it in the properties. Every command
 * then finds a state node by id, afresh on each call, and posts an event name to its state
 * machine. The methods that return a Task hand back the task of the posted event, so awaiting one
 * waits for that state's animation, while the void ones post and return at once. The tube commands
 * index the cached Tubes list, so InitializeComponents must have run before any of them is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using ZALVETIA.Common.UserInterface.LotteryTickets.Models;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UserInterface.Pachinko
{
    /// <summary>
    /// The ball-drop mini-game's scene: the field and its obstacles, the ball, the paddles and the
    /// drop tube, the twelve tubes (Tube00..Tube11, each with its Multiplier text, PotHolder and
    /// the nested tubeSkin, tubeAnimation, TubeContent and tubeUltraBoost state nodes), the ticket
    /// inventory's holder, the buttons and the screen's state nodes (NodeId_Event sends the event
    /// to the node's state machine; the awaited animations end with the state's enter action).
    /// Written from PachinkoScreenController's calls; the scene name, the node ids and the state
    /// names are invented, as no file gives them.
    /// </summary>
    [SceneResource("Pachinko/scenePachinko.object")]
    public class PachinkoMiniGameScreen : UiControl
    {
        /// <summary>
        /// Tube indexes run from 0 to TubesCount - 1: Tubes, Multipliers and PotHolders are built
        /// with exactly this many entries, and SendTube indexes Tubes, so index 12 or more throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public const int TubesCount = 12;

        /// <summary>
        /// Ids of the state nodes inside each tube; SendTube searches them under one tube's
        /// container, so all twelve tubes reuse the same four ids.
        /// </summary>
        private const string TubeSkin = "tubeSkin";
        private const string TubeAnimation = "tubeAnimation";
        private const string TubeContent = "TubeContent";
        private const string TubeUltraBoost = "tubeUltraBoost";

        /// <summary>
        /// Event names posted to the nodes' state machines. Show, Restore and MoveToDropButton also
        /// get a colour suffix from Skin: Show with a red ball is posted as "show" + "Pink" =
        /// "showPink".
        /// </summary>
        public static class States
        {
            public const string On = "on";
            public const string Off = "off";
            public const string Up = "up";
            public const string Dis = "dis";
            public const string Show = "show";
            public const string Hide = "hide";
            public const string Init = "init";
            public const string Win = "win";
            public const string UltraWin = "ultraWin";
            public const string Dim = "dim";
            public const string Pink = "pink";
            public const string Blue = "blue";
            public const string Gold = "gold";
            public const string UltraShow = "ultraShow";
            public const string UltraHide = "ultraHide";
            public const string UltraBoost = "ultraBoost";
            public const string Empty = "empty";
            public const string LeftShow = "leftShow";
            public const string LeftHide = "leftHide";
            public const string RightShow = "rightShow";
            public const string RightHide = "rightHide";
            public const string Normal = "normal";
            public const string Dramatic = "dramatic";
            public const string Redrop = "redrop";
            public const string Jackpot = "jackpot";
            public const string JackpotWin = "jackpotWin";
            public const string ZoomIn = "zoomIn";
            public const string ZoomOut = "zoomOut";
            public const string Shake = "shake";
            public const string Hit = "hit";
            public const string MoveToDropButton = "moveToDropButton";
            public const string Restore = "restore";
        }

        /// <summary>
        /// Backing field that only answers the getter; the shown text is written separately on each
        /// set.
        /// </summary>
        private int _requiredTicketsCount;

        /// <summary>
        /// Raised with the tickets count once the ticket inventory is shown: the spend and count
        /// animations start from it.
        /// </summary>
        public event Action<int> InventoryAnimationStarting;

        /// <summary>
        /// Raised once the ticket inventory's hide animation ends.
        /// </summary>
        public event Action InventoryHidden;

        /// <summary>
        /// The node properties below stay null until InitializeComponents assigns them.
        /// </summary>
        public PachinkoMiniGameScreen(AbstractNode root) : base(root)
        {
        }

        /// <summary>
        /// Each property is found by an id equal to its own name, except JackpotUpperPaddle, which
        /// reads the JackpotPaddleUpper node.
        /// </summary>
        public AbstractNode Border { get; private set; }
        public AbstractNode Ball { get; private set; }
        public AbstractNode JackpotPaddle { get; private set; }
        public AbstractNode JackpotUpperPaddle { get; private set; }
        public AbstractNode DropTube { get; private set; }
        public AbstractNode DropPointMin { get; private set; }
        public AbstractNode DropPointMax { get; private set; }
        public AbstractNode JackpotObstacle { get; private set; }
        /// <summary>
        /// These lists hold the direct children of a group node, copied when InitializeComponents
        /// runs, so children added to the group later do not appear in them.
        /// </summary>
        public IReadOnlyList<AbstractNode> PinObstacles { get; private set; }
        public IReadOnlyList<AbstractNode> RoundObstacles { get; private set; }
        public IReadOnlyList<AbstractNode> LineObstacles { get; private set; }
        public IReadOnlyList<AbstractNode> TubeSeparators { get; private set; }
        public IReadOnlyList<AbstractNode> ClearObstacles { get; private set; }
        /// <summary>
        /// Tubes, Multipliers and PotHolders run in parallel: entry i of each belongs to tube i, so
        /// tube 3's multiplier text is Multipliers[3] and sits inside Tubes[3].
        /// </summary>
        public IReadOnlyList<ContainerNode> Tubes { get; private set; }
        public IReadOnlyList<BitmapTextNode> Multipliers { get; private set; }
        public IReadOnlyList<ContainerNode> PotHolders { get; private set; }
        public ContainerNode TicketsHolder { get; private set; }
        public BitmapTextEditNode PathNumberInput { get; private set; }
        public AbstractNode PathInputContainer { get; private set; }
        public BitmapTextNode TestInfo { get; private set; }
        public BitmapTextNode JackpotValue { get; private set; }
        public BitmapTextNode TicketsValue { get; private set; }
        public ProgressBarNode TicketsValueProgress { get; private set; }
        public BitmapTextNode MinTicketsValueGold { get; private set; }
        public BitmapTextNode MinTicketsValuePink { get; private set; }
        public BitmapTextNode MinTicketsValueBlue { get; private set; }
        public ButtonNode DropButton { get; private set; }
        public ButtonNode InfoButton { get; private set; }
        public ButtonNode CloseButton { get; private set; }
        public ButtonNode CollectTicketsButton { get; private set; }

        /// <summary>
        /// The tickets a drop costs, shown in the RequiredTickets text.
        /// </summary>
        public int RequiredTicketsCount
        {
            get => _requiredTicketsCount;
            // The text node is looked up on every set, and the count is shown as the int's plain
            // ToString: 1500 shows as "1500".
            set
            {
                _requiredTicketsCount = value;
                Find<BitmapTextNode>("RequiredTickets").TextRenderer.Text = value.ToString();
            }
        }

        /// <summary>
        /// The lookups run before the base call, so the cached nodes are already set when the
        /// base's own initialization runs.
        /// </summary>
        protected override void InitializeComponents()
        {
            Border = Find<AbstractNode>(nameof(Border));
            Ball = Find<AbstractNode>(nameof(Ball));
            JackpotPaddle = Find<AbstractNode>(nameof(JackpotPaddle));
            // JackpotUpperPaddle reads the JackpotPaddleUpper node, the same id that
            // JackpotPaddleUpper_Init and JackpotPaddleUpper_Jackpot post to.
            JackpotUpperPaddle = Find<AbstractNode>("JackpotPaddleUpper");
            DropTube = Find<AbstractNode>(nameof(DropTube));
            DropPointMin = Find<AbstractNode>(nameof(DropPointMin));
            DropPointMax = Find<AbstractNode>(nameof(DropPointMax));
            JackpotObstacle = Find<AbstractNode>(nameof(JackpotObstacle));
            // Each list follows its group's child order, and AnimatePin's index counts into
            // PinObstacles in that order.
            PinObstacles = ChildrenOf(nameof(PinObstacles));
            RoundObstacles = ChildrenOf(nameof(RoundObstacles));
            LineObstacles = ChildrenOf(nameof(LineObstacles));
            TubeSeparators = ChildrenOf(nameof(TubeSeparators));
            ClearObstacles = ChildrenOf(nameof(ClearObstacles));
            // Builds the tubes from TubeId(0) through TubeId(11), that is Tube00 to Tube11, in
            // index order, so Tubes[i] is the tube whose id carries i padded to two digits.
            Tubes = Enumerable.Range(0, TubesCount).Select(i => Find<ContainerNode>(TubeId(i))).ToList();
            // Each Multiplier and PotHolder is searched inside its own tube only, so the tubes can
            // share child ids; these two lines need Tubes to be filled first.
            Multipliers = Tubes.Select(t => t.FindById<BitmapTextNode>("Multiplier")).ToList();
            PotHolders = Tubes.Select(t => t.FindById<ContainerNode>("PotHolder")).ToList();
            TicketsHolder = Find<ContainerNode>(nameof(TicketsHolder));
            PathNumberInput = Find<BitmapTextEditNode>(nameof(PathNumberInput));
            PathInputContainer = Find<AbstractNode>(nameof(PathInputContainer));
            TestInfo = Find<BitmapTextNode>(nameof(TestInfo));
            JackpotValue = Find<BitmapTextNode>(nameof(JackpotValue));
            TicketsValue = Find<BitmapTextNode>(nameof(TicketsValue));
            TicketsValueProgress = Find<ProgressBarNode>(nameof(TicketsValueProgress));
            MinTicketsValueGold = Find<BitmapTextNode>(nameof(MinTicketsValueGold));
            MinTicketsValuePink = Find<BitmapTextNode>(nameof(MinTicketsValuePink));
            MinTicketsValueBlue = Find<BitmapTextNode>(nameof(MinTicketsValueBlue));
            DropButton = Find<ButtonNode>(nameof(DropButton));
            InfoButton = Find<ButtonNode>(nameof(InfoButton));
            CloseButton = Find<ButtonNode>(nameof(CloseButton));
            CollectTicketsButton = Find<ButtonNode>(nameof(CollectTicketsButton));

            base.InitializeComponents();
        }

        /// <summary>
        /// Shows the ticket inventory, then reports the tickets count for the spend animation.
        /// </summary>
        public async Task ShowTicketInventory(int ticketsCount)
        {
            // The count is reported only after the show animation has ended; where no listener is
            // attached, the null-conditional call skips the event.
            await SendAsync("TicketsInventory", States.Show);
            InventoryAnimationStarting?.Invoke(ticketsCount);
        }

        /// <summary>
        /// As async void, this gives callers no task to await, so the end of the hide reaches them
        /// only through InventoryHidden.
        /// </summary>
        public async void HideTicketInventory()
        {
            await SendAsync("TicketsInventory", States.Hide);
            InventoryHidden?.Invoke();
        }

        /// <summary>
        /// The ball's colour picks the event's suffix: a yellow ball posts "moveToDropButtonGold",
        /// while a blue ball or any other value posts "moveToDropButtonBlue".
        /// </summary>
        public Task MoveActiveBallToDropButton(BallTypes ballColor) => SendAsync("ActiveBall", States.MoveToDropButton + Skin(ballColor));
        public Task ShowDropButton(BallTypes ballColor) => SendAsync("DropButtonHolder", States.Show + Skin(ballColor));
        /// <summary>
        /// Hiding posts the plain hide event with no colour, whichever skin the button was shown
        /// with.
        /// </summary>
        public Task HideDropButton() => SendAsync("DropButtonHolder", States.Hide);
        public Task ShowActiveBallInSideTube(BallTypes ballColor) => SendAsync("SideTube", States.Show + Skin(ballColor));
        /// <summary>
        /// Restore carries the colour suffix as Show does, so a red ball restores the side tube
        /// with "restorePink".
        /// </summary>
        public Task RestoreBallInSideTube(BallTypes ballColor) => SendAsync("SideTube", States.Restore + Skin(ballColor));
        /// <summary>
        /// ZoomOut is awaited here, while the matching zoom in (PachinkoMachine_ZoomIn) only posts
        /// its event and returns.
        /// </summary>
        public Task ZoomOutScreen() => SendAsync("PachinkoMachine", States.ZoomOut);
        public Task ShakeScreen() => SendAsync("Shaker", States.Shake);
        public Task WinBackgroundAnimation() => SendAsync("Bg", States.Win);
        public Task JackpotWinBackgroundAnimation() => SendAsync("Bg", States.JackpotWin);

        /// <summary>
        /// Pins are addressed by their position among PinObstacles, not by id; the cast throws
        /// InvalidCastException where that child is not a ControlNode, and an index outside the
        /// list throws.
        /// </summary>
        public void AnimatePin(int obstacleIndex) => ((ControlNode)PinObstacles[obstacleIndex]).PostStateMachineEvent(States.Hit);

        /// <summary>
        /// These void commands post the event and return, giving the caller no task to wait on for
        /// the state's enter action.
        /// </summary>
        public void CountingSound_On() => Send("CountingSound", States.On);
        public void CountingSound_Off() => Send("CountingSound", States.Off);
        public void TubesDimmingSound_On() => Send("TubesDimmingSound", States.On);
        /// <summary>
        /// BackgroundMusic takes normal, dramatic or win; each call switches the music node's
        /// state.
        /// </summary>
        public void BackgroundMusic_Normal() => Send("BackgroundMusic", States.Normal);
        public void BackgroundMusic_Dramatic() => Send("BackgroundMusic", States.Dramatic);
        public void BackgroundMusic_Win() => Send("BackgroundMusic", States.Win);
        /// <summary>
        /// Bg also takes win and jackpotWin through the awaited background animations above, while
        /// redrop is posted here without waiting.
        /// </summary>
        public void Bg_Redrop() => Send("Bg", States.Redrop);
        public void Trail_Redrop() => Send("Trail", States.Redrop);
        public void PachinkoMachine_ZoomIn() => Send("PachinkoMachine", States.ZoomIn);
        public void CollectTicketsTooltip_Show() => Send("CollectTicketsTooltip", States.Show);
        /// <summary>
        /// Through these commands InfoButton and StartButton can go to up or dis, while CloseButton
        /// can only go to up.
        /// </summary>
        public void CloseButton_Up() => Send("CloseButton", States.Up);
        public void InfoButton_Up() => Send("InfoButton", States.Up);
        public void InfoButton_Dis() => Send("InfoButton", States.Dis);
        public void StartButton_Up() => Send("StartButton", States.Up);
        public void StartButton_Dis() => Send("StartButton", States.Dis);
        /// <summary>
        /// Each side has its own pair of events (leftShow/leftHide, rightShow/rightHide) rather
        /// than sharing show and hide.
        /// </summary>
        public void LeftSide_LeftShow() => Send("LeftSide", States.LeftShow);
        public void LeftSide_LeftHide() => Send("LeftSide", States.LeftHide);
        public void RightSide_RightShow() => Send("RightSide", States.RightShow);
        public void RightSide_RightHide() => Send("RightSide", States.RightHide);
        public void LeftSideContent_UltraBoost() => Send("LeftSideContent", States.UltraBoost);
        public void LeftSideContent_Empty() => Send("LeftSideContent", States.Empty);
        public void JackpotPaddleUpper_Init() => Send("JackpotPaddleUpper", States.Init);
        public void JackpotPaddleUpper_Jackpot() => Send("JackpotPaddleUpper", States.Jackpot);
        /// <summary>
        /// DropBallSkin, JackpotValueSkin and MainBallSkin each take blue, pink or gold named
        /// directly, while the awaited ball methods derive the colour from a BallTypes value
        /// through Skin.
        /// </summary>
        public void DropBallSkin_Blue() => Send("DropBallSkin", States.Blue);
        public void DropBallSkin_Pink() => Send("DropBallSkin", States.Pink);
        public void DropBallSkin_Gold() => Send("DropBallSkin", States.Gold);
        public void JackpotValueSkin_Blue() => Send("JackpotValueSkin", States.Blue);
        public void JackpotValueSkin_Pink() => Send("JackpotValueSkin", States.Pink);
        public void JackpotValueSkin_Gold() => Send("JackpotValueSkin", States.Gold);
        public void MainBallSkin_Blue() => Send("MainBallSkin", States.Blue);
        public void MainBallSkin_Pink() => Send("MainBallSkin", States.Pink);
        public void MainBallSkin_Gold() => Send("MainBallSkin", States.Gold);

        /// <summary>
        /// Each of the twelve tubes gets the same eleven commands, differing only in the index. The
        /// names spell the nested node path, but SendTube looks up only the last id (tubeSkin,
        /// tubeAnimation, TubeContent or tubeUltraBoost) under the tube.
        /// </summary>
        public void Tube00tubeSkin_Pink() => SendTube(0, TubeSkin, States.Pink);
        public void Tube00tubeSkin_Blue() => SendTube(0, TubeSkin, States.Blue);
        public void Tube00tubeSkin_Gold() => SendTube(0, TubeSkin, States.Gold);
        /// <summary>
        /// tubeAnimation takes init, win, ultraWin or dim.
        /// </summary>
        public void Tube00tubeSkintubeAnimation_Init() => SendTube(0, TubeAnimation, States.Init);
        public void Tube00tubeSkintubeAnimation_Win() => SendTube(0, TubeAnimation, States.Win);
        public void Tube00tubeSkintubeAnimation_UltraWin() => SendTube(0, TubeAnimation, States.UltraWin);
        public void Tube00tubeSkintubeAnimation_Dim() => SendTube(0, TubeAnimation, States.Dim);
        /// <summary>
        /// TubeContent takes only init and dim.
        /// </summary>
        public void Tube00tubeSkintubeAnimationTubeContent_Init() => SendTube(0, TubeContent, States.Init);
        public void Tube00tubeSkintubeAnimationTubeContent_Dim() => SendTube(0, TubeContent, States.Dim);
        /// <summary>
        /// tubeUltraBoost toggles between ultraShow and ultraHide.
        /// </summary>
        public void Tube00tubeSkintubeAnimationTubeContenttubeUltraBoost_UltraShow() => SendTube(0, TubeUltraBoost, States.UltraShow);
        public void Tube00tubeSkintubeAnimationTubeContenttubeUltraBoost_UltraHide() => SendTube(0, TubeUltraBoost, States.UltraHide);
        /// <summary>
        /// From tube 1 onward, each block repeats tube 0's eleven commands with its own index
        /// passed to SendTube.
        /// </summary>
        public void Tube01tubeSkin_Pink() => SendTube(1, TubeSkin, States.Pink);
        public void Tube01tubeSkin_Blue() => SendTube(1, TubeSkin, States.Blue);
        public void Tube01tubeSkin_Gold() => SendTube(1, TubeSkin, States.Gold);
        public void Tube01tubeSkintubeAnimation_Init() => SendTube(1, TubeAnimation, States.Init);
        public void Tube01tubeSkintubeAnimation_Win() => SendTube(1, TubeAnimation, States.Win);
        public void Tube01tubeSkintubeAnimation_UltraWin() => SendTube(1, TubeAnimation, States.UltraWin);
        public void Tube01tubeSkintubeAnimation_Dim() => SendTube(1, TubeAnimation, States.Dim);
        public void Tube01tubeSkintubeAnimationTubeContent_Init() => SendTube(1, TubeContent, States.Init);
        public void Tube01tubeSkintubeAnimationTubeContent_Dim() => SendTube(1, TubeContent, States.Dim);
        public void Tube01tubeSkintubeAnimationTubeContenttubeUltraBoost_UltraShow() => SendTube(1, TubeUltraBoost, States.UltraShow);
        public void Tube01tubeSkintubeAnimationTubeContenttubeUltraBoost_UltraHide() => SendTube(1, TubeUltraBoost, States.UltraHide);
        public void Tube02tubeSkin_Pink() => SendTube(2, TubeSkin, States.Pink);
        public void Tube02tubeSkin_Blue() => SendTube(2, TubeSkin, States.Blue);
        public void Tube02tubeSkin_Gold() => SendTube(2, TubeSkin, States.Gold);
        public void Tube02tubeSkintubeAnimation_Init() => SendTube(2, TubeAnimation, States.Init);
        public void Tube02tubeSkintubeAnimation_Win() => SendTube(2, TubeAnimation, States.Win);
        public void Tube02tubeSkintubeAnimation_UltraWin() => SendTube(2, TubeAnimation, States.UltraWin);
        public void Tube02tubeSkintubeAnimation_Dim() => SendTube(2, TubeAnimation, States.Dim);
        public void Tube02tubeSkintubeAnimationTubeContent_Init() => SendTube(2, TubeContent, States.Init);
        public void Tube02tubeSkintubeAnimationTubeContent_Dim() => SendTube(2, TubeContent, States.Dim);
        public void Tube02tubeSkintubeAnimationTubeContenttubeUltraBoost_UltraShow() => SendTube(2, TubeUltraBoost, States.UltraShow);
        public void Tube02tubeSkintubeAnimationTubeContenttubeUltraBoost_UltraHide() => SendTube(2, TubeUltraBoost, States.UltraHide);
        public void Tube03tubeSkin_Pink() => SendTube(3, TubeSkin, States.Pink);
        public void Tube03tubeSkin_Blue() => SendTube(3, TubeSkin, States.Blue);
        public void Tube03tubeSkin_Gold() => SendTube(3, TubeSkin, States.Gold);
        public void Tube03tubeSkintubeAnimation_Init() => SendTube(3, TubeAnimation, States.Init);
        public void Tube03tubeSkintubeAnimation_Win() => SendTube(3, TubeAnimation, States.Win);
        public void Tube03tubeSkintubeAnimation_UltraWin() => SendTube(3, TubeAnimation, States.UltraWin);
        public void Tube03tubeSkintubeAnimation_Dim() => SendTube(3, TubeAnimation, States.Dim);
        public void Tube03tubeSkintubeAnimationTubeContent_Init() => SendTube(3, TubeContent, States.Init);
        public void Tube03tubeSkintubeAnimationTubeContent_Dim() => SendTube(3, TubeContent, States.Dim);
        public void Tube03tubeSkintubeAnimationTubeContenttubeUltraBoost_UltraShow() => SendTube(3, TubeUltraBoost, States.UltraShow);
        public void Tube03tubeSkintubeAnimationTubeContenttubeUltraBoost_UltraHide() => SendTube(3, TubeUltraBoost, States.UltraHide);
        public void Tube04tubeSkin_Pink() => SendTube(4, TubeSkin, States.Pink);
        public void Tube04tubeSkin_Blue() => SendTube(4, TubeSkin, States.Blue);
        public void Tube04tubeSkin_Gold() => SendTube(4, TubeSkin, States.Gold);
        public void Tube04tubeSkintubeAnimation_Init() => SendTube(4, TubeAnimation, States.Init);
        public void Tube04tubeSkintubeAnimation_Win() => SendTube(4, TubeAnimation, States.Win);
        public void Tube04tubeSkintubeAnimation_UltraWin() => SendTube(4, TubeAnimation, States.UltraWin);
        public void Tube04tubeSkintubeAnimation_Dim() => SendTube(4, TubeAnimation, States.Dim);
        public void Tube04tubeSkintubeAnimationTubeContent_Init() => SendTube(4, TubeContent, States.Init);
        public void Tube04tubeSkintubeAnimationTubeContent_Dim() => SendTube(4, TubeContent, States.Dim);
        public void Tube04tubeSkintubeAnimationTubeContenttubeUltraBoost_UltraShow() => SendTube(4, TubeUltraBoost, States.UltraShow);
        public void Tube04tubeSkintubeAnimationTubeContenttubeUltraBoost_UltraHide() => SendTube(4, TubeUltraBoost, States.UltraHide);
        public void Tube05tubeSkin_Pink() => SendTube(5, TubeSkin, States.Pink);
        public void Tube05tubeSkin_Blue() => SendTube(5, TubeSkin, States.Blue);
        public void Tube05tubeSkin_Gold() => SendTube(5, TubeSkin, States.Gold);
        public void Tube05tubeSkintubeAnimation_Init() => SendTube(5, TubeAnimation, States.Init);
        public void Tube05tubeSkintubeAnimation_Win() => SendTube(5, TubeAnimation, States.Win);
        public void Tube05tubeSkintubeAnimation_UltraWin() => SendTube(5, TubeAnimation, States.UltraWin);
        public void Tube05tubeSkintubeAnimation_Dim() => SendTube(5, TubeAnimation, States.Dim);
        public void Tube05tubeSkintubeAnimationTubeContent_Init() => SendTube(5, TubeContent, States.Init);
        public void Tube05tubeSkintubeAnimationTubeContent_Dim() => SendTube(5, TubeContent, States.Dim);
        public void Tube05tubeSkintubeAnimationTubeContenttubeUltraBoost_UltraShow() => SendTube(5, TubeUltraBoost, States.UltraShow);
        public void Tube05tubeSkintubeAnimationTubeContenttubeUltraBoost_UltraHide() => SendTube(5, TubeUltraBoost, States.UltraHide);
        public void Tube06tubeSkin_Pink() => SendTube(6, TubeSkin, States.Pink);
        public void Tube06tubeSkin_Blue() => SendTube(6, TubeSkin, States.Blue);
        public void Tube06tubeSkin_Gold() => SendTube(6, TubeSkin, States.Gold);
        public void Tube06tubeSkintubeAnimation_Init() => SendTube(6, TubeAnimation, States.Init);
        public void Tube06tubeSkintubeAnimation_Win() => SendTube(6, TubeAnimation, States.Win);
        public void Tube06tubeSkintubeAnimation_UltraWin() => SendTube(6, TubeAnimation, States.UltraWin);
        public void Tube06tubeSkintubeAnimation_Dim() => SendTube(6, TubeAnimation, States.Dim);
        public void Tube06tubeSkintubeAnimationTubeContent_Init() => SendTube(6, TubeContent, States.Init);
        public void Tube06tubeSkintubeAnimationTubeContent_Dim() => SendTube(6, TubeContent, States.Dim);
        public void Tube06tubeSkintubeAnimationTubeContenttubeUltraBoost_UltraShow() => SendTube(6, TubeUltraBoost, States.UltraShow);
        public void Tube06tubeSkintubeAnimationTubeContenttubeUltraBoost_UltraHide() => SendTube(6, TubeUltraBoost, States.UltraHide);
        public void Tube07tubeSkin_Pink() => SendTube(7, TubeSkin, States.Pink);
        public void Tube07tubeSkin_Blue() => SendTube(7, TubeSkin, States.Blue);
        public void Tube07tubeSkin_Gold() => SendTube(7, TubeSkin, States.Gold);
        public void Tube07tubeSkintubeAnimation_Init() => SendTube(7, TubeAnimation, States.Init);
        public void Tube07tubeSkintubeAnimation_Win() => SendTube(7, TubeAnimation, States.Win);
        public void Tube07tubeSkintubeAnimation_UltraWin() => SendTube(7, TubeAnimation, States.UltraWin);
        public void Tube07tubeSkintubeAnimation_Dim() => SendTube(7, TubeAnimation, States.Dim);
        public void Tube07tubeSkintubeAnimationTubeContent_Init() => SendTube(7, TubeContent, States.Init);
        public void Tube07tubeSkintubeAnimationTubeContent_Dim() => SendTube(7, TubeContent, States.Dim);
        public void Tube07tubeSkintubeAnimationTubeContenttubeUltraBoost_UltraShow() => SendTube(7, TubeUltraBoost, States.UltraShow);
        public void Tube07tubeSkintubeAnimationTubeContenttubeUltraBoost_UltraHide() => SendTube(7, TubeUltraBoost, States.UltraHide);
        public void Tube08tubeSkin_Pink() => SendTube(8, TubeSkin, States.Pink);
        public void Tube08tubeSkin_Blue() => SendTube(8, TubeSkin, States.Blue);
        public void Tube08tubeSkin_Gold() => SendTube(8, TubeSkin, States.Gold);
        public void Tube08tubeSkintubeAnimation_Init() => SendTube(8, TubeAnimation, States.Init);
        public void Tube08tubeSkintubeAnimation_Win() => SendTube(8, TubeAnimation, States.Win);
        public void Tube08tubeSkintubeAnimation_UltraWin() => SendTube(8, TubeAnimation, States.UltraWin);
        public void Tube08tubeSkintubeAnimation_Dim() => SendTube(8, TubeAnimation, States.Dim);
        public void Tube08tubeSkintubeAnimationTubeContent_Init() => SendTube(8, TubeContent, States.Init);
        public void Tube08tubeSkintubeAnimationTubeContent_Dim() => SendTube(8, TubeContent, States.Dim);
        public void Tube08tubeSkintubeAnimationTubeContenttubeUltraBoost_UltraShow() => SendTube(8, TubeUltraBoost, States.UltraShow);
        public void Tube08tubeSkintubeAnimationTubeContenttubeUltraBoost_UltraHide() => SendTube(8, TubeUltraBoost, States.UltraHide);
        public void Tube09tubeSkin_Pink() => SendTube(9, TubeSkin, States.Pink);
        public void Tube09tubeSkin_Blue() => SendTube(9, TubeSkin, States.Blue);
        public void Tube09tubeSkin_Gold() => SendTube(9, TubeSkin, States.Gold);
        public void Tube09tubeSkintubeAnimation_Init() => SendTube(9, TubeAnimation, States.Init);
        public void Tube09tubeSkintubeAnimation_Win() => SendTube(9, TubeAnimation, States.Win);
        public void Tube09tubeSkintubeAnimation_UltraWin() => SendTube(9, TubeAnimation, States.UltraWin);
        public void Tube09tubeSkintubeAnimation_Dim() => SendTube(9, TubeAnimation, States.Dim);
        public void Tube09tubeSkintubeAnimationTubeContent_Init() => SendTube(9, TubeContent, States.Init);
        public void Tube09tubeSkintubeAnimationTubeContent_Dim() => SendTube(9, TubeContent, States.Dim);
        public void Tube09tubeSkintubeAnimationTubeContenttubeUltraBoost_UltraShow() => SendTube(9, TubeUltraBoost, States.UltraShow);
        public void Tube09tubeSkintubeAnimationTubeContenttubeUltraBoost_UltraHide() => SendTube(9, TubeUltraBoost, States.UltraHide);
        public void Tube10tubeSkin_Pink() => SendTube(10, TubeSkin, States.Pink);
        public void Tube10tubeSkin_Blue() => SendTube(10, TubeSkin, States.Blue);
        public void Tube10tubeSkin_Gold() => SendTube(10, TubeSkin, States.Gold);
        public void Tube10tubeSkintubeAnimation_Init() => SendTube(10, TubeAnimation, States.Init);
        public void Tube10tubeSkintubeAnimation_Win() => SendTube(10, TubeAnimation, States.Win);
        public void Tube10tubeSkintubeAnimation_UltraWin() => SendTube(10, TubeAnimation, States.UltraWin);
        public void Tube10tubeSkintubeAnimation_Dim() => SendTube(10, TubeAnimation, States.Dim);
        public void Tube10tubeSkintubeAnimationTubeContent_Init() => SendTube(10, TubeContent, States.Init);
        public void Tube10tubeSkintubeAnimationTubeContent_Dim() => SendTube(10, TubeContent, States.Dim);
        public void Tube10tubeSkintubeAnimationTubeContenttubeUltraBoost_UltraShow() => SendTube(10, TubeUltraBoost, States.UltraShow);
        public void Tube10tubeSkintubeAnimationTubeContenttubeUltraBoost_UltraHide() => SendTube(10, TubeUltraBoost, States.UltraHide);
        /// <summary>
        /// Tube11 is the last entry of Tubes (index TubesCount - 1); no tube command goes past it.
        /// </summary>
        public void Tube11tubeSkin_Pink() => SendTube(11, TubeSkin, States.Pink);
        public void Tube11tubeSkin_Blue() => SendTube(11, TubeSkin, States.Blue);
        public void Tube11tubeSkin_Gold() => SendTube(11, TubeSkin, States.Gold);
        public void Tube11tubeSkintubeAnimation_Init() => SendTube(11, TubeAnimation, States.Init);
        public void Tube11tubeSkintubeAnimation_Win() => SendTube(11, TubeAnimation, States.Win);
        public void Tube11tubeSkintubeAnimation_UltraWin() => SendTube(11, TubeAnimation, States.UltraWin);
        public void Tube11tubeSkintubeAnimation_Dim() => SendTube(11, TubeAnimation, States.Dim);
        public void Tube11tubeSkintubeAnimationTubeContent_Init() => SendTube(11, TubeContent, States.Init);
        public void Tube11tubeSkintubeAnimationTubeContent_Dim() => SendTube(11, TubeContent, States.Dim);
        public void Tube11tubeSkintubeAnimationTubeContenttubeUltraBoost_UltraShow() => SendTube(11, TubeUltraBoost, States.UltraShow);
        public void Tube11tubeSkintubeAnimationTubeContenttubeUltraBoost_UltraHide() => SendTube(11, TubeUltraBoost, States.UltraHide);

        /// <summary>
        /// A ball's colour as the skins' states name it: blue, pink (the red ball) or gold (the
        /// yellow ball).
        /// </summary>
        private static string Skin(BallTypes ballColor)
        {
            // Red maps to Pink and Yellow to Gold; every other value, Blue included, falls to the
            // default and gives Blue. Because the suffix is capitalised, it joins a lower-case
            // event name: "show" + "Gold" gives "showGold".
            switch (ballColor)
            {
                case BallTypes.Red:
                    return "Pink";
                case BallTypes.Yellow:
                    return "Gold";
                default:
                    return "Blue";
            }
        }

        /// <summary>
        /// Pads the index to at least two digits: 3 gives Tube03 and 11 gives Tube11.
        /// </summary>
        private static string TubeId(int index) => $"Tube{index:00}";

        /// <summary>
        /// Every lookup searches from the scene node the control was built on, and the constraint
        /// lets FindById return the node typed as T.
        /// </summary>
        private T Find<T>(string id) where T : class => _sceneObject.FindById<T>(id);

        /// <summary>
        /// Copies the group's direct children into a new list; a group with no children gives an
        /// empty list.
        /// </summary>
        private IReadOnlyList<AbstractNode> ChildrenOf(string id) => Find<AbstractNode>(id).Children.ToList();

        /// <summary>
        /// Looks the node up again on every call instead of caching it, so each command acts on
        /// whichever node carries the id at that moment.
        /// </summary>
        private void Send(string id, string eventId) => Find<ControlNode>(id).PostStateMachineEvent(eventId);

        /// <summary>
        /// Hands back the task of the posted event without awaiting it here; the commands above
        /// return it as it is, so awaiting a command waits for the state's animation.
        /// </summary>
        private Task SendAsync(string id, string eventId) => Find<ControlNode>(id).PostStateMachineEventAsync(eventId);

        /// <summary>
        /// Takes the tube from the cached Tubes list and then searches the state node inside that
        /// one tube, so the same id in different tubes never collides.
        /// </summary>
        private void SendTube(int index, string id, string eventId) => Tubes[index].FindById<ControlNode>(id).PostStateMachineEvent(eventId);
    }
}
