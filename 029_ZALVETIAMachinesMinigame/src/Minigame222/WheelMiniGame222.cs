/*
 * Runs a three-ring prize wheel bonus round in which up to three pointers spin, and pointers that
 * land on a sector of content type 3 carry over to the next ring. Initialize builds each ring's 36
 * sectors from the response's WheelStates, creates one wheel controller per pointer for the
 * current level, and requests the first selection. Each server response passes through
 * ConvertResponseToMessage, which spins the pointers toward the sectors named in the response
 * values. When the last controller stops, OnLastWheelStopped plays win animations and updates the
 * top panel; unless the bonus is finished, it also removes losing pointers and requests the next
 * selection. _level, _activePointerIdList, _hidePointerIdList and _startSectorList carry state
 * between rounds, and a restored bonus replays ring dimming and pointer removal before spinning.
 */
using ZALVETIA.Machines.Slot.Wheel;
using ZALVETIA.Machines.Slot.Wheel.SectorContent;
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Minigame.Minigame.Minigame222;
using ZALVETIA.Machines.Minigame.MiniGamePluginV3;
using ZALVETIA.Machines.Slot;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot218;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot222;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot222.Config;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using Slots.Common.Utils;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Utils;
using Evtero.Scene.V3;
namespace ZALVETIA.Machines.Minigame.Minigame222
{
  public class WheelMiniGame222 : MiniGamePluginV3<MiniGame222BonusLevelResponse, Slot222Config>
  {
    /// <summary>
    /// Sectors per ring; the same 36 is written out literally in GetRightSectorsRange and
    /// RotatePointer.
    /// </summary>
    private const int WheelSectorsCount = 36;
    private const int MaxArrowCount = 3;
    /// <summary>
    /// Consecutive sectors that show one wheel state; matches the literal 3 used in slot / 3 and in
    /// values * 3.
    /// </summary>
    private const int SubSectorsCount = 3;
    /// <summary>
    /// Level reached after the last ring; at this level ConvertResponseToMessage spins nothing and
    /// only plays win animations on finish.
    /// </summary>
    private const int JackieWinLevel = 3;
    /// <summary>
    /// One built sector list per ring, indexed by level, so CreateWheelController picks
    /// _wheelSectorList[_level].
    /// </summary>
    private readonly List<IReadOnlyList<IWheelSector>> _wheelSectorList = new List<IReadOnlyList<IWheelSector>>();
    private readonly List<IWheelNameConvention> _nameConventionList = new List<IWheelNameConvention>();
    /// <summary>
    /// Holds the configured start sectors until the first InitWheel, then the sector indexes where
    /// carried-over pointers stopped, consumed by position in the next InitWheel.
    /// </summary>
    private readonly List<int> _startSectorList = new List<int>();
    /// <summary>
    /// Pointer ids still in play; position i here matches wheel controller i, so _hidePointerIdList
    /// stores positions, not ids.
    /// </summary>
    private readonly List<int> _activePointerIdList = new List<int> { 0, 1, 2 };
    private readonly List<int> _hidePointerIdList = new List<int>();
    private readonly List<AbstractNode> _pointerObjectList = new List<AbstractNode>();
    private List<MiniGame222WheelControllerFacade> _wheelControllerList;
    private AbstractNode _wheelObject;
    private ControlNode _particle;
    private AbstractNode _girlObject;
    private AbstractNode _topPanelObject;
    private ISoundPlayerWrapper _winSectorSound;
    private ISoundPlayerWrapper _winJackpotSound;
    private ISoundPlayerWrapper _winMultiplierSound;
    private ISoundPlayerWrapper _innerWheelSound;
    private MiniGame222BonusLevelResponse _bonusResponse;
    private ActionLauncher _actionLauncher;
    /// <summary>
    /// Bonus level of the round being played; ConvertResponseToMessage reads it from the previous
    /// response before replacing it.
    /// </summary>
    private int _level;
    private bool _isBonusRestored;
    private int _previousMultiplier;
    private double _previousCoinsAmount;

