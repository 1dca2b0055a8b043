/*
 * Drives one album group page whose cards sit in seventeen numbered slots plus two ace slots, each
 * made of nodes that InitializeComponents looks up by id in the bound scene. OnInitialize then
 * builds the lookup tables: layouts paired with intro and outro actions, one awaitable intro,
 * per-layout ace index mappings, the slot models and the frame-flash actions. Callers choose a
 * layout with SetGroupTemplate or SetGroupLayoutTemplate. Either call stores the current layout
 * that GetCardHolder and ShowGroupTemplateOutroAnimation read, so one of them has to run before
 * those two. An idle cycle, driven by a countdown GameTimer, flashes a random frame from a
 * caller-supplied id list and reschedules itself until it is stopped or disposed. The many small
 * public methods below each send one fixed event string to one node's state machine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Common.UI.UserInterface.RomanRiddle.GroupPages;
using Evtero;
using Evtero.Ext.Utils;
using Evtero.Fsm;
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
namespace ZALVETIA.Common.UI.UserInterface.GenericAlbum.GroupPages
{
    /// <summary>
    /// Binds this control to the scene object at this resource path; every id that
    /// InitializeComponents looks up is searched for in that scene.
    /// </summary>
    [SceneResource("GenericAlbum/CardLayoutTemplates/scene.object")]
    public class GenericAlbumDynamicGroupPageUiControl : UiControl
    {
        /// <summary>
        /// Regular slot models in slot order: index 0 wraps slot 1's nodes and index 16 wraps slot
        /// 17's. A card number used with this list is therefore zero-based and must lie in 0..16,
        /// otherwise the List indexer throws ArgumentOutOfRangeException.
        /// </summary>
        private IList<GenericAlbumCardSceneItemModel> _cardSceneItemModels;

        /// <summary>
        /// Each entry pairs a layout with the action that starts it (Item2) and the action
        /// ShowGroupTemplateOutroAnimation runs when leaving it (Item3). Lookups use First on
        /// Item1, so the first entry for a layout wins, and a layout with no entry makes First
        /// throw InvalidOperationException.
        /// </summary>
        private IList<(CardLayoutTemplate, Action, Action)> _cardLayoutTemplates;

        /// <summary>
        /// Layouts that have an awaitable intro. Only LayoutType130 is registered, and
        /// SetGroupTemplateAsync indexes this dictionary directly, so any other layout throws
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<CardLayoutTemplate, Func<CancellationToken, Task>> _cardLayoutTemplatesAsync;

        /// <summary>
        /// Frame-flash actions indexed by the ids passed to StartIdleFrameAnimation: id 0 flashes
        /// slot 1's frame and id 11 flashes slot 12's. Slots 13 to 17 and the aces have no frame
        /// node and no entry here.
        /// </summary>
        private IList<Action> _cardFrameAnimations;

        /// <summary>
        /// Layout read by GetCardSceneItemModel and ShowGroupTemplateOutroAnimation. Only
        /// SetGroupTemplate and SetGroupLayoutTemplate set it, and until one of them runs it holds
        /// the enum's default value.
        /// </summary>
        private CardLayoutTemplate _currentCardLayoutTemplate;

        /// <summary>
        /// For each layout, the card numbers that resolve to the two ace models instead of the
        /// regular list. A layout missing here makes GetCardSceneItemModel throw
        /// KeyNotFoundException. Each mapping is built from three numbers, and wherever -1 appears,
        /// a comparison against it can never match a non-negative card number.
        /// </summary>
        private Dictionary<CardLayoutTemplate, CardSceneItemModelIndexMapping> _cardSceneItemModelIndexMappings;

        /// <summary>
        /// Model for the Ace1 slot, returned whenever the card number equals the current mapping's
        /// FirstAceIndex.
        /// </summary>
        private GenericAlbumCardSceneItemModel _firstAceSceneItemModel;

        /// <summary>
        /// Model for the Ace2 slot, returned whenever the card number equals the current mapping's
        /// SecondAceIndex.
        /// </summary>
        private GenericAlbumCardSceneItemModel _secondAceSceneItemModel;

        /// <summary>
        /// Таймер для проигрывания анимаций на положении кусочков карточки.
        /// </summary>
        private GameTimer _idleTimer;

        /// <summary>
        /// Ids the idle cycle picks from. The caller's list is stored by reference, so later
        /// changes the caller makes to it affect which frames the cycle can pick.
        /// </summary>
        private IList<int> _animIds;

        /// <summary>
        /// Минимальный интервал задержки в проигрывании "состояния покоя" карточки.
        /// </summary>
        private const int IdleAnimationMinIntervalMs = 1000;

        /// <summary>
        /// Максимальный интервал задержки в проигрывании "состояния покоя" карточки.
        /// </summary>
        private const int IdleAnimationMaxIntervalMs = 4000;

        /// <summary>
        /// Raised each time the power-info button is clicked. The handler is wired in OnInitialize,
        /// and the ?. invocation means a click with no subscriber does nothing.
        /// </summary>
        public event Action PowerItemTooltipClicked;
        /// <summary>
        /// Root layout node. Its state machine receives the layout intro, static and outro events,
        /// and all slot root nodes are looked up under it.
        /// </summary>
        protected ControlNode _cardLayoutTemplate;
        /// <summary>
        /// Parent of the power-info button; PowerInfoStates_On and PowerInfoStates_Off send their
        /// events to it.
        /// </summary>
        protected ControlNode _powerInfoStates;
        /// <summary>
        /// Node whose state machine plays or hides the new-item sound.
        /// </summary>
        protected ControlNode _soundsStatesContainer;
        /// <summary>
        /// Slot roots: seventeen numbered slots plus Ace1 and Ace2. Every per-slot child node below
        /// is looked up under one of these, because the child ids repeat in every slot.
        /// </summary>
        protected RenderStatesNode _itemStates11;
        protected RenderStatesNode _itemStates10;
        protected RenderStatesNode _itemStates9;
        protected RenderStatesNode _itemStates8;
        protected RenderStatesNode _itemStates7;
        protected RenderStatesNode _itemStates6;
        protected RenderStatesNode _itemStates5;
        protected RenderStatesNode _itemStatesAce1;
        protected RenderStatesNode _itemStates4;
        protected RenderStatesNode _itemStates3;
        protected RenderStatesNode _itemStates2;
        protected RenderStatesNode _itemStates1;
        protected RenderStatesNode _itemStatesAce2;
        protected RenderStatesNode _itemStates12;
        protected RenderStatesNode _itemStates14;
        protected RenderStatesNode _itemStates13;
        protected RenderStatesNode _itemStates15;
        protected RenderStatesNode _itemStates17;
        protected RenderStatesNode _itemStates16;
        /// <summary>
        /// Power-info button. Its Clicked event is forwarded to PowerItemTooltipClicked, and
        /// SetPowerItemsTutorialButtonVisibility sets its Hidden flag.
        /// </summary>
        protected ButtonNode _powerInfo;
        /// <summary>
        /// Containers for each slot's card content; GetCardHolder hands one of these out through
        /// the slot's model.
        /// </summary>
        protected ContainerNode _itemStates11ItemHolder;
        protected ContainerNode _itemStates10ItemHolder;
        protected ContainerNode _itemStates9ItemHolder;
        protected ContainerNode _itemStates8ItemHolder;
        protected ContainerNode _itemStates7ItemHolder;
        protected ContainerNode _itemStates6ItemHolder;
        protected ContainerNode _itemStates5ItemHolder;
        protected ContainerNode _itemStatesAce1ItemHolder;
        protected ContainerNode _itemStates4ItemHolder;
        protected ContainerNode _itemStates3ItemHolder;
        protected ContainerNode _itemStates2ItemHolder;
        protected ContainerNode _itemStates1ItemHolder;
        protected ContainerNode _itemStatesAce2ItemHolder;
        protected ContainerNode _itemStates12ItemHolder;
        protected ContainerNode _itemStates14ItemHolder;
        protected ContainerNode _itemStates13ItemHolder;
        protected ContainerNode _itemStates15ItemHolder;
        protected ContainerNode _itemStates17ItemHolder;
        protected ContainerNode _itemStates16ItemHolder;
        /// <summary>
        /// Per-slot checkbox state nodes that take the default, not_collected and collected events;
        /// each one is also passed as the third argument to its slot model.
        /// </summary>
        protected ControlNode _itemStates11checkboxStates;
        protected ControlNode _itemStates10checkboxStates;
        protected ControlNode _itemStates9checkboxStates;
        protected ControlNode _itemStates8checkboxStates;
        protected ControlNode _itemStates7checkboxStates;
        protected ControlNode _itemStates6checkboxStates;
        protected ControlNode _itemStates5checkboxStates;
        protected ControlNode _itemStatesAce1checkboxStates;
        protected ControlNode _itemStates4checkboxStates;
        protected ControlNode _itemStates3checkboxStates;
        protected ControlNode _itemStates2checkboxStates;
        protected ControlNode _itemStates1checkboxStates;
        protected ControlNode _itemStatesAce2checkboxStates;
        protected ControlNode _itemStates12checkboxStates;
        protected ControlNode _itemStates14checkboxStates;
        protected ControlNode _itemStates13checkboxStates;
        protected ControlNode _itemStates15checkboxStates;
        protected ControlNode _itemStates17checkboxStates;
        protected ControlNode _itemStates16checkboxStates;
        /// <summary>
        /// Frame state nodes exist only for slots 1 to 12, matching the twelve entries of
        /// _cardFrameAnimations.
        /// </summary>
        protected ControlNode _itemStates11frameStates;
        protected ControlNode _itemStates10frameStates;
        protected ControlNode _itemStates9frameStates;
        protected ControlNode _itemStates8frameStates;
        protected ControlNode _itemStates7frameStates;
        protected ControlNode _itemStates6frameStates;
        protected ControlNode _itemStates5frameStates;
        protected ControlNode _itemStates4frameStates;
        protected ControlNode _itemStates3frameStates;
        protected ControlNode _itemStates2frameStates;
        protected ControlNode _itemStates1frameStates;
        protected ControlNode _itemStates12frameStates;
        /// <summary>
        /// Placeholders, again only for slots 1 to 12; InitializeComponents assigns them.
        /// </summary>
        protected WidgetNode _itemStates11itemPlaceholder;
        protected WidgetNode _itemStates10itemPlaceholder;
        protected WidgetNode _itemStates9itemPlaceholder;
        protected WidgetNode _itemStates8itemPlaceholder;
        protected WidgetNode _itemStates7itemPlaceholder;
        protected WidgetNode _itemStates6itemPlaceholder;
        protected WidgetNode _itemStates5itemPlaceholder;
        protected WidgetNode _itemStates4itemPlaceholder;
        protected WidgetNode _itemStates3itemPlaceholder;
        protected WidgetNode _itemStates2itemPlaceholder;
        protected WidgetNode _itemStates1itemPlaceholder;
        protected WidgetNode _itemStates12itemPlaceholder;
        /// <summary>
        /// Checkbox nodes inside each checkboxStates node. Only the two ace ones are passed into a
        /// slot model; the others are reached through the _Up sender methods.
        /// </summary>
        protected CheckBoxNode _itemStates11checkboxStatescheckbox;
        protected CheckBoxNode _itemStates10checkboxStatescheckbox;
        protected CheckBoxNode _itemStates9checkboxStatescheckbox;
        protected CheckBoxNode _itemStates8checkboxStatescheckbox;
        protected CheckBoxNode _itemStates7checkboxStatescheckbox;
        protected CheckBoxNode _itemStates6checkboxStatescheckbox;
        protected CheckBoxNode _itemStates5checkboxStatescheckbox;
        protected CheckBoxNode _itemStatesAce1checkboxStatescheckbox;
        protected CheckBoxNode _itemStates4checkboxStatescheckbox;
        protected CheckBoxNode _itemStates3checkboxStatescheckbox;
        protected CheckBoxNode _itemStates2checkboxStatescheckbox;
        protected CheckBoxNode _itemStates1checkboxStatescheckbox;
        protected CheckBoxNode _itemStatesAce2checkboxStatescheckbox;
        protected CheckBoxNode _itemStates12checkboxStatescheckbox;
        protected CheckBoxNode _itemStates14checkboxStatescheckbox;
        protected CheckBoxNode _itemStates13checkboxStatescheckbox;
        protected CheckBoxNode _itemStates15checkboxStatescheckbox;
        protected CheckBoxNode _itemStates17checkboxStatescheckbox;
        protected CheckBoxNode _itemStates16checkboxStatescheckbox;

        /// <summary>
        /// Returns the control itself, typed as AbstractNode.
        /// </summary>
        public AbstractNode Scene => this;
        /// <summary>
        /// Only forwards the root node to UiControl; node lookups and table building happen later,
        /// in InitializeComponents and OnInitialize.
        /// </summary>
        public GenericAlbumDynamicGroupPageUiControl(AbstractNode rootNode)
            : base(rootNode)
        {

        }
        /// <summary>
        /// Builds every lookup table from the node fields, so it relies on InitializeComponents
        /// having assigned them already. A field that is still null at this point would be stored
        /// as null inside the slot models.
        /// </summary>
        protected override void OnInitialize()
        {
            base.OnInitialize();
            // Intro and outro actions for each layout. LayoutType130 is paired with the intro13_1
            // and static13_1 senders, so its outro step sends static13_1; States defines no outro
            // event for 13_1.
            _cardLayoutTemplates = new List<(CardLayoutTemplate, Action, Action)>
            {
                (CardLayoutTemplate.LayoutType111, CardLayoutTemplate_Intro111, CardLayoutTemplate_Outro111),
                (CardLayoutTemplate.LayoutType112, CardLayoutTemplate_Intro112, CardLayoutTemplate_Outro112),
                (CardLayoutTemplate.LayoutType120, CardLayoutTemplate_Intro120, CardLayoutTemplate_Outro120),
                (CardLayoutTemplate.LayoutType121, CardLayoutTemplate_Intro121, CardLayoutTemplate_Outro121),
                (CardLayoutTemplate.LayoutType130, CardLayoutTemplate_Intro131, CardLayoutTemplate_Static131),
                (CardLayoutTemplate.LayoutType141, CardLayoutTemplate_Intro141, CardLayoutTemplate_Outro141),
                (CardLayoutTemplate.LayoutType151, CardLayoutTemplate_Intro151, CardLayoutTemplate_Outro151),
                (CardLayoutTemplate.LayoutType171, CardLayoutTemplate_Intro171, CardLayoutTemplate_Outro171),
                (CardLayoutTemplate.LayoutType172, CardLayoutTemplate_Intro172, CardLayoutTemplate_Outro172),
            };

            // LayoutType130's intro is also available as an awaitable call, which posts the same
            // intro13_1 event through PostStateMachineEventAsync.
            _cardLayoutTemplatesAsync = new Dictionary<CardLayoutTemplate, Func<CancellationToken, Task>>
            {
                { CardLayoutTemplate.LayoutType130, CardLayoutTemplateIntro131Async },
            };

            // GetCardSceneItemModel compares a card number with the FirstAceIndex and
            // SecondAceIndex of the current layout's entry. Any card that matches neither falls
            // through to _cardSceneItemModels.
            _cardSceneItemModelIndexMappings = new Dictionary<CardLayoutTemplate, CardSceneItemModelIndexMapping>
            {
                { CardLayoutTemplate.LayoutType111, new CardSceneItemModelIndexMapping(10, 11, -1) },
                { CardLayoutTemplate.LayoutType112, new CardSceneItemModelIndexMapping(10, 11, 12) },
                { CardLayoutTemplate.LayoutType120, new CardSceneItemModelIndexMapping(11, -1, -1) },
                { CardLayoutTemplate.LayoutType121, new CardSceneItemModelIndexMapping(11, 12, -1) },
                { CardLayoutTemplate.LayoutType130, new CardSceneItemModelIndexMapping(13, -1, -1) },
                { CardLayoutTemplate.LayoutType141, new CardSceneItemModelIndexMapping(13, 14, -1) },
                { CardLayoutTemplate.LayoutType151, new CardSceneItemModelIndexMapping(14, 15, -1) },
                { CardLayoutTemplate.LayoutType171, new CardSceneItemModelIndexMapping(16, 17, -1) },
                { CardLayoutTemplate.LayoutType172, new CardSceneItemModelIndexMapping(16, 17, 18) },
            };

            // Slot models for slots 1 to 17 in order. The second argument is null for all of them,
            // whereas the ace models below receive their CheckBoxNode in that position.
            _cardSceneItemModels = new List<GenericAlbumCardSceneItemModel>
            {
                new GenericAlbumCardSceneItemModel(_itemStates1ItemHolder, null, _itemStates1checkboxStates),
                new GenericAlbumCardSceneItemModel(_itemStates2ItemHolder, null, _itemStates2checkboxStates),
                new GenericAlbumCardSceneItemModel(_itemStates3ItemHolder, null, _itemStates3checkboxStates),
                new GenericAlbumCardSceneItemModel(_itemStates4ItemHolder, null, _itemStates4checkboxStates),
                new GenericAlbumCardSceneItemModel(_itemStates5ItemHolder, null, _itemStates5checkboxStates),
                new GenericAlbumCardSceneItemModel(_itemStates6ItemHolder, null, _itemStates6checkboxStates),
                new GenericAlbumCardSceneItemModel(_itemStates7ItemHolder, null, _itemStates7checkboxStates),
                new GenericAlbumCardSceneItemModel(_itemStates8ItemHolder, null, _itemStates8checkboxStates),
                new GenericAlbumCardSceneItemModel(_itemStates9ItemHolder, null, _itemStates9checkboxStates),
                new GenericAlbumCardSceneItemModel(_itemStates10ItemHolder, null, _itemStates10checkboxStates),
                new GenericAlbumCardSceneItemModel(_itemStates11ItemHolder, null, _itemStates11checkboxStates),
                new GenericAlbumCardSceneItemModel(_itemStates12ItemHolder, null, _itemStates12checkboxStates),
                new GenericAlbumCardSceneItemModel(_itemStates13ItemHolder, null, _itemStates13checkboxStates),
                new GenericAlbumCardSceneItemModel(_itemStates14ItemHolder, null, _itemStates14checkboxStates),
                new GenericAlbumCardSceneItemModel(_itemStates15ItemHolder, null, _itemStates15checkboxStates),
                new GenericAlbumCardSceneItemModel(_itemStates16ItemHolder, null, _itemStates16checkboxStates),
                new GenericAlbumCardSceneItemModel(_itemStates17ItemHolder, null, _itemStates17checkboxStates)
            };

            // List position equals frame id; id 4, for example, runs
            // ItemStates5frameStates_ShowFrame.
            _cardFrameAnimations = new List<Action>
            {
                ItemStates1frameStates_ShowFrame,
                ItemStates2frameStates_ShowFrame,
                ItemStates3frameStates_ShowFrame,
                ItemStates4frameStates_ShowFrame,
                ItemStates5frameStates_ShowFrame,
                ItemStates6frameStates_ShowFrame,
                ItemStates7frameStates_ShowFrame,
                ItemStates8frameStates_ShowFrame,
                ItemStates9frameStates_ShowFrame,
                ItemStates10frameStates_ShowFrame,
                ItemStates11frameStates_ShowFrame,
                ItemStates12frameStates_ShowFrame
            };
            
            // Ace models sit outside _cardSceneItemModels and are reached only through the current
            // layout's index mapping.
            _firstAceSceneItemModel = new GenericAlbumCardSceneItemModel(_itemStatesAce1ItemHolder, _itemStatesAce1checkboxStatescheckbox, _itemStatesAce1checkboxStates);
            _secondAceSceneItemModel = new GenericAlbumCardSceneItemModel(_itemStatesAce2ItemHolder, _itemStatesAce2checkboxStatescheckbox, _itemStatesAce2checkboxStates);
            // Subscribed once per OnInitialize. The lambda re-raises the click as
            // PowerItemTooltipClicked, so callers need not touch the button node.
            _powerInfo.Clicked += () =>
            {
                PowerItemTooltipClicked?.Invoke();
            };
        }

        /// <summary>
        /// Returns the task from posting intro13_1 with the caller's token, without awaiting it.
        /// Completion and cancellation are therefore whatever PostStateMachineEventAsync provides.
        /// </summary>
        private Task CardLayoutTemplateIntro131Async(CancellationToken token)
        {
            return _cardLayoutTemplate.PostStateMachineEventAsync(States.Intro131, token);
        }

        /// <summary>
        /// Resolves cardNumber through the current layout. If the current mapping lists it as an
        /// ace index, the ace model's holder is returned; otherwise the holder of
        /// _cardSceneItemModels[cardNumber] is returned. Example: if the current layout's
        /// FirstAceIndex is 10, card 10 yields the Ace1 holder while card 9 yields slot 10's
        /// holder.
        /// </summary>
        public ContainerNode GetCardHolder(int cardNumber)
        {
            return GetCardSceneItemModel(cardNumber).CardHolder;
        }

        /// <summary>
        /// Sends playNewSound to the sounds node, the same as calling
        /// SoundsStatesContainer_PlayNewSound.
        /// </summary>
        public void PlayNewItemSound()
        {
            SoundsStatesContainer_PlayNewSound();
        }

        /// <summary>
        /// Hides the power-info button when visible is false and shows it when visible is true.
        /// </summary>
        public void SetPowerItemsTutorialButtonVisibility(bool visible)
        {
            _powerInfo.Hidden = !visible;
        }

        /// <summary>
        /// Runs the layout's intro action, then records the layout as current. If the layout has no
        /// entry, First throws before the field changes, and if the intro throws, the previous
        /// layout stays current.
        /// </summary>
        public void SetGroupTemplate(CardLayoutTemplate cardLayoutTemplate)
        {
            _cardLayoutTemplates.First(x => x.Item1 == cardLayoutTemplate).Item2();
            _currentCardLayoutTemplate = cardLayoutTemplate;
        }

        /// <summary>
        /// NOTE !!! Useful only for done cards !!!
        /// </summary>
        public void SetGroupLayoutTemplate(CardLayoutTemplate cardLayoutTemplate)
        {
            // Records the layout without sending any intro event. GetCardHolder and
            // ShowGroupTemplateOutroAnimation then work for this layout while the scene keeps
            // whatever state it already has.
            _currentCardLayoutTemplate = cardLayoutTemplate;
        }

        /// <summary>
        /// Starts the layout's awaitable intro. Unlike SetGroupTemplate, it does not change
        /// _currentCardLayoutTemplate, so GetCardHolder keeps resolving against the layout stored
        /// earlier.
        /// </summary>
        public Task SetGroupTemplateAsync(CardLayoutTemplate cardLayoutTemplate, CancellationToken token)
        {
            return _cardLayoutTemplatesAsync[cardLayoutTemplate](token);
        }
        
        /// <summary>
        /// Runs the outro action of the current layout. Before any layout has been stored, the
        /// lookup uses the enum default and throws InvalidOperationException if that value has no
        /// entry.
        /// </summary>
        public void ShowGroupTemplateOutroAnimation()
        {
            _cardLayoutTemplates.First(x => x.Item1 == _currentCardLayoutTemplate).Item3();
        }

        /// <summary>
        /// Null or empty ids return at once and leave any existing timer untouched. Otherwise the
        /// ids are kept, and a new countdown timer is created with a first delay drawn from the two
        /// interval constants. The timer is subscribed to RunIdleAnimation, started, and replaces
        /// the previous value of _idleTimer.
        /// </summary>
        public void StartIdleFrameAnimation(IList<int> animIds)
        {
            if (animIds.IsNullOrEmpty())
            {
                return;
            }

            _animIds = animIds;
            _idleTimer = new GameTimer(RandomUtils.Next(IdleAnimationMinIntervalMs, IdleAnimationMaxIntervalMs), GameTimer.TimerMode.Countdown);
            // RunIdleAnimation restarts this same timer itself, so this one subscription keeps the
            // cycle going round after round.
            _idleTimer.Elapsed += RunIdleAnimation;
            _idleTimer.Start();
        }

        /// <summary>
        /// Timer callback: stops the timer, runs one random frame flash, and restarts the countdown
        /// with a fresh delay, so flashes repeat until StopIdleFrameAnimations or Dispose.
        /// </summary>
        private void RunIdleAnimation()
        {
            // Dispose sets _idleTimer to null, so a callback that arrives after that returns
            // without rescheduling.
            if (_idleTimer == null)
            {
                return;
            }

            _idleTimer.Stop();
            // Picks a position in _animIds, not a frame id; the id stored at that position then
            // selects the action. Example: with ids [2, 7, 15], position 1 runs slot 8's flash,
            // while position 2 holds 15, which is not below 12, so nothing flashes that round.
            var animId = RandomUtils.Next(0, _animIds.Count);
            // Ids of 12 or more have no frame action and are skipped, but the timer is still
            // rescheduled below.
            if (_animIds[animId] < _cardFrameAnimations.Count)
            {
                _cardFrameAnimations[_animIds[animId]]();
            }
            // Each round draws its own delay between the two constants instead of reusing the
            // first one.
            _idleTimer.ResetTo(RandomUtils.Next(IdleAnimationMinIntervalMs, IdleAnimationMaxIntervalMs));
            _idleTimer.Start();
        }

        /// <summary>
        /// Pauses the cycle but keeps the timer and the ids. The ?. covers a control on which the
        /// cycle was never started.
        /// </summary>
        public void StopIdleFrameAnimations()
        {
            _idleTimer?.Stop();
        }

        /// <summary>
        /// Ace indices are checked before the list, so an ace card number never reaches
        /// _cardSceneItemModels even when it is a valid index there. The current layout must have a
        /// mapping entry, and a non-ace number outside 0..16 throws ArgumentOutOfRangeException.
        /// </summary>
        private GenericAlbumCardSceneItemModel GetCardSceneItemModel(int cardNumber)
        {
            var mapping = _cardSceneItemModelIndexMappings[_currentCardLayoutTemplate];
            if (cardNumber == mapping.FirstAceIndex)
            {
                return _firstAceSceneItemModel;
            }

            if (cardNumber == mapping.SecondAceIndex)
            {
                return _secondAceSceneItemModel;
            }

            return _cardSceneItemModels[cardNumber];
        }

        /// <summary>
        /// On explicit disposal, stops the idle timer and clears the field that RunIdleAnimation
        /// checks. base.Dispose runs in both cases.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _idleTimer?.Stop();
                _idleTimer = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Event names for the node state machines. In this class only
        /// CardLayoutTemplateIntro131Async uses a constant from here; every sender method below
        /// writes its event as a literal string, so changing a value here does not change what
        /// those methods send.
        /// </summary>
        public static class States
        {
            public const string Default = "default";
            public const string Intro111 = "intro11_1";
            public const string Static111 = "static11_1";
            public const string Outro111 = "outro11_1";
            public const string Intro112 = "intro11_2";
            public const string Static112 = "static11_2";
            public const string Outro112 = "outro11_2";
            public const string Intro121 = "intro12_1";
            public const string Static121 = "static12_1";
            public const string Outro121 = "outro12_1";
            public const string Intro131 = "intro13_1";
            public const string Static131 = "static13_1";
            public const string Intro141 = "intro14_1";
            public const string Static141 = "static14_1";
            public const string Outro141 = "outro14_1";
            public const string Intro151 = "intro15_1";
            public const string Static151 = "static15_1";
            public const string Outro151 = "outro15_1";
            public const string Intro171 = "intro17_1";
            public const string Static171 = "static17_1";
            public const string Outro171 = "outro17_1";
            public const string Intro172 = "intro17_2";
            public const string Static172 = "static17_2";
            public const string Outro172 = "outro17_2";
            public const string Intro120 = "intro12_0";
            public const string Static120 = "static12_0";
            public const string Outro120 = "outro12_0";
            public const string NotCollected = "not_collected";
            public const string Collected = "collected";
            public const string Up = "up";
            public const string HideFrame = "hideFrame";
            public const string ShowFrame = "showFrame";
            public const string Off = "off";
            public const string On = "on";
            public const string HideNewSound = "hideNewSound";
            public const string PlayNewSound = "playNewSound";
        }
        /// <summary>
        /// Layout senders: each one sends a single event to _cardLayoutTemplate's state machine.
        /// The intro and outro senders are also reached through _cardLayoutTemplates. Default and
        /// the static senders are not called from this class, except Static131, which is used as
        /// LayoutType130's outro.
        /// </summary>
        public void CardLayoutTemplate_Default()
        {
            _cardLayoutTemplate.StateMachine.SendEvent("default");
        }

        public void CardLayoutTemplate_Intro111()
        {
            _cardLayoutTemplate.StateMachine.SendEvent("intro11_1");
        }

        public void CardLayoutTemplate_Static111()
        {
            _cardLayoutTemplate.StateMachine.SendEvent("static11_1");
        }

        public void CardLayoutTemplate_Outro111()
        {
            _cardLayoutTemplate.StateMachine.SendEvent("outro11_1");
        }

        public void CardLayoutTemplate_Intro112()
        {
            _cardLayoutTemplate.StateMachine.SendEvent("intro11_2");
        }

        public void CardLayoutTemplate_Static112()
        {
            _cardLayoutTemplate.StateMachine.SendEvent("static11_2");
        }

        public void CardLayoutTemplate_Outro112()
        {
            _cardLayoutTemplate.StateMachine.SendEvent("outro11_2");
        }

        public void CardLayoutTemplate_Intro121()
        {
            _cardLayoutTemplate.StateMachine.SendEvent("intro12_1");
        }

        public void CardLayoutTemplate_Static121()
        {
            _cardLayoutTemplate.StateMachine.SendEvent("static12_1");
        }

        public void CardLayoutTemplate_Outro121()
        {
            _cardLayoutTemplate.StateMachine.SendEvent("outro12_1");
        }

        /// <summary>
        /// Synchronous counterpart of CardLayoutTemplateIntro131Async: same event, sent with
        /// SendEvent, with nothing to await.
        /// </summary>
        public void CardLayoutTemplate_Intro131()
        {
            _cardLayoutTemplate.StateMachine.SendEvent("intro13_1");
        }

        /// <summary>
        /// Although named static, this is the third action registered for LayoutType130, so
        /// ShowGroupTemplateOutroAnimation reaches it.
        /// </summary>
        public void CardLayoutTemplate_Static131()
        {
            _cardLayoutTemplate.StateMachine.SendEvent("static13_1");
        }

        public void CardLayoutTemplate_Intro141()
        {
            _cardLayoutTemplate.StateMachine.SendEvent("intro14_1");
        }

        public void CardLayoutTemplate_Static141()
        {
            _cardLayoutTemplate.StateMachine.SendEvent("static14_1");
        }

        public void CardLayoutTemplate_Outro141()
        {
            _cardLayoutTemplate.StateMachine.SendEvent("outro14_1");
        }

        public void CardLayoutTemplate_Intro151()
        {
            _cardLayoutTemplate.StateMachine.SendEvent("intro15_1");
        }

        public void CardLayoutTemplate_Static151()
        {
            _cardLayoutTemplate.StateMachine.SendEvent("static15_1");
        }

        public void CardLayoutTemplate_Outro151()
        {
            _cardLayoutTemplate.StateMachine.SendEvent("outro15_1");
        }

        public void CardLayoutTemplate_Intro171()
        {
            _cardLayoutTemplate.StateMachine.SendEvent("intro17_1");
        }

        public void CardLayoutTemplate_Static171()
        {
            _cardLayoutTemplate.StateMachine.SendEvent("static17_1");
        }

        public void CardLayoutTemplate_Outro171()
        {
            _cardLayoutTemplate.StateMachine.SendEvent("outro17_1");
        }

        public void CardLayoutTemplate_Intro172()
        {
            _cardLayoutTemplate.StateMachine.SendEvent("intro17_2");
        }

        public void CardLayoutTemplate_Static172()
        {
            _cardLayoutTemplate.StateMachine.SendEvent("static17_2");
        }

        public void CardLayoutTemplate_Outro172()
        {
            _cardLayoutTemplate.StateMachine.SendEvent("outro17_2");
        }

        /// <summary>
        /// The 12_0 senders back LayoutType120 in _cardLayoutTemplates.
        /// </summary>
        public void CardLayoutTemplate_Intro120()
        {
            _cardLayoutTemplate.StateMachine.SendEvent("intro12_0");
        }

        public void CardLayoutTemplate_Static120()
        {
            _cardLayoutTemplate.StateMachine.SendEvent("static12_0");
        }

        public void CardLayoutTemplate_Outro120()
        {
            _cardLayoutTemplate.StateMachine.SendEvent("outro12_0");
        }

        /// <summary>
        /// Slot senders, grouped per slot. Each checkboxStates node takes default, not_collected
        /// and collected, and each inner checkbox takes up. Slots 1 to 12 also get hideFrame and
        /// showFrame on their frame node. The groups follow the field order: 11 down to 1 with Ace1
        /// between 5 and 4, then Ace2, 12, 14, 13, 15, 17, 16.
        /// </summary>
        public void ItemStates11checkboxStates_Default()
        {
            _itemStates11checkboxStates.StateMachine.SendEvent("default");
        }

        public void ItemStates11checkboxStates_NotCollected()
        {
            _itemStates11checkboxStates.StateMachine.SendEvent("not_collected");
        }

        public void ItemStates11checkboxStates_Collected()
        {
            _itemStates11checkboxStates.StateMachine.SendEvent("collected");
        }
        /// <summary>
        /// Sends up to the CheckBoxNode inside the slot's checkboxStates node, not to the
        /// checkboxStates node itself.
        /// </summary>
        public void ItemStates11checkboxStatescheckbox_Up()
        {
            _itemStates11checkboxStatescheckbox.StateMachine.SendEvent("up");
        }

        /// <summary>
        /// HideFrame senders are not called from this class; the idle cycle only ever sends
        /// showFrame.
        /// </summary>
        public void ItemStates11frameStates_HideFrame()
        {
            _itemStates11frameStates.StateMachine.SendEvent("hideFrame");
        }

        /// <summary>
        /// The ShowFrame senders for slots 1 to 12 are the entries of _cardFrameAnimations; this
        /// one is frame id 10.
        /// </summary>
        public void ItemStates11frameStates_ShowFrame()
        {
            _itemStates11frameStates.StateMachine.SendEvent("showFrame");
        }

        public void ItemStates10checkboxStates_Default()
        {
            _itemStates10checkboxStates.StateMachine.SendEvent("default");
        }

        public void ItemStates10checkboxStates_NotCollected()
        {
            _itemStates10checkboxStates.StateMachine.SendEvent("not_collected");
        }

        public void ItemStates10checkboxStates_Collected()
        {
            _itemStates10checkboxStates.StateMachine.SendEvent("collected");
        }
        public void ItemStates10checkboxStatescheckbox_Up()
        {
            _itemStates10checkboxStatescheckbox.StateMachine.SendEvent("up");
        }

        public void ItemStates10frameStates_HideFrame()
        {
            _itemStates10frameStates.StateMachine.SendEvent("hideFrame");
        }

        /// <summary>
        /// Frame id 9 in the idle cycle.
        /// </summary>
        public void ItemStates10frameStates_ShowFrame()
        {
            _itemStates10frameStates.StateMachine.SendEvent("showFrame");
        }

        public void ItemStates9checkboxStates_Default()
        {
            _itemStates9checkboxStates.StateMachine.SendEvent("default");
        }

        public void ItemStates9checkboxStates_NotCollected()
        {
            _itemStates9checkboxStates.StateMachine.SendEvent("not_collected");
        }

        public void ItemStates9checkboxStates_Collected()
        {
            _itemStates9checkboxStates.StateMachine.SendEvent("collected");
        }
        
        public void ItemStates9checkboxStatescheckbox_Up()
        {
            _itemStates9checkboxStatescheckbox.StateMachine.SendEvent("up");
        }

        public void ItemStates9frameStates_HideFrame()
        {
            _itemStates9frameStates.StateMachine.SendEvent("hideFrame");
        }

        /// <summary>
        /// Frame id 8 in the idle cycle.
        /// </summary>
        public void ItemStates9frameStates_ShowFrame()
        {
            _itemStates9frameStates.StateMachine.SendEvent("showFrame");
        }

        public void ItemStates8checkboxStates_Default()
        {
            _itemStates8checkboxStates.StateMachine.SendEvent("default");
        }

        public void ItemStates8checkboxStates_NotCollected()
        {
            _itemStates8checkboxStates.StateMachine.SendEvent("not_collected");
        }

        public void ItemStates8checkboxStates_Collected()
        {
            _itemStates8checkboxStates.StateMachine.SendEvent("collected");
        }
        public void ItemStates8checkboxStatescheckbox_Up()
        {
            _itemStates8checkboxStatescheckbox.StateMachine.SendEvent("up");
        }

        public void ItemStates8frameStates_HideFrame()
        {
            _itemStates8frameStates.StateMachine.SendEvent("hideFrame");
        }

        public void ItemStates8frameStates_ShowFrame()
        {
            _itemStates8frameStates.StateMachine.SendEvent("showFrame");
        }

        public void ItemStates7checkboxStates_Default()
        {
            _itemStates7checkboxStates.StateMachine.SendEvent("default");
        }

        public void ItemStates7checkboxStates_NotCollected()
        {
            _itemStates7checkboxStates.StateMachine.SendEvent("not_collected");
        }

        public void ItemStates7checkboxStates_Collected()
        {
            _itemStates7checkboxStates.StateMachine.SendEvent("collected");
        }
        public void ItemStates7checkboxStatescheckbox_Up()
        {
            _itemStates7checkboxStatescheckbox.StateMachine.SendEvent("up");
        }

        public void ItemStates7frameStates_HideFrame()
        {
            _itemStates7frameStates.StateMachine.SendEvent("hideFrame");
        }

        public void ItemStates7frameStates_ShowFrame()
        {
            _itemStates7frameStates.StateMachine.SendEvent("showFrame");
        }

        public void ItemStates6checkboxStates_Default()
        {
            _itemStates6checkboxStates.StateMachine.SendEvent("default");
        }

        public void ItemStates6checkboxStates_NotCollected()
        {
            _itemStates6checkboxStates.StateMachine.SendEvent("not_collected");
        }

        public void ItemStates6checkboxStates_Collected()
        {
            _itemStates6checkboxStates.StateMachine.SendEvent("collected");
        }
        public void ItemStates6checkboxStatescheckbox_Up()
        {
            _itemStates6checkboxStatescheckbox.StateMachine.SendEvent("up");
        }

        public void ItemStates6frameStates_HideFrame()
        {
            _itemStates6frameStates.StateMachine.SendEvent("hideFrame");
        }

        public void ItemStates6frameStates_ShowFrame()
        {
            _itemStates6frameStates.StateMachine.SendEvent("showFrame");
        }

        public void ItemStates5checkboxStates_Default()
        {
            _itemStates5checkboxStates.StateMachine.SendEvent("default");
        }

        public void ItemStates5checkboxStates_NotCollected()
        {
            _itemStates5checkboxStates.StateMachine.SendEvent("not_collected");
        }

        public void ItemStates5checkboxStates_Collected()
        {
            _itemStates5checkboxStates.StateMachine.SendEvent("collected");
        }
        
        public void ItemStates5checkboxStatescheckbox_Up()
        {
            _itemStates5checkboxStatescheckbox.StateMachine.SendEvent("up");
        }

        public void ItemStates5frameStates_HideFrame()
        {
            _itemStates5frameStates.StateMachine.SendEvent("hideFrame");
        }

        public void ItemStates5frameStates_ShowFrame()
        {
            // Frame id 4 in the idle cycle.
            _itemStates5frameStates.StateMachine.SendEvent("showFrame");
        }

        /// <summary>
        /// Ace1 has checkbox senders only. The ace slots have no frameStates node, so the idle
        /// cycle can never flash them.
        /// </summary>
        public void ItemStatesAce1checkboxStates_Default()
        {
            _itemStatesAce1checkboxStates.StateMachine.SendEvent("default");
        }

        public void ItemStatesAce1checkboxStates_NotCollected()
        {
            _itemStatesAce1checkboxStates.StateMachine.SendEvent("not_collected");
        }

        public void ItemStatesAce1checkboxStates_Collected()
        {
            _itemStatesAce1checkboxStates.StateMachine.SendEvent("collected");
        }
        public void ItemStatesAce1checkboxStatescheckbox_Up()
        {
            _itemStatesAce1checkboxStatescheckbox.StateMachine.SendEvent("up");
        }

        public void ItemStates4checkboxStates_Default()
        {
            _itemStates4checkboxStates.StateMachine.SendEvent("default");
        }

        public void ItemStates4checkboxStates_NotCollected()
        {
            _itemStates4checkboxStates.StateMachine.SendEvent("not_collected");
        }

        public void ItemStates4checkboxStates_Collected()
        {
            _itemStates4checkboxStates.StateMachine.SendEvent("collected");
        }
        public void ItemStates4checkboxStatescheckbox_Up()
        {
            _itemStates4checkboxStatescheckbox.StateMachine.SendEvent("up");
        }

        public void ItemStates4frameStates_HideFrame()
        {
            _itemStates4frameStates.StateMachine.SendEvent("hideFrame");
        }

        public void ItemStates4frameStates_ShowFrame()
        {
            _itemStates4frameStates.StateMachine.SendEvent("showFrame");
        }

        public void ItemStates3checkboxStates_Default()
        {
            _itemStates3checkboxStates.StateMachine.SendEvent("default");
        }

        public void ItemStates3checkboxStates_NotCollected()
        {
            _itemStates3checkboxStates.StateMachine.SendEvent("not_collected");
        }

        public void ItemStates3checkboxStates_Collected()
        {
            _itemStates3checkboxStates.StateMachine.SendEvent("collected");
        }
        public void ItemStates3checkboxStatescheckbox_Up()
        {
            _itemStates3checkboxStatescheckbox.StateMachine.SendEvent("up");
        }

        public void ItemStates3frameStates_HideFrame()
        {
            _itemStates3frameStates.StateMachine.SendEvent("hideFrame");
        }

        public void ItemStates3frameStates_ShowFrame()
        {
            _itemStates3frameStates.StateMachine.SendEvent("showFrame");
        }

        public void ItemStates2checkboxStates_Default()
        {
            _itemStates2checkboxStates.StateMachine.SendEvent("default");
        }

        public void ItemStates2checkboxStates_NotCollected()
        {
            _itemStates2checkboxStates.StateMachine.SendEvent("not_collected");
        }

        public void ItemStates2checkboxStates_Collected()
        {
            _itemStates2checkboxStates.StateMachine.SendEvent("collected");
        }
        
        public void ItemStates2checkboxStatescheckbox_Up()
        {
            _itemStates2checkboxStatescheckbox.StateMachine.SendEvent("up");
        }

        public void ItemStates2frameStates_HideFrame()
        {
            _itemStates2frameStates.StateMachine.SendEvent("hideFrame");
        }

        public void ItemStates2frameStates_ShowFrame()
        {
            _itemStates2frameStates.StateMachine.SendEvent("showFrame");
        }

        public void ItemStates1checkboxStates_Default()
        {
            _itemStates1checkboxStates.StateMachine.SendEvent("default");
        }

        public void ItemStates1checkboxStates_NotCollected()
        {
            _itemStates1checkboxStates.StateMachine.SendEvent("not_collected");
        }

        public void ItemStates1checkboxStates_Collected()
        {
            _itemStates1checkboxStates.StateMachine.SendEvent("collected");
        }
        
        public void ItemStates1checkboxStatescheckbox_Up()
        {
            _itemStates1checkboxStatescheckbox.StateMachine.SendEvent("up");
        }

        public void ItemStates1frameStates_HideFrame()
        {
            _itemStates1frameStates.StateMachine.SendEvent("hideFrame");
        }

        public void ItemStates1frameStates_ShowFrame()
        {
            // Frame id 0, the lowest id the idle cycle accepts.
            _itemStates1frameStates.StateMachine.SendEvent("showFrame");
        }

        /// <summary>
        /// Ace2 mirrors Ace1 and has checkbox events only.
        /// </summary>
        public void ItemStatesAce2checkboxStates_Default()
        {
            _itemStatesAce2checkboxStates.StateMachine.SendEvent("default");
        }

        public void ItemStatesAce2checkboxStates_NotCollected()
        {
            _itemStatesAce2checkboxStates.StateMachine.SendEvent("not_collected");
        }

        public void ItemStatesAce2checkboxStates_Collected()
        {
            _itemStatesAce2checkboxStates.StateMachine.SendEvent("collected");
        }
        
        public void ItemStatesAce2checkboxStatescheckbox_Up()
        {
            _itemStatesAce2checkboxStatescheckbox.StateMachine.SendEvent("up");
        }

        /// <summary>
        /// Slot 12 is the last slot with frame senders; its showFrame is frame id 11, the highest
        /// id the idle cycle runs.
        /// </summary>
        public void ItemStates12checkboxStates_Default()
        {
            _itemStates12checkboxStates.StateMachine.SendEvent("default");
        }

        public void ItemStates12checkboxStates_NotCollected()
        {
            _itemStates12checkboxStates.StateMachine.SendEvent("not_collected");
        }

        public void ItemStates12checkboxStates_Collected()
        {
            _itemStates12checkboxStates.StateMachine.SendEvent("collected");
        }

        public void ItemStates12checkboxStatescheckbox_Up()
        {
            _itemStates12checkboxStatescheckbox.StateMachine.SendEvent("up");
        }

        public void ItemStates12frameStates_HideFrame()
        {
            _itemStates12frameStates.StateMachine.SendEvent("hideFrame");
        }

        public void ItemStates12frameStates_ShowFrame()
        {
            _itemStates12frameStates.StateMachine.SendEvent("showFrame");
        }

        /// <summary>
        /// Slots 14, 13, 15, 17 and 16 have checkbox senders only, since they have no frameStates
        /// node.
        /// </summary>
        public void ItemStates14checkboxStates_Default()
        {
            _itemStates14checkboxStates.StateMachine.SendEvent("default");
        }

        public void ItemStates14checkboxStates_NotCollected()
        {
            _itemStates14checkboxStates.StateMachine.SendEvent("not_collected");
        }

        public void ItemStates14checkboxStates_Collected()
        {
            _itemStates14checkboxStates.StateMachine.SendEvent("collected");
        }

        public void ItemStates14checkboxStatescheckbox_Up()
        {
            _itemStates14checkboxStatescheckbox.StateMachine.SendEvent("up");
        }

        public void ItemStates13checkboxStates_Default()
        {
            _itemStates13checkboxStates.StateMachine.SendEvent("default");
        }

        public void ItemStates13checkboxStates_NotCollected()
        {
            _itemStates13checkboxStates.StateMachine.SendEvent("not_collected");
        }

        public void ItemStates13checkboxStates_Collected()
        {
            _itemStates13checkboxStates.StateMachine.SendEvent("collected");
        }
        public void ItemStates13checkboxStatescheckbox_Up()
        {
            _itemStates13checkboxStatescheckbox.StateMachine.SendEvent("up");
        }

        public void ItemStates15checkboxStates_Default()
        {
            _itemStates15checkboxStates.StateMachine.SendEvent("default");
        }

        public void ItemStates15checkboxStates_NotCollected()
        {
            _itemStates15checkboxStates.StateMachine.SendEvent("not_collected");
        }

        public void ItemStates15checkboxStates_Collected()
        {
            _itemStates15checkboxStates.StateMachine.SendEvent("collected");
        }

        public void ItemStates15checkboxStatescheckbox_Up()
        {
            _itemStates15checkboxStatescheckbox.StateMachine.SendEvent("up");
        }

        public void ItemStates17checkboxStates_Default()
        {
            _itemStates17checkboxStates.StateMachine.SendEvent("default");
        }

        public void ItemStates17checkboxStates_NotCollected()
        {
            _itemStates17checkboxStates.StateMachine.SendEvent("not_collected");
        }

        public void ItemStates17checkboxStates_Collected()
        {
            _itemStates17checkboxStates.StateMachine.SendEvent("collected");
        }
        
        public void ItemStates17checkboxStatescheckbox_Up()
        {
            _itemStates17checkboxStatescheckbox.StateMachine.SendEvent("up");
        }

        public void ItemStates16checkboxStates_Default()
        {
            _itemStates16checkboxStates.StateMachine.SendEvent("default");
        }

        public void ItemStates16checkboxStates_NotCollected()
        {
            _itemStates16checkboxStates.StateMachine.SendEvent("not_collected");
        }
        public void ItemStates16checkboxStates_Collected()
        {
            _itemStates16checkboxStates.StateMachine.SendEvent("collected");
        }
        public void ItemStates16checkboxStatescheckbox_Up()
        {
            _itemStates16checkboxStatescheckbox.StateMachine.SendEvent("up");
        }

        /// <summary>
        /// Power-info senders: on and off go to the parent powerInfoStates node, while up goes to
        /// the button's own state machine.
        /// </summary>
        public void PowerInfoStates_Off()
        {
            _powerInfoStates.StateMachine.SendEvent("off");
        }

        public void PowerInfoStates_On()
        {
            _powerInfoStates.StateMachine.SendEvent("on");
        }

        public void PowerInfo_Up()
        {
            _powerInfo.StateMachine.SendEvent("up");
        }

        /// <summary>
        /// Sound senders. PlayNewItemSound goes through playNewSound, while hideNewSound is
        /// reachable only through this method.
        /// </summary>
        public void SoundsStatesContainer_HideNewSound()
        {
            _soundsStatesContainer.StateMachine.SendEvent("hideNewSound");
        }

        public void SoundsStatesContainer_PlayNewSound()
        {
            _soundsStatesContainer.StateMachine.SendEvent("playNewSound");
        }
        /// <summary>
        /// Resolves every node field by id, and the order of the lookups matters. The three
        /// top-level nodes come from the scene object, and the slot roots are searched under
        /// _cardLayoutTemplate. Each slot's ItemHolder, checkboxStates, frameStates and
        /// itemPlaceholder are searched under that slot's root, and each inner checkbox under its
        /// checkboxStates node, so every lookup needs the node assigned before it.
        /// </summary>
        protected override void InitializeComponents()
        {
            _cardLayoutTemplate = _sceneObject.FindById<ControlNode>("cardLayoutTemplate");
            _powerInfoStates = _sceneObject.FindById<ControlNode>("powerInfoStates");
            _soundsStatesContainer = _sceneObject.FindById<ControlNode>("soundsStatesContainer");
            // These searches start at _cardLayoutTemplate, so they depend on the assignment just
            // above.
            _itemStates11 = _cardLayoutTemplate.FindById<RenderStatesNode>("ItemStates11");
            _itemStates10 = _cardLayoutTemplate.FindById<RenderStatesNode>("ItemStates10");
            _itemStates9 = _cardLayoutTemplate.FindById<RenderStatesNode>("ItemStates9");
            _itemStates8 = _cardLayoutTemplate.FindById<RenderStatesNode>("ItemStates8");
            _itemStates7 = _cardLayoutTemplate.FindById<RenderStatesNode>("ItemStates7");
            _itemStates6 = _cardLayoutTemplate.FindById<RenderStatesNode>("ItemStates6");
            _itemStates5 = _cardLayoutTemplate.FindById<RenderStatesNode>("ItemStates5");
            _itemStatesAce1 = _cardLayoutTemplate.FindById<RenderStatesNode>("ItemStatesAce1");
            _itemStates4 = _cardLayoutTemplate.FindById<RenderStatesNode>("ItemStates4");
            _itemStates3 = _cardLayoutTemplate.FindById<RenderStatesNode>("ItemStates3");
            _itemStates2 = _cardLayoutTemplate.FindById<RenderStatesNode>("ItemStates2");
            _itemStates1 = _cardLayoutTemplate.FindById<RenderStatesNode>("ItemStates1");
            _itemStatesAce2 = _cardLayoutTemplate.FindById<RenderStatesNode>("ItemStatesAce2");
            _itemStates12 = _cardLayoutTemplate.FindById<RenderStatesNode>("ItemStates12");
            _itemStates14 = _cardLayoutTemplate.FindById<RenderStatesNode>("ItemStates14");
            _itemStates13 = _cardLayoutTemplate.FindById<RenderStatesNode>("ItemStates13");
            _itemStates15 = _cardLayoutTemplate.FindById<RenderStatesNode>("ItemStates15");
            _itemStates17 = _cardLayoutTemplate.FindById<RenderStatesNode>("ItemStates17");
            _itemStates16 = _cardLayoutTemplate.FindById<RenderStatesNode>("ItemStates16");
            // The button is searched under powerInfoStates, not under the scene root.
            _powerInfo = _powerInfoStates.FindById<ButtonNode>("powerInfo");
            // The same child ids repeat in every slot, so each lookup is made on that slot's root
            // node to get the slot's own child.
            _itemStates11ItemHolder = _itemStates11.FindById<ContainerNode>("ItemHolder");
            _itemStates10ItemHolder = _itemStates10.FindById<ContainerNode>("ItemHolder");
            _itemStates9ItemHolder = _itemStates9.FindById<ContainerNode>("ItemHolder");
            _itemStates8ItemHolder = _itemStates8.FindById<ContainerNode>("ItemHolder");
            _itemStates7ItemHolder = _itemStates7.FindById<ContainerNode>("ItemHolder");
            _itemStates6ItemHolder = _itemStates6.FindById<ContainerNode>("ItemHolder");
            _itemStates5ItemHolder = _itemStates5.FindById<ContainerNode>("ItemHolder");
            _itemStatesAce1ItemHolder = _itemStatesAce1.FindById<ContainerNode>("ItemHolder");
            _itemStates4ItemHolder = _itemStates4.FindById<ContainerNode>("ItemHolder");
            _itemStates3ItemHolder = _itemStates3.FindById<ContainerNode>("ItemHolder");
            _itemStates2ItemHolder = _itemStates2.FindById<ContainerNode>("ItemHolder");
            _itemStates1ItemHolder = _itemStates1.FindById<ContainerNode>("ItemHolder");
            _itemStatesAce2ItemHolder = _itemStatesAce2.FindById<ContainerNode>("ItemHolder");
            _itemStates12ItemHolder = _itemStates12.FindById<ContainerNode>("ItemHolder");
            _itemStates14ItemHolder = _itemStates14.FindById<ContainerNode>("ItemHolder");
            _itemStates13ItemHolder = _itemStates13.FindById<ContainerNode>("ItemHolder");
            _itemStates15ItemHolder = _itemStates15.FindById<ContainerNode>("ItemHolder");
            _itemStates17ItemHolder = _itemStates17.FindById<ContainerNode>("ItemHolder");
            _itemStates16ItemHolder = _itemStates16.FindById<ContainerNode>("ItemHolder");
            _itemStates11checkboxStates = _itemStates11.FindById<ControlNode>("checkboxStates");
            _itemStates10checkboxStates = _itemStates10.FindById<ControlNode>("checkboxStates");
            _itemStates9checkboxStates = _itemStates9.FindById<ControlNode>("checkboxStates");
            _itemStates8checkboxStates = _itemStates8.FindById<ControlNode>("checkboxStates");
            _itemStates7checkboxStates = _itemStates7.FindById<ControlNode>("checkboxStates");
            _itemStates6checkboxStates = _itemStates6.FindById<ControlNode>("checkboxStates");
            _itemStates5checkboxStates = _itemStates5.FindById<ControlNode>("checkboxStates");
            _itemStatesAce1checkboxStates = _itemStatesAce1.FindById<ControlNode>("checkboxStates");
            _itemStates4checkboxStates = _itemStates4.FindById<ControlNode>("checkboxStates");
            _itemStates3checkboxStates = _itemStates3.FindById<ControlNode>("checkboxStates");
            _itemStates2checkboxStates = _itemStates2.FindById<ControlNode>("checkboxStates");
            _itemStates1checkboxStates = _itemStates1.FindById<ControlNode>("checkboxStates");
            _itemStatesAce2checkboxStates = _itemStatesAce2.FindById<ControlNode>("checkboxStates");
            _itemStates12checkboxStates = _itemStates12.FindById<ControlNode>("checkboxStates");
            _itemStates14checkboxStates = _itemStates14.FindById<ControlNode>("checkboxStates");
            _itemStates13checkboxStates = _itemStates13.FindById<ControlNode>("checkboxStates");
            _itemStates15checkboxStates = _itemStates15.FindById<ControlNode>("checkboxStates");
            _itemStates17checkboxStates = _itemStates17.FindById<ControlNode>("checkboxStates");
            _itemStates16checkboxStates = _itemStates16.FindById<ControlNode>("checkboxStates");
            // There is no frameStates lookup for slots 13 to 17 or for the aces.
            _itemStates11frameStates = _itemStates11.FindById<ControlNode>("frameStates");
            _itemStates10frameStates = _itemStates10.FindById<ControlNode>("frameStates");
            _itemStates9frameStates = _itemStates9.FindById<ControlNode>("frameStates");
            _itemStates8frameStates = _itemStates8.FindById<ControlNode>("frameStates");
            _itemStates7frameStates = _itemStates7.FindById<ControlNode>("frameStates");
            _itemStates6frameStates = _itemStates6.FindById<ControlNode>("frameStates");
            _itemStates5frameStates = _itemStates5.FindById<ControlNode>("frameStates");
            _itemStates4frameStates = _itemStates4.FindById<ControlNode>("frameStates");
            _itemStates3frameStates = _itemStates3.FindById<ControlNode>("frameStates");
            _itemStates2frameStates = _itemStates2.FindById<ControlNode>("frameStates");
            _itemStates1frameStates = _itemStates1.FindById<ControlNode>("frameStates");
            _itemStates12frameStates = _itemStates12.FindById<ControlNode>("frameStates");
            _itemStates11itemPlaceholder = _itemStates11.FindById<WidgetNode>("itemPlaceholder");
            _itemStates10itemPlaceholder = _itemStates10.FindById<WidgetNode>("itemPlaceholder");
            _itemStates9itemPlaceholder = _itemStates9.FindById<WidgetNode>("itemPlaceholder");
            _itemStates8itemPlaceholder = _itemStates8.FindById<WidgetNode>("itemPlaceholder");
            _itemStates7itemPlaceholder = _itemStates7.FindById<WidgetNode>("itemPlaceholder");
            _itemStates6itemPlaceholder = _itemStates6.FindById<WidgetNode>("itemPlaceholder");
            _itemStates5itemPlaceholder = _itemStates5.FindById<WidgetNode>("itemPlaceholder");
            _itemStates4itemPlaceholder = _itemStates4.FindById<WidgetNode>("itemPlaceholder");
            _itemStates3itemPlaceholder = _itemStates3.FindById<WidgetNode>("itemPlaceholder");
            _itemStates2itemPlaceholder = _itemStates2.FindById<WidgetNode>("itemPlaceholder");
            _itemStates1itemPlaceholder = _itemStates1.FindById<WidgetNode>("itemPlaceholder");
            _itemStates12itemPlaceholder = _itemStates12.FindById<WidgetNode>("itemPlaceholder");
            // These lookups depend on the checkboxStates fields assigned above.
            _itemStates11checkboxStatescheckbox = _itemStates11checkboxStates.FindById<CheckBoxNode>("checkbox");
            _itemStates10checkboxStatescheckbox = _itemStates10checkboxStates.FindById<CheckBoxNode>("checkbox");
            _itemStates9checkboxStatescheckbox = _itemStates9checkboxStates.FindById<CheckBoxNode>("checkbox");
            _itemStates8checkboxStatescheckbox = _itemStates8checkboxStates.FindById<CheckBoxNode>("checkbox");
            _itemStates7checkboxStatescheckbox = _itemStates7checkboxStates.FindById<CheckBoxNode>("checkbox");
            _itemStates6checkboxStatescheckbox = _itemStates6checkboxStates.FindById<CheckBoxNode>("checkbox");
            _itemStates5checkboxStatescheckbox = _itemStates5checkboxStates.FindById<CheckBoxNode>("checkbox");
            _itemStatesAce1checkboxStatescheckbox = _itemStatesAce1checkboxStates.FindById<CheckBoxNode>("checkbox");
            _itemStates4checkboxStatescheckbox = _itemStates4checkboxStates.FindById<CheckBoxNode>("checkbox");
            _itemStates3checkboxStatescheckbox = _itemStates3checkboxStates.FindById<CheckBoxNode>("checkbox");
            _itemStates2checkboxStatescheckbox = _itemStates2checkboxStates.FindById<CheckBoxNode>("checkbox");
            _itemStates1checkboxStatescheckbox = _itemStates1checkboxStates.FindById<CheckBoxNode>("checkbox");
            _itemStatesAce2checkboxStatescheckbox = _itemStatesAce2checkboxStates.FindById<CheckBoxNode>("checkbox");
            _itemStates12checkboxStatescheckbox = _itemStates12checkboxStates.FindById<CheckBoxNode>("checkbox");
            _itemStates14checkboxStatescheckbox = _itemStates14checkboxStates.FindById<CheckBoxNode>("checkbox");
            _itemStates13checkboxStatescheckbox = _itemStates13checkboxStates.FindById<CheckBoxNode>("checkbox");
            _itemStates15checkboxStatescheckbox = _itemStates15checkboxStates.FindById<CheckBoxNode>("checkbox");
            _itemStates17checkboxStatescheckbox = _itemStates17checkboxStates.FindById<CheckBoxNode>("checkbox");
            _itemStates16checkboxStatescheckbox = _itemStates16checkboxStates.FindById<CheckBoxNode>("checkbox");
            // The base implementation is called only after all fields have been set.
            base.InitializeComponents();
        }
    }
}
