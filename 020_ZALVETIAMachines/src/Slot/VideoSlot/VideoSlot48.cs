/*
 * Drives slot machine 48: scatter bonus start, line-count rules, win sounds and a free-spins
 * feature with sticky wilds and a goblin character. When free spins start, a goblin scene is
 * built, and contest events are routed to it through an event filter. A spin result flagged with
 * random wilds holds back the normal reel stop. The goblin first plays its explosion state, then
 * an explosion video runs over each new wild cell and leaves a sticky wild sprite. The stop goes
 * ahead only after the last video ends. _addedWildPositions keeps each cell from sticking twice
 * until free spins finish and both the sprites and the goblin are removed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ZALVETIA.Machines.Slot.Factory;
using ZALVETIA.Machines.VideoSlot;
using ZALVETIA.Machines.Sound;
using ZALVETIA.Machines.Shared;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext.Scene;
using Evtero.Content;
using Evtero.Events;
using Evtero.Events.Filters;
using Evtero.Ext.Utils;
using Evtero.Fsm;
using Evtero.Resource.Scene.V2;
using Evtero.Scene.V1;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Builders.V2;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Plugin;
using Slots.Common.DeviceInfo;
using Slots.Common.Machines;
using Slots.Common.Screen;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.VideoSlot
{
    public class VideoSlot48 : ZALVETIA.Machines.VideoSlot.VideoSlot.SelectableVideoSlot
    {
        /// <summary>
        /// Wild1Id is the plain wild used in win sounds and in FindIndexOfIcon. Wild2Id is the
        /// symbol that becomes a sticky wild.
        /// </summary>
        private const int Wild1Id = 2;
        private const int Wild2Id = 13;
        /// <summary>
        /// Line count moves in steps of this size. Init rounds the maximum down to a multiple of
        /// it, and the bet manager receives it as its change step.
        /// </summary>
        private const int LinesCountOnChange = 10;

        /// <summary>
        /// Board positions already turned into sticky wilds, so each wild is stuck and animated
        /// only once in a round of free spins.
        /// </summary>
        private readonly List<int> _addedWildPositions = new List<int>();
        private int _maxLinesAvaibleByLevels;
        /// <summary>
        /// Holds the activator for the delay before the scatter bonus starts.
        /// </summary>
        private ActionActivator m_delayActionActivator;

        #region Scatter game

        /// <summary>
        /// Sprite drawn for every sticky wild cell.
        /// </summary>
        private const string ICON_NAME = "slot/_i_15.spr";

        /// <summary>
        /// Parent for the sticky wild sprites and the explosion videos.
        /// </summary>
        private SceneObject _container;
        /// <summary>
        /// Draw order one below the background sprite, taken in Create and given to each sticky
        /// wild sprite.
        /// </summary>
        private int _drawOrder;
        private SceneObject _sceneGoblin;
        private SceneObject _goblinContainer;
        private GoblinEventFilter _goblinEventFilter;
        private readonly List<SpriteSceneObject> _stickyWildSprites = new List<SpriteSceneObject>();

        /// <summary>
        /// Set when the delayed scatter start is scheduled and cleared by the next win line
        /// animation that finds a non-wild icon, so that one icon sound is skipped. While set,
        /// further OnStartScatter calls are ignored.
        /// </summary>
        private bool _isWinLinesAfterScatter;

        protected override int ScatterIconId
        {
            get
            {
                return 3;
            }
        }

        #endregion

        public VideoSlot48(SlotsGame game, IGameService gameService, UserSettings userSettings, GameSession gameSession, IDispatcher dispatcher, IUiControlFactory uiFactory)
            : base(game, 48, gameService, userSettings, gameSession, dispatcher, uiFactory, true) { }

        #region Scatter game
        public override void Create(SlotsGame game, IContentManager commonContentManager)
        {
            base.Create(game, commonContentManager);
            // The free-spins popup starts half the contest object's width away.
            _offsetStartFreeSpinsPopup = ContestSceneObject.Size.Width * 0.5f;

            _container = m_scene.FindById<SceneObject>("container");
            // The background sprite must be a GameComponent for its draw order to be read.
            _drawOrder = ((GameComponent)m_scene.FindById<SceneObject>("bg.sprite")).DrawOrder - 1;
            m_scatterObj = CreateScatterDimObject();
            Utils.SetVisibility(m_scatterObj, false);
            // Goblins attach to the contest object's parent, or to the scene if it has none.
            _goblinContainer = ContestSceneObject.Parent ?? this.Scene as SceneObject;
        }

        public override void Load(CancellationToken cancellationToken)
        {
            // A goblin built before this Load is initialized again.
            base.Load(cancellationToken);
            if (_sceneGoblin != null)
                _sceneGoblin.Initialize();
        }

        protected override void OnStartScatter(ZALVETIA.Machines.VideoSlot.VideoSlot.IScattterAction action)
        {
            // Free spins awarded without a scatter go straight to the intro popup, with no delay
            // or bonus pick.
            if (SpinResultHelper.IsFreeSpinsWithoutScatter(this, m_spinResult))
            {
                ShowFreeSpinIntroPopup(action, true, "freespins");
                return;
            }

            if (!_isWinLinesAfterScatter)
            {
                _isWinLinesAfterScatter = true;
                // The scatter icon's sound (_i_03 from the two-digit format) plays at once, and
                // the base scatter runs after this 5000 interval. The handler removes itself, so
                // it fires once, and it does nothing if the slot was disposed during the wait.
                var delay = new EmptyIntervalAction(5000);
                Action startScatter = null;
                startScatter = () =>
                {
                    delay.Done -= startScatter;
                    if (IsDisposed)
                        return;

                    base.OnStartScatter(action);
                };
                delay.Done += startScatter;

                m_soundManager.PlayStreamedSound(string.Format("_i_{0:00}", ScatterIconId));
                m_delayActionActivator = new ActionActivator(m_game.FramePulse, delay);
                m_delayActionActivator.Start();
            }
        }

        protected override string GetScatterInfoText()
        {
            return "PICK A BARREL!";
        }

        protected override void OnStartScatterProcessing(ZALVETIA.Machines.VideoSlot.VideoSlot.IScattterAction action)
        {
            // The bonus uses its own sound manager loaded from the scatter sounds folder of the
            // game's common package, and its background music loops until OnChooseAnimationStarted
            // stops it.
            m_scatterSoundManager = BaseSoundManager.Manager(m_game, StateType.Restore, new PackageInfo(this.GetGameCommonPacakgeName() + ".zip", "slot/scatter/sounds"));
            m_scatterSoundManager.Play("bg_music", true);

            base.OnStartScatterProcessing(action);
        }

        protected override ZALVETIA.Machines.VideoSlot.VideoSlot.Slot CreateSlot(SlotsGame game, IContentManager commonContentManager)
        {
            return new VideoSlot.Slot48(game, commonContentManager, _dispatcher);
        }

        /// <summary>
        /// Adds a half-strength fade object at the placeholder's draw order to the placeholder's
        /// parent, then detaches the placeholder without disposing it at once. The fade object
        /// stays hidden until it is used.
        /// </summary>
        private SceneObject CreateScatterDimObject()
        {
            var placeholder = m_slot.Scene.FindById<SceneObject>("darkscatter.placeholder");
            var dimSprite1 = new FadeSceneObject(m_game, 0.5f)
            {
                Id = "loadingSprite.spr",
                DrawOrder = ((GameComponent)placeholder).DrawOrder,
            };
            placeholder.Parent.AddChild(dimSprite1);

            placeholder.Parent.RemoveChild(placeholder, ComponentRemoveMode.DontDisposeImmediately);
            return dimSprite1;
        }

        protected override void OnSelectScatterSlot(int selected)
        {
        }

        protected override void PlayStopPressedSound()
        {
            m_soundManager.PlaySound("spin_stop");
        }

        protected override void OnChooseAnimationStarted()
        {
            if (m_scatterSoundManager != null)
            {
                m_scatterSoundManager.Stop("bg_music");
                m_scatterSoundManager.Play("item", false);
            }
        }
        #endregion

        /// <summary>
        /// Returns the first symbol on the line that is neither wild. With five reels, index 7
        /// reads row 1, reel 2. If every cell is wild, the last wild read is returned; an empty
        /// line returns the value passed in.
        /// </summary>
        protected override int FindIndexOfIcon(WinLineResult line, int winIconInTheRow)
        {
            var viewReels = m_spinResult.viewReels;
            foreach (var niconOfTheRow in line.icons)
            {
                int reel = niconOfTheRow % ZALVETIA.Machines.VideoSlot.VideoSlot.Slot.ReelsCount;
                int iconInTheRow = niconOfTheRow / ZALVETIA.Machines.VideoSlot.VideoSlot.Slot.ReelsCount;
                winIconInTheRow = viewReels[iconInTheRow][reel];
                switch (winIconInTheRow)
                {
                    case Wild1Id:
                    case Wild2Id:
                        break;
                    default:
                        return winIconInTheRow;
                }
            }
            return winIconInTheRow;
        }

        #region Wilds and Goblin
        protected override void OnFreeSpinsStarted()
        {
            base.OnFreeSpinsStarted();
            LaunchGoblin();
        }

        /// <summary>
        /// Builds the goblin from its scene resource and draws it just above the contest object. It
        /// then sends the fall event and installs the filter that forwards contest events to the
        /// goblin. StickWilds depends on this scene existing.
        /// </summary>
        private void LaunchGoblin()
        {
            var builder = new SceneBuilder(m_game, m_contentManager);
            var resource = m_contentManager.Load<SceneResource>("slot_addition/goblin.object");
            _sceneGoblin = builder.BuildSceneObject<SceneObject>("root", resource);
            _sceneGoblin.DrawOrder = ContestSceneObject.DrawOrder + 1;
            _goblinContainer.AddChild(_sceneGoblin);
            _sceneGoblin.StateMachine.SendEvent(new ParamEvent<string>("fall"));

            _goblinEventFilter = new GoblinEventFilter(_sceneGoblin);
            ContestSceneObject.EventFilters.Add(_goblinEventFilter);
        }

        protected override void StopSpin(SpinGameResponse spinResult, bool force)
        {
            // Only random-wild results go through the sticky wild sequence, which ends with its
            // own call to base.StopSpin.
            if (spinResult?.spinResult != null && spinResult.spinResult.randomWilds)
            {
                StickWilds(spinResult, force);
                return;
            }

            base.StopSpin(spinResult, force);
        }

        private void StickWilds(SpinGameResponse spinResult, bool force)
        {
            // Only cells not already sticky count; if there are none, the reels stop at once.
            var positions = GetWildPositions(spinResult.spinResult.viewReels, false);
            if (positions.Count > 0)
            {
                var stateExplosion = _sceneGoblin.StateMachine.FindStateById<AbstractState>("explosion");
                // The sequence waits until the explosion state's enter action is done; the event
                // to enter that state is sent only after this subscription.
                EventUtils.SubscribeFireOnceEvent(
                    a => stateExplosion.EnterAction.Done += a,
                    a => stateExplosion.EnterAction.Done -= a,
                    () =>
                    {
                        foreach (var iconIndex in positions)
                        {
                            // Positions are unique, so only one explosion video matches the last
                            // one, and only that video resumes the stop.
                            bool last = iconIndex == positions.Last();
                            var video = new VideoSceneObject(m_game, m_contentManager);
                            video.VideoName = "slot/wildExplosion.bik";
                            video.Initialize();
                            video.VideoPlayer.Loop = false;
                            video.DrawOrder = int.MaxValue;
                            int reel = iconIndex % ZALVETIA.Machines.VideoSlot.VideoSlot.Slot.ReelsCount;
                            int icon = iconIndex / ZALVETIA.Machines.VideoSlot.VideoSlot.Slot.ReelsCount;
                            SceneObject placeholder = m_slot.ReelsSceneObjects[reel].GetIconPlaceholder(icon);
                            // The sprite is created hidden and centred on the cell. The explosion
                            // video is centred on the same point by putting its origin at half its
                            // frame size.
                            var sprite = CreateAndAddIconSprite(placeholder, false);
                            var videoDescription = video.VideoPlayer.VideoDescription;
                            video.TransformModel.Origin = new Vector2D(0.5f * videoDescription.FrameWidth, 0.5f * videoDescription.FrameHeight);
                            video.TransformModel.Position = sprite.TransformModel.Position;
                            _container.AddChild(video);

                            Action a = null;
                            a = () =>
                            {
                                video.VideoPlayer.Done -= a;
                                _container.RemoveChild(video, ComponentRemoveMode.DontDisposeImmediately);
                                video.Dispose();
                                _container.RemoveChild(video, ComponentRemoveMode.DontDisposeImmediately);
                                // When any explosion video ends, every sticky sprite is shown,
                                // including those from earlier spins.
                                _stickyWildSprites.ForEach(icon1 => Utils.SetVisibility(icon1, true));
                                if (last)
                                    base.StopSpin(spinResult, force);
                            };
                            video.VideoPlayer.Done += a;

                            m_soundManager.PlaySound("special_wild");
                            video.VideoPlayer.Start();
                        }
                        m_soundManager.PlaySound("spin_click");
                        // The goblin goes back to waiting as soon as all explosion videos have
                        // started, without waiting for them to end.
                        _sceneGoblin.StateMachine.SendEvent(new ParamEvent<string>("wait"));
                    });
                _sceneGoblin.StateMachine.SendEvent(new ParamEvent<string>(stateExplosion.Id));
                return;
            }
            base.StopSpin(spinResult, force);
        }

        /// <summary>
        /// Clears the sprites and the recorded positions together, so the next free-spins round can
        /// stick wilds on any cell again.
        /// </summary>
        private void RemoveStickyWilds()
        {
            foreach (var sprite in _stickyWildSprites)
            {
                _container.RemoveChild(sprite, ComponentRemoveMode.DontDisposeImmediately);
            }
            _stickyWildSprites.Clear();
            _addedWildPositions.Clear();
        }

        private void RemoveGoblin()
        {
            if (_sceneGoblin != null)
            {
                // Removing the goblin from the scene also removes its event filter, so contest
                // events stop being forwarded.
                _goblinContainer.RemoveChild(_sceneGoblin, ComponentRemoveMode.DontDisposeImmediately);
                _sceneGoblin = null;
            }

            if (_goblinEventFilter != null)
            {
                ContestSceneObject.EventFilters.Remove(_goblinEventFilter);
                _goblinEventFilter = null;
            }
        }

        private SpriteSceneObject CreateAndAddIconSprite(SceneObject placeholder, bool isVisible)
        {
            var icon = new SpriteSceneObject(m_game, m_contentManager)
            {
                SpriteName = ICON_NAME
            };
            icon.Initialize();
            var frame = icon.SpriteRenderer;
            // Puts the sprite's origin at the centre of its current frame and its position at the
            // placeholder's centre, so the sprite sits centred in the cell. With a 100 by 80 cell
            // at (200, 50), the sprite is centred on (250, 90).
            var dim = frame.SpriteFrameSheet.FrameArray[frame.Frame].Dimension;
            icon.TransformModel.Origin = new Vector2D(dim.Width * 0.5f, dim.Height * 0.5f);
            icon.TransformModel.Position = new Vector2D(placeholder.TransformModel.Position.X + placeholder.Size.Width * 0.5f,
                placeholder.TransformModel.Position.Y + placeholder.Size.Height * 0.5f);
            icon.DrawOrder = _drawOrder;
            // Each sprite is recorded for RemoveStickyWilds before it is added to the container.
            _stickyWildSprites.Add(icon);
            Utils.SetVisibility(icon, isVisible);
            _container.AddChild(icon);
            return icon;
        }

        /// <summary>
        /// viewReels is read row by row; cell index is ReelsCount * row + reel, so with five reels
        /// row 1, reel 3 gives 8. Every new Wild2Id cell is recorded in _addedWildPositions. When
        /// isNeedAddIcon is set, a visible sprite is placed at once, with no explosion.
        /// </summary>
        private List<int> GetWildPositions(IEnumerable<List<int>> viewReels, bool isNeedAddIcon)
        {
            var wildsPositions = new List<int>();
            int i = 0;
            foreach (var winLineIcons in viewReels)
            {
                for (int j = 0; j < winLineIcons.Count; j++)
                {
                    var pos = ZALVETIA.Machines.VideoSlot.VideoSlot.Slot.ReelsCount * i + j;
                    if (winLineIcons[j] == Wild2Id && !_addedWildPositions.Contains(pos))
                    {
                        if (isNeedAddIcon)
                        {
                            SceneObject placeholder = m_slot.ReelsSceneObjects[j].GetIconPlaceholder(i);
                            CreateAndAddIconSprite(placeholder, true);
                        }

                        _addedWildPositions.Add(pos);
                        wildsPositions.Add(pos);
                    }
                }
                i++;
            }
            return wildsPositions;
        }

        protected override void OnFreeSpinsFinished()
        {
            base.OnFreeSpinsFinished();
            // Sticky wilds vanish at once, while the goblin first plays its disappear state and is
            // removed when that state's enter action is done.
            RemoveStickyWilds();
            if (_sceneGoblin != null)
            {
                var stateDisappear = _sceneGoblin.StateMachine.FindStateById<AbstractState>("disappear");
                EventUtils.SubscribeFireOnceEvent(
                    a => stateDisappear.EnterAction.Done += a,
                    a => stateDisappear.EnterAction.Done -= a,
                    RemoveGoblin);

                _sceneGoblin.StateMachine.SendEvent(new ParamEvent<string>(stateDisappear.Id));
            }
        }
        #endregion

        #region Change lines and win lines animations

        protected override void Init(StartGameResponse config)
        {
            base.Init(config);
            // The maximum line count is rounded down to a multiple of ten, so 47 becomes 40. A
            // stored previous count of zero selects that maximum; any other stored count is used
            // as is.
            _maxLinesAvaibleByLevels = GameFeatureManager.MaxLinesCount;
            // slot 48 should have 10/20/30/40 lines count
            int remainder = _maxLinesAvaibleByLevels % LinesCountOnChange;
            _maxLinesAvaibleByLevels -= remainder;

            GameFeatureManager.SetLinesCount(GameFeatureManager.PrevLinesCount == 0 ? _maxLinesAvaibleByLevels : GameFeatureManager.PrevLinesCount);
            UpdateBetsAndLines();
            // A game resumed in free spins restores visible sticky sprites for every Wild2Id cell
            // on the board.
            if (m_spinResult.scatterType == "FREE_SPINS")
            {
                GetWildPositions(m_spinResult.viewReels, true);
            }
        }

        protected override Managers.VideoSlot.BetManager GetBetManager(ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse config)
        {
            return PostConstructionFactory.Create(() => new Managers.VideoSlot.BetManager(m_subGameId, _gameSession, _eventAggregator, LinesCountOnChange),
                config);
        }

        protected override void OnWinLineAnimationStarted(int[] icons, List<int> resultWinLineIcons, List<List<int>> viewReels, bool isExpandingWild)
        {
            // No icon sound plays during free spins.
            if (IsFreeSpinsOnly())
                return;

            // Plays the sound of the first icon that is not Wild1Id. The first such icon after a
            // scatter plays nothing and clears the scatter flag instead. If every icon is Wild1Id,
            // or there are none, the Wild1Id sound plays.
            foreach (var i in icons)
            {
                if (i != Wild1Id)
                {
                    if (_isWinLinesAfterScatter)
                    {
                        _isWinLinesAfterScatter = false;
                        return;
                    }

                    m_soundManager.PlayStreamedSound(string.Format("_i_{0:00}", i));
                    return;
                }
            }
            m_soundManager.PlayStreamedSound(string.Format("_i_{0:00}", Wild1Id));
        }
        #endregion

        public override void Destroy()
        {
            RemoveStickyWilds();
            RemoveGoblin();
            base.Destroy();
        }

        /// <summary>
        /// Sends every event the contest object receives to the goblin scene as well, and returns
        /// true each time.
        /// </summary>
        private class GoblinEventFilter : AbstractEventFilter
        {
            private readonly SceneObject m_popupScene;

            public GoblinEventFilter(SceneObject popupScene)
            {
                m_popupScene = popupScene;
            }

            public override bool FilterEvent(IEventListener listener, Event e)
            {
                m_popupScene.SendEvent(e);
                return true;
            }
        }
    }
}