    public WheelMiniGame222(
      IGameService gameService,
      MinigameStartParams startParams,
      SlotsGame slotsGame)
      : base(startParams.GameId, startParams.SubGameId, gameService, startParams, slotsGame)
    {
    }

    public override void Initialize()
    {
      base.Initialize();
      GameComponent scene = MiniGameEngine.CurrentRound.Scene;
      _actionLauncher = new ActionLauncher(SlotsGame.FramePulse);
      _wheelObject = scene.FindById<AbstractNode>("wheel");
      _girlObject = scene.FindById<AbstractNode>("girl");
      _topPanelObject = scene.FindById<AbstractNode>("top_panel");
      _winSectorSound = scene.FindById<GameComponent>("sector_win").ToSoundWrapper();
      _winJackpotSound = scene.FindById<GameComponent>("jp_up").ToSoundWrapper();
      _winMultiplierSound = scene.FindById<GameComponent>("mp_up").ToSoundWrapper();
      _innerWheelSound = scene.FindById<GameComponent>("inner_wheel").ToSoundWrapper();
      _particle = scene.FindById<ControlNode>("particles");
      // Particle events start_0 to start_2 spin the matching pointer; at level 0 this is how
      // spinning begins, since RunTheWheel only starts the girl animation there.
      _particle.EventFilters.Add(new EventFilterByEventName("start_0", () => RotatePointer(0)));
      _particle.EventFilters.Add(new EventFilterByEventName("start_1", () => RotatePointer(1)));
      _particle.EventFilters.Add(new EventFilterByEventName("start_2", () => RotatePointer(2)));
      _startSectorList.AddRange(CustomConfig.WheelStartSectorList);
      // Builds all three rings up front, so _wheelSectorList has entries 0 to 2 whatever the
      // level; relies on _bonusResponse already holding a response whose WheelStates name the
      // sectors.
      for (int index = 0; index < 3; ++index)
      {
        _pointerObjectList.Add(_wheelObject.FindById<AbstractNode>(string.Format("arrow_{0}", index)));
        _nameConventionList.Add(new Slot222WheelNameConvention(index));
        IList<Wheel222Sector> allSectors = GetRightSectorsRange(index);
        DivideAndSaveWheelSectors(allSectors, index);
      }
      // A restored bonus first dims passed rings and removes pointers that did not carry over,
      // then InitWheel builds controllers for the restored level.
      if (_isBonusRestored)
        RestoreWheel();
      InitWheel();
      SendSelectionRequestAsync(0);
    }

    protected override void InitializeStartMessage(IRoundMessage initMessage, MiniGame222BonusLevelResponse bonusMessage) => _bonusResponse = bonusMessage;

    protected override IEnumerable<IMessageCore> ConvertResponseToMessage(
      MiniGame222BonusLevelResponse response,
      int localSelection)
    {
      // _level comes from the response held before this call, so the spin uses the level that was
      // current when the selection was sent; only then is the new response stored, and RunTheWheel
      // reads its values.
      _level = (int)_bonusResponse.bonusLevel;
      _bonusResponse = response;
      // Otherwise the returned Undefined message leaves the round open while the wheels turn.
      yield return _level != JackieWinLevel ? RunTheWheel() : (IMessageCore)new RoundMessage(MessageResult.WaitingForLocalSelection);
      if (BonusGameState == BonusState.Finished)
      {
        // At JackieWinLevel no wheel spins, so no stop event fires OnLastWheelStopped and the win
        // animations are started here instead.
        if (_level == JackieWinLevel)
          _actionLauncher.StartActionAsync(new SequenceInterval(GetWinSectorsAnimation(), GetWinPointersAnimation()));
        yield return new NextRoundMessage(MiniGameEngine.LastRoundIndex, GetFinishMessage(response));
      }
    }

    protected override INextRoundMessage CreateRestoreMessages(
      MiniGame222BonusLevelResponse bonusMessage)
    {
      _level = (int)bonusMessage.bonusLevel;
      // Level 0 means nothing was played yet, so only a level above 0 triggers RestoreWheel in
      // Initialize.
      _isBonusRestored = _level > 0;
      _bonusResponse = bonusMessage;
      RoundMessage message = new RoundMessage(MessageResult.WaitingForLocalSelection);
      return new NextRoundMessage(0, message);
    }

