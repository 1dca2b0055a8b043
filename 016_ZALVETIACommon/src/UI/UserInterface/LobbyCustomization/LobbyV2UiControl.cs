/*
 * Drives the main lobby screen by resolving named nodes from the lobby scene and building three
 * horizontal scroll areas over the spotlight, all-slots and high-roller holders. Each area's
 * scroll notifications are passed on tagged with the id of that area's holder node, and
 * slot-viewed notifications are passed on unchanged. InitializeScrollAreas must run after
 * InitializeComponents and before any scrolling or recalculation, because it needs the holders and
 * fills the area fields. Most other methods send a fixed event name to one state-machine node. The
 * bottom-panel methods visit the left, center and right container items in that order.
 */
namespace ZALVETIA.Common.UI.UserInterface.LobbyCustomization {
  using ZALVETIA.Common.UI.UserInterface.LobbyCustomization.BottomPanel;
  using ZALVETIA.Common.UI.UserInterface.LobbyCustomization.ScrollArea;
  using ZALVETIA.Common.UI.UserInterface.LobbyCustomization.StateAppliers;
  using Evtero;
  using Evtero.Components;
  using Evtero.Ext;
  using Evtero.Fsm;
  using Evtero.Scene.V3;
  using Evtero.Scene.V3.Layout;
  using Evtero.Scene.V3.Widgets;
  using Slots.Common.Navigation;
  using Slots.Common.Scene.Resources;
  using Slots.Common.Screen;
  using Slots.Common.StagesBase;
  using Slots.Common.StatesApplierSystem;
  using Slots.Common.StatesApplierSystem.StateAppliers;
  using Slots.Common.Utils;
  using ZALVETIA.Common.UserInterface;
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading;
  using System.Threading.Tasks;
  
