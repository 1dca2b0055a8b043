namespace ZALVETIA.Machines.Slot.Slot.Slot367.Features.Respins.Sticky
{
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;
	using ZALVETIA.Machines.Shared.Slot.Components.Jackpot;
	using ZALVETIA.Machines.Shared.Slot.Components.MovableIcons;
	using ZALVETIA.Machines.Slot.Slot.Slot367.Features.Enums;
	using Evtero;
	using Evtero.Actions.Interval;
	using Evtero.Ext;
	using Evtero.Scene.V3;
	using Slots.Common.Scene.Resources;
	using Slots.Common.Scene.Resources.Slot;
	using Slots.Common.Screen;
	using Slots.Common.Utils;

	/// <summary>
	/// A coin held on the re-spins' board (its callers: Slot367's sticky icon processor and Slot414's
	/// flows; as the 4xx machines' sticky icons): a prize for each lion's side, a jackpot's name where
	/// the prize is a jackpot's id, and the coin's looks played as its scene's states. The scene, its text nodes and its
	/// states' names are invented (no file gives them): "{side}_{state}" with the side "left" or "right".
	/// </summary>
	[NotUniquePerMoment(30)]
	[DynamicSlotResource("slot/sticky_coin/scene.object")]
	public class Slot367StickyIconUiControl : UiControl, IMovableIcon
	{
		private const string ValueTextPattern = "{0}_coin_txt";
		private const string StaticEmptyState = "static_empty";
		private const string RevealState = "reveal";
		private const string LandingState = "landing";
		private const string BothStaticState = "both_static";
		private const string StaticState = "static";
		private const string PrizeState = "prize";
		private const string BoostedState = "boosted";
		private const string NewBoostedState = "boosted_new";
		private const string CollectedState = "collected";
		private const string NewCollectedState = "collected_new";
		private const string AfterCollectState = "after_collect";
		private const string AfterBoostState = "after_boost";
		private const string AfterOtherSideState = "after_{0}";

		private ControlNode _statesNode;

		public Slot367StickyIconUiControl(AbstractNode rootNode)
			: base(rootNode)
		{
		}

		public AbstractNode Node => this;

		public Point CurrentPosition { get; set; }

		protected override void InitializeComponents()
		{
			base.InitializeComponents();
			_statesNode = _sceneObject as ControlNode;
		}

		/// <summary>
		/// Shows a side's prize: a jackpot's name where the value is a jackpot's id (an id below the Mini's), else the
		/// value shortened; the boosted or collected look of the side when told.
		/// </summary>
		public void SetCoinValue(Slot367ScatPrizeSide side, long value, Dictionary<NamedJackpot, int> typeToIdMapping,
			bool isBoosted = false, bool isCollected = false)
		{
			var text = _statesNode.FindById<BitmapTextNode>(string.Format(ValueTextPattern, SideName(side)));
			if (text != null)
			{
				var isJackpot = typeToIdMapping.TryGetValue(NamedJackpot.Mini, out var miniId) && value < miniId;
				text.TextRenderer.Text = isJackpot
					? typeToIdMapping.FirstOrDefault(p => p.Value == value).Key.ToString().ToUpperInvariant()
					: value.ToShortenedString(3);
			}

			if (isBoosted || isCollected)
			{
				Post(side, isCollected ? CollectedState : BoostedState);
			}
		}

		public void SetStaticEmpty() => _statesNode.PostStateMachineEvent(StaticEmptyState);

		public Task PlayRevealAsync(CancellationToken token) => PlayAsync(RevealState, token);

		public Task PlayLandingAsync(CancellationToken token) => PlayAsync(LandingState, token);

		public Task ShowPrizeAsync(Slot367ScatPrizeSide side, CancellationToken token) => PlayAsync(State(side, PrizeState), token);

		/// <summary>The right prize shown after the left one (both then shown).</summary>
		public Task ShowRightPrizeAfterLeft(CancellationToken token) =>
			PlayAsync(State(Slot367ScatPrizeSide.RightPrize, string.Format(AfterOtherSideState, SideName(Slot367ScatPrizeSide.LeftPrize))), token);

		/// <summary>The left prize shown after the right one (both then shown).</summary>
		public Task ShowLeftPrizeAfterRight(CancellationToken token) =>
			PlayAsync(State(Slot367ScatPrizeSide.LeftPrize, string.Format(AfterOtherSideState, SideName(Slot367ScatPrizeSide.RightPrize))), token);

		public void ShowPrizeBoth() => _statesNode.PostStateMachineEvent(BothStaticState);

		public void ShowPrizeLeft() => Post(Slot367ScatPrizeSide.LeftPrize, StaticState);

		public void ShowPrizeRight() => Post(Slot367ScatPrizeSide.RightPrize, StaticState);

		/// <summary>A side's prize boosted, with the newly landed coin's look where it has just landed.</summary>
		public Task ShowBoostedAsync(Slot367ScatPrizeSide side, bool isNewLanded, CancellationToken token) =>
			PlayAsync(State(side, isNewLanded ? NewBoostedState : BoostedState), token);

		/// <summary>Both prizes shown from a side's (a collector's after its boost).</summary>
		public Task ShowPrizeBothAsync(Slot367ScatPrizeSide side, CancellationToken token) => PlayAsync(State(side, BothStaticState), token);

		/// <summary>A booster's side showing its value after the boost.</summary>
		public Task ShowValueAfterBoostAsync(Slot367ScatPrizeSide side, CancellationToken token) => PlayAsync(State(side, AfterBoostState), token);

		/// <summary>A side's prize gathered by a collector, with the newly landed coin's look where it has just landed.</summary>
		public AbstractIntervalAction ShowCollected(Slot367ScatPrizeSide side, bool isNewLanded) =>
			_statesNode.PostStateMachineEventAndWait(State(side, isNewLanded ? NewCollectedState : CollectedState));

		/// <summary>A collector's side showing the value it gathered.</summary>
		public AbstractIntervalAction ShowValueAfterCollect(Slot367ScatPrizeSide side) =>
			_statesNode.PostStateMachineEventAndWait(State(side, AfterCollectState));

		private static string SideName(Slot367ScatPrizeSide side) => side == Slot367ScatPrizeSide.LeftPrize ? "left" : "right";

		private static string State(Slot367ScatPrizeSide side, string state) => SideName(side) + "_" + state;

		private void Post(Slot367ScatPrizeSide side, string state) => _statesNode.PostStateMachineEvent(State(side, state));

		private Task PlayAsync(string state, CancellationToken token) =>
			this.StartActionAsync(_statesNode.PostStateMachineEventAndWait(state), token);
	}
}