    protected override IRoundMessage GetFinishMessage(
      MiniGame222BonusLevelResponse response,
      string formula = null)
    {
      // The finish state is win_jp only when a winning value equals the configured Jackie jackpot
      // id.
      bool hasJackpot = response.values.Contains(CustomConfig.JackieJackpotId);
      RoundMessage finishMessage = new RoundMessage(MessageResult.Finished);
      string finishState = hasJackpot ? "win_jp" : "win";
      finishMessage.SetValue("state", finishState);
      finishMessage.SetValue("TotalWin", _bonusResponse.totalWin.ToCommaSeparatedString());
      return finishMessage;
    }

    /// <summary>
    /// Builds one ring's sector list from its 36 entries, each with equal weight 1, and appends it
    /// to _wheelSectorList, so calls must come in ring order 0, 1, 2.
    /// </summary>
    private void DivideAndSaveWheelSectors(
      IList<Wheel222Sector> prizes,
      int index)
    {
      LeftCellWheelSectorBuilder wheelSectorBuilder = new LeftCellWheelSectorBuilder();
      foreach (Wheel222Sector wheel222Sector in (IEnumerable<Wheel222Sector>)prizes)
      {
        long winAmount = (long)wheel222Sector.Value;
        // IndexOf gives the first matching position in WheelStates, which names the scene node;
        // the three copies of a state share it.
        int sectorId = _bonusResponse.WheelStates.IndexOf(wheel222Sector);
        WheelSectorContent content = new WheelSectorContent((int)wheel222Sector.Type, winAmount);
        string nodeName = string.Format(_nameConventionList[index].WheelSectorPattern, sectorId);
        ControlNode sectorObject = _wheelObject.FindById<ControlNode>(nodeName);
        AbstractTextRendererNode textRenderer = sectorObject.FindById<AbstractTextRendererNode>(_nameConventionList[index].WheelSectorTextName);
        Slot222SectorContentFacade sectorContentFacade = new Slot222SectorContentFacade(content, sectorObject, textRenderer, GetFormat(wheel222Sector.Type), "sector_{0}");
        // Other jackpot sectors look up the jackpot type whose configured value equals the sector
        // value; First throws if no entry matches.
        if (wheel222Sector.Type == PrizeType.Jackpot && sectorId != CustomConfig.JackieJackpotId)
        {
          JackpotTypes key = CustomConfig.JackpotValueDictionary.First<KeyValuePair<JackpotTypes, int>>((Func<KeyValuePair<JackpotTypes, int>, bool>) (i => i.Value == winAmount)).Key;
          sectorContentFacade.SetJackpotWinStateAsync((int) key);
        }
        wheelSectorBuilder.AddSector(1f, sectorContentFacade);
      }
      _wheelSectorList.Add(((WheelSectorBuilderBase) wheelSectorBuilder).Build());
    }

    /// <summary>
    /// Coin prizes are multiplied by the total bet before shortening; a multiplier of 5 shows as
    /// x5; other types show the raw value.
    /// </summary>
    private Func<long, string> GetFormat(PrizeType sectorType)
    {
      switch (sectorType)
      {
        case PrizeType.WinCoins:
          return win => (win * _bonusResponse.totalbet).ToShortenedString();
        case PrizeType.Multiplyer:
          return win => string.Format("x{0}", win);
        default:
          return win => win.ToString();
      }
    }

    private void InitWheel()
    {
      _wheelControllerList = new List<MiniGame222WheelControllerFacade>();
      // One controller per winning value, or three when values is empty as at the first spin;
      // controller i uses the i-th active pointer and the i-th start sector, so both lists need at
      // least that many entries.
      int wheelCount = !_bonusResponse.values.Any() ? 3 : _bonusResponse.values.Count;
      for (int index = 0; index < wheelCount; ++index)
        _wheelControllerList.Add(CreateWheelController(_level, _activePointerIdList.ElementAt(index), _startSectorList[index]));
      // Cleared so RotatePointer can refill it with the stop positions of carried-over pointers
      // for the next level.
      _startSectorList.Clear();
      // Only the last controller is watched; its stop is treated as the end of the spin.
      _wheelControllerList.Last<MiniGame222WheelControllerFacade>().WheelStopped += OnLastWheelStopped;
    }