  [SceneResource("LobbyCustomization/LobbyStructure/lobbyStructure.object")]
  public class LobbyV2UiControl : UiControl, IBackgroundSound,
      IStatesApplierRegistration, INavigationBackSupport {
    
    /// <summary>
    /// Subscriptions go straight onto the lobby button's Clicked event, so adding a handler before
    /// InitializeComponents has set _lobbyBtn throws a NullReferenceException.
    /// </summary>
    public event Action BackToLobby {
      add => _lobbyBtn.Clicked += value;
      remove => _lobbyBtn.Clicked -= value;
    }

    /// <summary>
    /// Raised for all three areas with the area's holder id and its new offset; this is the same id
    /// that ScrollTo(string, float) matches on, so a stored pair can be passed back to it.
    /// </summary>
    public event Action<string, Vector2D> OnScroll;
    /// <summary>
    /// Relays only the spotlight and all-slots areas; the high-roller area is never subscribed to
    /// it.
    /// </summary>
    public event Action<SlotViewedModel> SlotViewed;

    private SpotlightScrollArea _centerPanelSpotlightScrollArea;
    private AllSlotsScrollArea _centerPanelAllSlotsScrollArea;
    private LobbyCenterScrollArea _centerPanelHighRollerScrollArea;

    /// <summary>
    /// Holds the areas in the fixed order spotlight, all slots, high roller; both ScrollTo
    /// overloads read it, and it stays null until InitializeScrollAreas runs.
    /// </summary>
    private LobbyCenterScrollArea[] _scrollAreas;

    protected ControlNode _backgroundHolder;
    protected ControlNode _centerStates;
    protected BoundsLayoutElementNode _bottomRightHolder;
    protected BoundsLayoutElementNode _bottomCenterHolder;
    protected BoundsLayoutElementNode _bottomLeftHolder;
    protected ControlNode _lobbyBtnStates;
    protected ControlNode _scrollStates;
    protected LinearLayoutGroupNode _topHolder;
    protected ControlNode _sortingStates;
    protected ContainerNode _bonusCenterPopupHolder;
    protected ContainerNode _extraFunPopupHolder;
    protected ControlNode _centerTabStates;
    protected ContainerNode _lobbySound;
    protected LinearLayoutGroupNode _bottomRightContainer;
    protected LinearLayoutGroupNode _bottomCenterContainer;
    protected LinearLayoutGroupNode _bottomLeftContainer;
    protected ButtonNode _lobbyBtn;
    protected ContainerNode _allSlotsScrollBarHolder;
    protected ControlNode _overlayStates;
    protected ContainerNode _sortByHolder;
    protected LinearLayoutGroupNode _highRollerHolder;
    protected LinearLayoutGroupNode _spotlightHolder;
    protected LinearLayoutGroupNode _allSlotsHolder;

    /// <summary>
    /// Set only by RegisterToStatesApplier and disposed in Dispose; it is null if registration
    /// never happened.
    /// </summary>
    private IStateApplier StateApplier { get; set; }
    public ControlNode BackgroundHolder => _backgroundHolder;
    public LinearLayoutGroupNode SpotlightHolder => _spotlightHolder;
    public LinearLayoutGroupNode AllSlotsHolder => _allSlotsHolder;
    public LinearLayoutGroupNode HighRollerHolder => _highRollerHolder;
    public LinearLayoutGroupNode TopPanelHolder => _topHolder;
    /// <summary>
    /// These private aliases return the same nodes as the public SpotlightHolder and
    /// AllSlotsHolder.
    /// </summary>
    private LinearLayoutGroupNode CenterPanelSpotlightHolder => _spotlightHolder;
    private LinearLayoutGroupNode CenterPanelAllSlotsHolder => _allSlotsHolder;
    public LinearLayoutGroupNode BottomLeftHolder => _bottomLeftContainer;
    public LinearLayoutGroupNode BottomCenterHolder => _bottomCenterContainer;
    public LinearLayoutGroupNode BottomRightHolder => _bottomRightContainer;
    public ContainerNode ScrollHolder => _allSlotsScrollBarHolder;
    /// <summary>
    /// All three area properties return null until InitializeScrollAreas has run.
    /// </summary>
    public IScrollAreaWithPagination AllSlotsScrollArea => _centerPanelAllSlotsScrollArea;
    public ILobbyScrollArea SpotlightScrollArea => _centerPanelSpotlightScrollArea;
    public ILobbyScrollArea HighLimitRoomScrollArea => _centerPanelHighRollerScrollArea;
    public ContainerNode ExtraFunPopupHolder => _extraFunPopupHolder;
    public ContainerNode BonusCenterPopupHolder => _bonusCenterPopupHolder;
    public ControlNode CenterTabStates => _centerTabStates;

    public LobbyV2UiControl(AbstractNode rootNode) : base(rootNode) { }

    /// <summary>
    /// Each area starts with Size.Empty and the given viewport width; the width can later be
    /// changed through OnChangeScreenRatio.
    /// </summary>
    public void InitializeScrollAreas(int viewportWidth) {
      _centerPanelSpotlightScrollArea = new SpotlightScrollArea(Game, Size.Empty,
          CenterPanelSpotlightHolder, viewportWidth);
      _centerPanelAllSlotsScrollArea = new AllSlotsScrollArea(Game, Size.Empty,
          CenterPanelAllSlotsHolder, viewportWidth);
      _centerPanelHighRollerScrollArea = new LobbyCenterScrollArea(Game, Size.Empty,
          HighRollerHolder, viewportWidth);

      // Only the spotlight and all-slots areas have a SlotViewed event wired here.
      _centerPanelSpotlightScrollArea.SlotViewed += OnSlotViewed;
      _centerPanelAllSlotsScrollArea.SlotViewed += OnSlotViewed;

      _centerPanelSpotlightScrollArea.Scroll += OnSpotlightScrollHandler;
      _centerPanelAllSlotsScrollArea.Scroll += OnAllSlotsScrollHandler;
      _centerPanelHighRollerScrollArea.Scroll += OnHighRollerScrollHandler;

      _scrollAreas = new LobbyCenterScrollArea[]{
        _centerPanelSpotlightScrollArea,
        _centerPanelAllSlotsScrollArea,
        _centerPanelHighRollerScrollArea
      };
    }

    /// <summary>
    /// Puts the given sound in as the single child of _lobbySound and passes
    /// ComponentRemoveMode.Dispose for the children it displaces.
    /// </summary>
    public void ChangeMusic(SoundNode sound) => _lobbySound.SetSingleChild(sound, ComponentRemoveMode.Dispose);
    /// <summary>
    /// Play and Stop act on the first SoundPlayerNode child only; when there is none, the
    /// null-conditional call makes them do nothing.
    /// </summary>
    public void PlayMusic() => _lobbySound.GetFirstChildOfType<SoundPlayerNode>()?.Play();
    public void StopMusic() => _lobbySound.GetFirstChildOfType<SoundPlayerNode>()?.Stop();

    /// <summary>
    /// Sends the same viewport width to all three areas so their layouts stay consistent.
    /// </summary>
    public void OnChangeScreenRatio(int viewportWidth) {
      _centerPanelSpotlightScrollArea.OnChangeScreenRatio(viewportWidth);
      _centerPanelAllSlotsScrollArea.OnChangeScreenRatio(viewportWidth);
      _centerPanelHighRollerScrollArea.OnChangeScreenRatio(viewportWidth);
    }
    public void CalculateScrollAreas() {
      _centerPanelSpotlightScrollArea.CalculateScrollArea();
      _centerPanelAllSlotsScrollArea.CalculateScrollArea();
      _centerPanelHighRollerScrollArea.CalculateScrollArea();
    }
    /// <summary>
    /// Only the spotlight groups and the all-slots slots are repositioned here; the high-roller
    /// area is not touched.
    /// </summary>
    public void CalculatePositions() {
      _centerPanelSpotlightScrollArea.CalculateGroupsPositions();
      _centerPanelAllSlotsScrollArea.CalculateSlotsPositions();
    }

    /// <summary>
    /// Sets the same horizontal offset, with y at 0, on every area. Unlike the keyed overload, it
    /// does no range check.
    /// </summary>
    public void ScrollTo(float scrollPosition) => _scrollAreas.ForEach(x => x.ContentOffset = new Vector2D(scrollPosition, 0));

    /*
     * Scrolls the group with the given holder id to a certain scroll position, but only if it is valid for that group
     */
    public void ScrollTo(string scrollAreaHolderId, float scrollPosition) {
      // A negative position is ignored rather than clamped.
      if (scrollPosition < 0) {
        return;
      }

      // Finds the area by its holder id, taken from the first child of its first child, the same
      // path that GetScrollAreaHolderId uses. If no id matches, nothing happens.
      var requiredScrollArea = _scrollAreas
          .FirstOrDefault(x => x.Children[0]?.Children[0]?.Id == scrollAreaHolderId);

      // The offset must be strictly less than the content width. For example, with a content width
      // of 1200, positions 0 to 1199.9 are applied, while 1200 or more is ignored.
      if (requiredScrollArea is not null && requiredScrollArea.ContentSize.Width >
          scrollPosition) {
        requiredScrollArea.ContentOffset = new Vector2D(scrollPosition, 0);
      }
    }

    private void OnSpotlightScrollHandler(Vector2D offset) => OnScroll?.Invoke(GetScrollAreaHolderId(_centerPanelSpotlightScrollArea), offset);
    private void OnAllSlotsScrollHandler(Vector2D offset) => OnScroll?.Invoke(GetScrollAreaHolderId(_centerPanelAllSlotsScrollArea), offset);
    private void OnHighRollerScrollHandler(Vector2D offset) => OnScroll?.Invoke(GetScrollAreaHolderId(_centerPanelHighRollerScrollArea), offset);

    /// <summary>
    /// Returns null when the first child is null, because of the null-conditional access.
    /// </summary>
    private string GetScrollAreaHolderId(LobbyCenterScrollArea scrollArea) => scrollArea.Children[0]?.Children[0]?.Id;

    private void OnSlotViewed(SlotViewedModel slotViewedModel) => SlotViewed?.Invoke(slotViewedModel);

    /// <summary>
    /// Gathers IBottomPanelItem children from left, then center, then right, each in container
    /// order, and calls Intro on each in turn. With a nonzero delay it waits before every item, the
    /// first one included. For example, three items with a 100 ms delay start their intros at about
    /// 100, 200 and 300 ms.
    /// </summary>
    public async Task BottomPanelIntroAsync(CancellationToken cancellationToken,
        int delayBetweenEachItemIntroMs = 0) {
      var bottomPanelItems = new List<IBottomPanelItem>();

      bottomPanelItems.AddRange(BottomLeftHolder.GetChildrenOfTypeInOrder<IBottomPanelItem>());
      bottomPanelItems.AddRange(BottomCenterHolder.GetChildrenOfTypeInOrder<IBottomPanelItem>());
      bottomPanelItems.AddRange(BottomRightHolder.GetChildrenOfTypeInOrder<IBottomPanelItem>());

      foreach (var bottomPanelItem in bottomPanelItems) {
        // With a zero delay, no wait happens, so every intro runs synchronously within this call
        // and the token is never used.
        if (delayBetweenEachItemIntroMs != 0) {
          await GameTimer.Wait(delayBetweenEachItemIntroMs, FramePulse, cancellationToken);
        }

        bottomPanelItem.Intro();
      }
    }

    /// <summary>
    /// Runs synchronously despite returning a Task: it calls Outro on each item in left, center,
    /// right order with no delay, then returns a completed task. The token is not used.
    /// </summary>
    public Task BottomPanelOutroAsync(CancellationToken cancellationToken) {
      var bottomPanelItems = new List<IBottomPanelItem>();

      bottomPanelItems.AddRange(BottomLeftHolder.GetChildrenOfTypeInOrder<IBottomPanelItem>());
      bottomPanelItems.AddRange(BottomCenterHolder.GetChildrenOfTypeInOrder<IBottomPanelItem>());
      bottomPanelItems.AddRange(BottomRightHolder.GetChildrenOfTypeInOrder<IBottomPanelItem>());

      foreach (var bottomPanelItem in bottomPanelItems) {
        bottomPanelItem.Outro();
      }

      return Task.CompletedTask;
    }

    /// <summary>
    /// Uses the same left, center, right order as the intro and outro methods, calling Empty on
    /// each item immediately.
    /// </summary>
    public void BottomPanelEmpty() {
      var bottomPanelItems = new List<IBottomPanelItem>();

      bottomPanelItems.AddRange(BottomLeftHolder.GetChildrenOfTypeInOrder<IBottomPanelItem>());
      bottomPanelItems.AddRange(BottomCenterHolder.GetChildrenOfTypeInOrder<IBottomPanelItem>());
      bottomPanelItems.AddRange(BottomRightHolder.GetChildrenOfTypeInOrder<IBottomPanelItem>());

      foreach (var bottomPanelItem in bottomPanelItems) {
        bottomPanelItem.Empty();
      }
    }

    /// <summary>
    /// Builds a LobbyV2StateApplier bound to this control and registers it, keeping the instance so
    /// Dispose can release it.
    /// </summary>
    public void RegisterToStatesApplier(IStatesApplierService statesApplierService) {
      StateApplier = new LobbyV2StateApplier(this);
      statesApplierService.RegisterStateApplier(StateApplier);
    }

    /// <summary>
    /// Always returns false and performs no action of its own for back navigation.
    /// </summary>
    public bool OnNavigateBack() => false;

    /// <summary>
    /// The async tab methods post literal event names that match States.ToSpotlight, ToAllSlots and
    /// ToHighRoller. Each returns the Task from PostStateMachineEventAsync, so callers can await
    /// it.
    /// </summary>
    public Task CenterTabStates_ToSpotlightAsync(CancellationToken cancellationToken) =>
        _centerTabStates.PostStateMachineEventAsync("toSpotlight", cancellationToken);
    public Task CenterTabStates_ToAllSlotsAsync(CancellationToken cancellationToken) =>
        _centerTabStates.PostStateMachineEventAsync("toAllSlots", cancellationToken);
    public Task CenterTabStates_ToHighRollerAsync(CancellationToken cancellationToken) =>
        _centerTabStates.PostStateMachineEventAsync("toHighRoller", cancellationToken);

    /// <summary>
    /// Maps the active state id to an area: "highRoller" and "allSlots" select their own areas, and
    /// any other id falls back to spotlight.
    /// </summary>
    public ILobbyScrollArea GetActiveScrollArea() {
      return _centerTabStates.GetActiveStateId() switch {
        "highRoller" => _centerPanelHighRollerScrollArea,
        "allSlots" => _centerPanelAllSlotsScrollArea,
        _ => _centerPanelSpotlightScrollArea
      };
    }

    /// <summary>
    /// A null area makes this a no-op.
    /// </summary>
    public void ScrollToMachineInScrollArea(int slotId, ILobbyScrollArea scrollArea) =>
        scrollArea?.ScrollToMachine(slotId);

    /// <summary>
    /// Clears the spotlight and all-slots holders first, then unhooks and disposes each area. The
    /// null checks let Dispose succeed when InitializeScrollAreas never ran. The high-roller
    /// holder's children are not removed here. Nothing happens when disposing is false.
    /// </summary>
    protected override void Dispose(bool disposing) {
      if (disposing) {
        CenterPanelSpotlightHolder.RemoveAllChildren(ComponentRemoveMode.Dispose);
        CenterPanelAllSlotsHolder.RemoveAllChildren(ComponentRemoveMode.Dispose);

        if (_centerPanelAllSlotsScrollArea != null) {
          _centerPanelAllSlotsScrollArea.SlotViewed -= OnSlotViewed;
          _centerPanelAllSlotsScrollArea.Scroll -= OnAllSlotsScrollHandler;
          _centerPanelAllSlotsScrollArea.Dispose();
        }

        if (_centerPanelSpotlightScrollArea != null) {
          _centerPanelSpotlightScrollArea.SlotViewed -= OnSlotViewed;
          _centerPanelSpotlightScrollArea.Scroll -= OnSpotlightScrollHandler;
          _centerPanelSpotlightScrollArea.Dispose();
        }

        if (_centerPanelHighRollerScrollArea != null) {
          _centerPanelHighRollerScrollArea.Scroll -= OnHighRollerScrollHandler;
          _centerPanelHighRollerScrollArea.Dispose();
        }

        // Uses a null-conditional call because RegisterToStatesApplier may never have been called.
        StateApplier?.Dispose();

        base.Dispose(true);
      }
    }

    public void CenterStates_Show() => _centerStates.StateMachine.SendEvent(States.Show);

    public void CenterStates_Hide() => _centerStates.StateMachine.SendEvent(States.Hide);

    public void CenterTabStates_Spotlight() => _centerTabStates.StateMachine.SendEvent(States.Spotlight);

    /// <summary>
    /// ToAllSlots, ToSpotlight and ToHighRoller send the same names as the async methods, but they
    /// call SendEvent directly and return nothing to wait on.
    /// </summary>
    public void CenterTabStates_ToAllSlots() => _centerTabStates.StateMachine.SendEvent(States.ToAllSlots);

    public void CenterTabStates_AllSlots() => _centerTabStates.StateMachine.SendEvent(States.AllSlots);

    public void CenterTabStates_ToSpotlight() => _centerTabStates.StateMachine.SendEvent(States.ToSpotlight);

    public void CenterTabStates_ToHighRoller() => _centerTabStates.StateMachine.SendEvent(States.ToHighRoller);

    public void CenterTabStates_HighRoller() => _centerTabStates.StateMachine.SendEvent(States.HighRoller);

    public void CenterTabStates_HighRollerOutro() => _centerTabStates.StateMachine.SendEvent(States.HighRollerOutro);

    public void LobbyBtnStates_Empty() => _lobbyBtnStates.StateMachine.SendEvent(States.Empty);

    public void LobbyBtnStates_Intro() => _lobbyBtnStates.StateMachine.SendEvent(States.Intro);

    public void LobbyBtnStates_Static() => _lobbyBtnStates.StateMachine.SendEvent(States.Static);

    public void LobbyBtnStates_Outro() => _lobbyBtnStates.StateMachine.SendEvent(States.Outro);

    /// <summary>
    /// This event goes to the button's own state machine, not to _lobbyBtnStates.
    /// </summary>
    public void LobbyBtn_Up() => _lobbyBtn.StateMachine.SendEvent(States.Up);

    public void ScrollStates_HideSB() => _scrollStates.StateMachine.SendEvent(States.HideSB);

    public void ScrollStates_ShowSB() => _scrollStates.StateMachine.SendEvent(States.ShowSB);

    public void SortingStates_Show() => _sortingStates.StateMachine.SendEvent(States.Show);

    public void SortingStates_Hide() => _sortingStates.StateMachine.SendEvent(States.Hide);

    public void OverlayStates_Empty() => _overlayStates.StateMachine.SendEvent(States.Empty);

    public void OverlayStates_Intro() => _overlayStates.StateMachine.SendEvent(States.Intro);

    public void OverlayStates_Static() => _overlayStates.StateMachine.SendEvent(States.Static);

    public void OverlayStates_Outro() => _overlayStates.StateMachine.SendEvent(States.Outro);

    /// <summary>
    /// The order matters: later lookups search inside nodes found earlier. These include
    /// centerTabStates and lobbySound under centerStates, the containers under their holders,
    /// LobbyBtn under LobbyBtnStates, overlayStates and sortByHolder under sortingStates, and the
    /// three slot holders under centerTabStates. Moving a child lookup above its parent would call
    /// FindById on null.
    /// </summary>
    protected override void InitializeComponents() {
            _backgroundHolder = _sceneObject.FindById<ControlNode>("BackgroundHolder");
            _centerStates = _sceneObject.FindById<ControlNode>("centerStates");
            _bottomRightHolder = _sceneObject.FindById<BoundsLayoutElementNode>("bottomRightHolder");
            _bottomCenterHolder = _sceneObject.FindById<BoundsLayoutElementNode>("bottomCenterHolder");
            _bottomLeftHolder = _sceneObject.FindById<BoundsLayoutElementNode>("bottomLeftHolder");
            _lobbyBtnStates = _sceneObject.FindById<ControlNode>("LobbyBtnStates");
            _scrollStates = _sceneObject.FindById<ControlNode>("scrollStates");
            _topHolder = _sceneObject.FindById<LinearLayoutGroupNode>("TopHolder");
            _sortingStates = _sceneObject.FindById<ControlNode>("sortingStates");
            _bonusCenterPopupHolder = _sceneObject.FindById<ContainerNode>("bonusCenterPopupHolder");
            _extraFunPopupHolder = _sceneObject.FindById<ContainerNode>("extraFunPopupHolder");
            _centerTabStates = _centerStates.FindById<ControlNode>("centerTabStates");
            _lobbySound = _centerStates.FindById<ContainerNode>("lobbySound");
            _bottomRightContainer = _bottomRightHolder.FindById<LinearLayoutGroupNode>("bottomRightContainer");
            _bottomCenterContainer = _bottomCenterHolder.FindById<LinearLayoutGroupNode>("bottomCenterContainer");
            _bottomLeftContainer = _bottomLeftHolder.FindById<LinearLayoutGroupNode>("bottomLeftContainer");
            _lobbyBtn = _lobbyBtnStates.FindById<ButtonNode>("LobbyBtn");
            _allSlotsScrollBarHolder = _scrollStates.FindById<ContainerNode>("allSlotsScrollBarHolder");
            _overlayStates = _sortingStates.FindById<ControlNode>("overlayStates");
            _sortByHolder = _sortingStates.FindById<ContainerNode>("sortByHolder");
            _highRollerHolder = _centerTabStates.FindById<LinearLayoutGroupNode>("HighRollerHolder");
            _spotlightHolder = _centerTabStates.FindById<LinearLayoutGroupNode>("spotlightHolder");
            _allSlotsHolder = _centerTabStates.FindById<LinearLayoutGroupNode>("allSlotsHolder");
      base.InitializeComponents();
    }

    /// <summary>
    /// These names are sent unchanged to the state machines. The async tab methods and
    /// GetActiveScrollArea use their own matching literals, so renaming a constant here does not
    /// change those methods.
    /// </summary>
    public static class States {
      public const string Show = "show";
      public const string Hide = "hide";
      public const string Spotlight = "spotlight";
      public const string ToAllSlots = "toAllSlots";
      public const string AllSlots = "allSlots";
      public const string ToSpotlight = "toSpotlight";
      public const string ToHighRoller = "toHighRoller";
      public const string HighRoller = "highRoller";
      public const string HighRollerOutro = "highRollerOutro";
      public const string Empty = "empty";
      public const string Intro = "intro";
      public const string Static = "static";
      public const string Outro = "outro";
      public const string Up = "up";
      public const string HideSB = "hideSB";
      public const string ShowSB = "showSB";
    }
  }
}