    private MiniGame222WheelControllerFacade CreateWheelController(
      int level,
      int pointerIndex,
      int startSectorIndex)
    {
      // Each controller uses the sector list of the given level and starts on startSectorIndex,
      // the configured start or the stop position on the previous ring.
      MiniGame222WheelControllerFacade wheelController = new MiniGame222WheelControllerFacade(SlotsGame.FramePulse, CustomConfig, _wheelObject, new Slot222WheelNameConvention(pointerIndex), new NullSectorChangedSoundHandler(), _wheelSectorList[level], startSectorIndex);
      wheelController.Initialize();
      return wheelController;
    }

    private IMessageCore RunTheWheel()
    {
      // At level 0 only the girl animation starts here; the pointers are spun by the particle
      // start events wired in Initialize.
      if (_level == 0)
        ChangeGirlAnimationState("anim");
      else
      {
        // After a restore, Initialize already called InitWheel for this level, so the controllers
        // are not built twice.
        if (!_isBonusRestored)
          InitWheel();
        AbstractNode ringObject = _wheelObject.FindById<AbstractNode>(string.Format("wheel_{0}", _level)).FindById<AbstractNode>("ring");
        _actionLauncher.StartActionAsync(new FuncIntervalAction(() => ringObject.PostStateMachineEventAsync("anim", new System.Threading.CancellationToken()), true));
        SequentalRotatePointer();
        // Cleared so later levels take the normal transition path in RemovePointers and
        // RunTheWheel.
        _isBonusRestored = false;
      }
      return new RoundMessage(MessageResult.Undefined);
    }

    /// <summary>
    /// Starts pointers 500 apart in order; being async void, it returns to RunTheWheel after the
    /// first start. If values is null the lifted comparison is false and nothing spins.
    /// </summary>
    private async void SequentalRotatePointer()
    {
      int controllerIndex = 0;
      while (controllerIndex < _bonusResponse.values?.Count)
      {
        RotatePointer(controllerIndex);
        await GameTimer.Wait(500);
        ++controllerIndex;
      }
    }

    /// <summary>
    /// Expands 12 wheel states into 36 sectors by repeating each three times: for ring 1 the slots
    /// run 36 to 71 and map to states 12 to 23.
    /// </summary>
    private IList<Wheel222Sector> GetRightSectorsRange(int index)
    {
      List<Wheel222Sector> wheel222SectorList = new List<Wheel222Sector>();
      int firstSlot = index * 36;
      for (int slot = firstSlot; slot < 36 + firstSlot; ++slot)
      {
        int stateIndex = slot / 3;
        wheel222SectorList.Add(_bonusResponse.WheelStates[stateIndex]);
      }
      return wheel222SectorList;
    }

    private void RotatePointer(int wheelControllerIndex)
    {
      IReadOnlyList<IWheelSector> sectors = _wheelControllerList[wheelControllerIndex].Sectors;
      // Maps a winning state index to a local sector on the current ring, then picks one of its
      // three copies: value 14 at level 1 gives 42 - 36 = 6, plus 0 to 2, so sector 6, 7 or 8.
      int index = _bonusResponse.values[wheelControllerIndex] * 3 - 36 * _level + GetRandomNearMissSector();
      IWheelSector wheelSector = sectors[index];
      // A sector of content type 3 keeps the pointer for the next ring, starting where it stopped;
      // any other stop queues this controller position for removal.
      if (wheelSector.Content.ContentType == 3)
        _startSectorList.Add(index);
      else
        _hidePointerIdList.Add(wheelControllerIndex);
      _wheelControllerList[wheelControllerIndex].Start(wheelSector);
    }

    private void OnLastWheelStopped(IWheelSector wheelSector)
    {
      // The win, pointer and top panel animations run in sequence; the sound flag lets the panel
      // compare against the previous round.
      List<AbstractIntervalAction> intervalActionList = new List<AbstractIntervalAction>
      {
        GetWinSectorsAnimation(),
        GetWinPointersAnimation(),
        UpdateTopPanel(true)
      };
      // Only an unfinished bonus hides losing pointers, dims the ring just played and requests the
      // next selection.
      if (BonusGameState != BonusState.Finished)
      {
        intervalActionList.Add(RemovePointers());
        intervalActionList.Add(DimWheelRing(_level));
        intervalActionList.Add(new FuncIntervalAction(() => _innerWheelSound.Play(), true));
        intervalActionList.Add(new FuncIntervalAction(() => SendSelectionRequestAsync(0), true));
      }
      _actionLauncher.StartActionAsync(new SequenceInterval(intervalActionList));
      // Unsubscribed because the next InitWheel subscribes its own last controller.
      _wheelControllerList.Last<MiniGame222WheelControllerFacade>().WheelStopped -= OnLastWheelStopped;
    }

    private AbstractIntervalAction GetWinSectorsAnimation()
    {
      List<AbstractIntervalAction> intervalActionList = new List<AbstractIntervalAction>
      {
        new EmptyIntervalAction(0)
      };
      intervalActionList.Add(new FuncIntervalAction(() => _winSectorSound.Play(), true));
      // Each winning value animates the node sector_{value} in parallel with the win sound.
      foreach (int winSectorId in _bonusResponse.values)
      {
        AbstractNode sectorObject = _wheelObject.FindById<AbstractNode>(string.Format("sector_{0}", winSectorId));
        intervalActionList.Add(new FuncIntervalAction(() => sectorObject.PostStateMachineEventAsync("anim", new System.Threading.CancellationToken()), true));
      }
      return new ParallelInterval(intervalActionList);
    }

    private AbstractIntervalAction GetWinPointersAnimation()
    {
      List<AbstractIntervalAction> intervalActionList = new List<AbstractIntervalAction>
      {
        new EmptyIntervalAction(0)
      };
      // Animates every pointer still listed as active, which after RemovePointers is only those
      // that carried over.
      foreach (int activePointerId in _activePointerIdList)
      {
        AbstractNode arrowAnimationObject = _wheelObject.FindById<AbstractNode>(string.Format("arrow_{0}", activePointerId)).FindById<AbstractNode>("arrow_anim");
        intervalActionList.Add(new FuncIntervalAction(() => arrowAnimationObject.PostStateMachineEventAsync("anim", new System.Threading.CancellationToken()), true));
      }
      return new ParallelInterval(intervalActionList);
    }

    private AbstractIntervalAction UpdateTopPanel(bool needToPlaySound = false)
    {
      // A zero multiplier counts as 1; when finished the coin text shows the amount divided by the
      // multiplier, so 500 with multiplier 5 shows 100, while the multiplier text shows the raw
      // value.
      int multiplier = _bonusResponse.multiplayer != 0 ? (int)_bonusResponse.multiplayer : 1;
      double winAmount = BonusGameState == BonusState.Finished ? _bonusResponse.amount / multiplier : _bonusResponse.amount;
      List<AbstractIntervalAction> intervalActionList = new List<AbstractIntervalAction>
      {
        new FuncIntervalAction(() => _topPanelObject.FindById<AbstractTextRendererNode>("jackpotValue").TextRenderer.Text = winAmount.ToCommaSeparatedString(), true),
        new FuncIntervalAction(() => _topPanelObject.FindById<AbstractTextRendererNode>("multiplierValue").TextRenderer.Text = _bonusResponse.multiplayer.ToString(), true),
        new FuncIntervalAction(() => _topPanelObject.PostStateMachineEventAsync("anim", new System.Threading.CancellationToken()), true)
      };
      // Sounds play only when a value differs from the last one seen, and the stored values update
      // only on sound-enabled calls, so the restore call leaves them at their start of 0.
      if (needToPlaySound)
      {
        if (multiplier != _previousMultiplier)
        {
          intervalActionList.Add(new FuncIntervalAction(() => _winMultiplierSound.Play(), true));
          _previousMultiplier = multiplier;
        }
        if (winAmount != _previousCoinsAmount)
        {
          intervalActionList.Add(new FuncIntervalAction(() => _winJackpotSound.Play(), true));
          _previousCoinsAmount = winAmount;
        }
      }
      // The 1000 empty action pads the parallel group to that length before the next step in the
      // sequence.
      intervalActionList.Add(new EmptyIntervalAction(1000));
      return new ParallelInterval(intervalActionList);
    }

    private AbstractIntervalAction RemovePointers()
    {
      List<AbstractIntervalAction> intervalActionList = new List<AbstractIntervalAction>
      {
        new EmptyIntervalAction(0)
      };
      // Removing by position from highest to lowest keeps the remaining positions valid: with
      // positions [0, 2] and active [0, 1, 2], reversed order removes 2 then 0, leaving [1];
      // ascending order would remove 0 first and then fail on 2. This needs the queued positions
      // in ascending order.
      _hidePointerIdList.Reverse();
      foreach (int id in _hidePointerIdList)
      {
        // The node is looked up before RemoveAt, while the position still maps to this pointer's
        // id.
        AbstractNode pointerObject = _wheelObject.FindById<AbstractNode>(string.Format("arrow_{0}", _activePointerIdList.ElementAt(id)));
        intervalActionList.Add(new FuncIntervalAction(() => pointerObject.FindById<AbstractNode>("arrow_anim").PostStateMachineEventAsync("hide", new System.Threading.CancellationToken()), true));
        _activePointerIdList.RemoveAt(id);
      }
      _hidePointerIdList.Clear();
      // A restored bonus moves pointers straight to the current ring's state; a normal round plays
      // the move from this ring to the next.
      string pointerState = _isBonusRestored ? string.Format("wheel_{0}", _level) : string.Format("wheel_{0}_to_{1}", _level, _level + 1);
      foreach (int activePointer in _activePointerIdList)
        intervalActionList.Add(new FuncIntervalAction(() => _pointerObjectList[activePointer].PostStateMachineEventAsync(pointerState, new System.Threading.CancellationToken()), true));
      return new ParallelInterval(intervalActionList);
    }

    private AbstractIntervalAction DimWheelRing(int wheelIndex)
    {
      AbstractNode wheelObject = _wheelObject.FindById<AbstractNode>(string.Format("wheel_{0}", wheelIndex));
      return new FuncIntervalAction(() => wheelObject.PostStateMachineEventAsync("dimmed", new System.Threading.CancellationToken()), true);
    }

    private void RestoreWheel()
    {
      _actionLauncher.StartActionAsync(UpdateTopPanel());
      DimWheelRingOnRestore();
      HidePointersOnRestore();
      ChangeGirlAnimationState("show");
    }

    private void DimWheelRingOnRestore()
    {
      // Every ring below the restored level was already played, so each is dimmed.
      for (int wheelIndex = 0; wheelIndex < _level; ++wheelIndex)
        _actionLauncher.StartActionAsync(DimWheelRing(wheelIndex));
    }

    private void HidePointersOnRestore()
    {
      // Positions from the value count up to 2 did not carry over: with one value, positions 1 and
      // 2 are queued in ascending order for RemovePointers.
      for (int index = _bonusResponse.values.Count; index < 3; ++index)
        _hidePointerIdList.Add(index);
      _actionLauncher.StartActionAsync(RemovePointers());
    }

    private void ChangeGirlAnimationState(string state) => _actionLauncher.StartActionAsync(new FuncIntervalAction(() => _girlObject.PostStateMachineEventAsync(state, new System.Threading.CancellationToken()), true));

    /// <summary>
    /// Picks 0, 1 or 2, one of the three sectors showing the same state; a new Random is made on
    /// each call.
    /// </summary>
    private int GetRandomNearMissSector() => new Random().Next(3);

    protected override string GetConfigFileName() => "bonus/wheelconfig.xml";

    public override void Deinitialize()
    {
      base.Deinitialize();
      // Unsubscribes the stop handler only if any controller was built, then disposes the action
      // launcher.
      if (_wheelControllerList?.Count > 0)
        _wheelControllerList.Last<MiniGame222WheelControllerFacade>().WheelStopped -= OnLastWheelStopped;
      _actionLauncher?.Dispose();
    }
  }
}
