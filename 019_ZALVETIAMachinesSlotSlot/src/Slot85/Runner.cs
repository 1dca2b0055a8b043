/*
 * Plays a reel feature where a grill-master character throws items at a grill symbol on the
 * stopped reels, then shows the results. Each throw adds a value to a running total shown on the
 * grill. Optional rocket throws turn listed positions into wilds, and sausage throws swap listed
 * positions to other drawables. At the end the total flies toward a target node.
 * KingOfGrillManAnimationComponent reads a DTO from the current response and awaits
 * StartAnimation, GrillAnimation, the optional Boom/X2/X3 steps and FinishAnimation in that order,
 * then publishes a win event. The animation object needs Load, then Initialize, before any of its
 * animation methods run, and _totalWin carries the grill total from GrillAnimation to
 * FinishAnimation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.ReelEngineExtentions;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using Evtero.Actions;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Renderers;
using Evtero.Scene.V2ToV3Migration;
using Evtero.Scene.V3;
using Evtero.Utils;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.Components;
using static ReelsEngine.EventArgs.FreeSpins;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.Utils;


namespace ZALVETIA.Machines.Slot.Slot.Slot85
{
    /// <summary>
    /// Owns the feature's scene nodes, sound nodes and icon action durations, all resolved in
    /// Initialize; every animation method below depends on those fields.
    /// </summary>
    internal class KingOfGrillManAnimation
    {
        private const string GRILL_MASTER_ID = "grill_master";
        private const string FLY_ITEM_ID = "fly_item";
        private const string FLY_TEXT_ID = "fly_text";
        private const string WIN_TEXT_ID = "win_text";
        private const string TOTAL_WIN_TEXT_ID = "total_win_text";
        private const string GREEL_TEXT_ID = "bottom_text";
        private const string BG_SOUND_ID = "feature_bg_sound";

        private const string FLY_TEXT_SOUND_ID = "fly_text_sound";
        private const string GRILL_SOUNDS_ID = "grill_sound";

        private const int FLY_DURATION = 250;
        private const int FINAL_DELAY = 350;
        private const int TEXT_TO_SHOW_DELAY = 1250;

        /// <summary>
        /// Thresholds for ToStringWithDimension: values of at least M are divided by K and suffixed
        /// with "K".
        /// </summary>
        private const Int64 K = 1000;
        private const Int64 M = 1000000;

        private readonly KingOfGrillFooter _footer;
        private readonly GameComponent _gameScene;
        private readonly AbstractNode _scene;
        private readonly AbstractNode _sceneFlyText;
    
        private ReelEngine _reelEngine;
        private AbstractNode _flyItem;
        private ControlNode _flyPoints;
        private ControlNode _grillMaster;
        private BitmapTextNode _winTextAnim;
        private BitmapTextNode _totalWinTextAnim;
        private BitmapTextNode _totalWinTextStatic;
        private AbstractNode _grillTextPlaceholder;
        private AbstractNode _bgSound;
        private AbstractNode _flyTextSound;
        private AbstractNode _grillSounds;
        private AbstractNode _iconsHolder;
        private AbstractNode _flyTextTarget;

        private Evtero.Entities.Index _positionIndex;
        private long _totalWin;

        private int _wildShowTransformDuraion;
        private int _wildRegularTransformAnimationDuration;
        private int _fireItemDuration;
        private int _sausageItemDuration;

        /// <summary>
        /// Zero or negative wins become an empty string, so the text node shows nothing instead of
        /// "0".
        /// </summary>
        private static string WinToString(long value)
        {
            if (value <= 0)
            {
                return string.Empty;
            }

            return ToStringWithDimension(value);
        }

        /// <summary>
        /// Integer division truncates: 1,234,567 becomes 1234 before formatting and gets "K", while
        /// 999,999 stays unscaled.
        /// </summary>
        private static string ToStringWithDimension(long value)
        {
            if (value >= M)
            {
                return (value / K).ToCommaSeparatedString() + "K";
            }
            return value.ToCommaSeparatedString();
        }

        /// <summary>
        /// Only creates the two scene controls; they are attached and searched in Initialize, which
        /// must run before any animation method.
        /// </summary>
        public KingOfGrillManAnimation(LoadContext context, KingOfGrillFooter footer)
        {
            _footer = footer;
            _gameScene = context.GameScene;
            _scene = context.GameEnvironment.SlotUiControlFactory.CreateAndInitialize<KingOfGrillMan>();
            _sceneFlyText = context.GameEnvironment.SlotUiControlFactory.CreateAndInitialize<KingOfGrillFlyText>();
        }

        /// <summary>
        /// Resolves every node and duration the animation methods use from the game scene, the
        /// created scenes and the icon model.
        /// </summary>
        public void Initialize(BaseReelsGame reelsGame)
        {
            _reelEngine = reelsGame.ReelEngine;
            
            _iconsHolder = _gameScene.FindById<AbstractNode>("icons_holder");
            _iconsHolder.Root.AddChild(_scene);
            _iconsHolder.Root.AddChild(_sceneFlyText);

            // Flying total-win text lives in the separate fly-text scene, not in _scene.
            _flyPoints = _sceneFlyText.FindById<ControlNode>(FLY_TEXT_ID);

            _flyItem = _scene.FindById<AbstractNode>(FLY_ITEM_ID);
            _grillMaster = _scene.FindById<ControlNode>(GRILL_MASTER_ID);
            _flyPoints.DrawOrder = int.MaxValue;

            // The fly-text scene is also placed under a placeholder bridge wrapped in a
            // SceneObject2Node with maximum draw order, so the flying text draws above the other
            // game scene children.
            var bridge = V3MigrationUtils.CreatePlaceholderBridge(_gameScene);
            bridge.AddChild(_sceneFlyText);
            SceneObject2Node sceneObject2Node = new SceneObject2Node(_gameScene.Game, bridge as AbstractNode);
            sceneObject2Node.DrawOrder = int.MaxValue;
            _gameScene.AddChild(sceneObject2Node);

            _bgSound = _scene.FindById<AbstractNode>(BG_SOUND_ID);
            _flyTextSound = _scene.FindById<AbstractNode>(FLY_TEXT_SOUND_ID);
            _grillSounds = _scene.FindById<AbstractNode>(GRILL_SOUNDS_ID);

            // Icon 24 is the drawable the grill is switched to while items play on it; its
            // animated variant holds the per-item and total texts shown during animation, and its
            // static variant holds the static total and the placeholder that FinishAnimation uses
            // as the text's start point.
            var maxIcon = reelsGame.ReelEngine.IconModel.Icon(24, true).GetChildren().First();
            var staticIcon = reelsGame.ReelEngine.IconModel.Icon(24, false).GetChildren().First();
            _winTextAnim = maxIcon.FindById<BitmapTextNode>(WIN_TEXT_ID);
            _totalWinTextAnim = maxIcon.FindById<BitmapTextNode>(TOTAL_WIN_TEXT_ID);
            _totalWinTextStatic = staticIcon.FindById<BitmapTextNode>(TOTAL_WIN_TEXT_ID);
            _grillTextPlaceholder = staticIcon.FindById<AbstractNode>(GREEL_TEXT_ID);

            // Index used by GetPosition to read an entity's reel position component.
            _positionIndex = ((AbstractReelsGame)reelsGame).GameEnvironment.ReelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.Position);
            // Durations come from icon actions keyed by name, with the empty key used as the
            // default action; they become the waits in BoomAnimation and GrillAnimation, so the
            // waits follow the icon timelines.
            _wildShowTransformDuraion = (int)reelsGame.ReelEngine.IconModel.Icon(23, true).GetActions()[string.Empty].DurationInMilliseconds;
            _fireItemDuration = (int)reelsGame.ReelEngine.IconModel.Icon(24, true).GetActions()["rocket"].DurationInMilliseconds;
            _sausageItemDuration = (int)reelsGame.ReelEngine.IconModel.Icon(24, true).GetActions()["sausage"].DurationInMilliseconds;
            _wildRegularTransformAnimationDuration = (int)reelsGame.ReelEngine.IconModel.Icon(22, true).GetActions()[string.Empty].DurationInMilliseconds;

            _flyTextTarget = _gameScene.FindById<AbstractNode>("fly_text_target");
        }

        /// <summary>
        /// Does nothing if no stopped entity is at the grill position. The "start" event is posted
        /// only when the master is not already in its idle state, or has no idle state, so a master
        /// still standing from an earlier round is not restarted; the background sound is turned on
        /// only in that case and only when playBgSound is true.
        /// </summary>
        public async Task StartAnimation(KingOfGrillManDto dto, bool playBgSound)
        {
            var grill = _reelEngine.GetStopedEntity(dto.GrillPosition.Reel, dto.GrillPosition.Line);
            if (grill != null)
            {
                _reelEngine.StartAnimation(grill);
                _grillSounds.PostStateMachineEvent("item");
                var idle = _grillMaster.StateMachine.FindStateById<AbstractState>("idle");
                if (idle == null || !_grillMaster.StateMachine.GetActiveStates().Contains(idle))
                {
                    if (playBgSound)
                    {
                        _bgSound.PostStateMachineEvent("on");
                    }
                    await _grillMaster.PostStateMachineEventAsync("start");
                }
            }
        }

        /// <summary>
        /// Clears all win texts and _totalWin before the null check, so a missing grill still
        /// leaves a zero total for FinishAnimation.
        /// </summary>
        public async Task GrillAnimation(KingOfGrillManDto dto)
        {
            Evtero.Entities.Entity grill = _reelEngine.GetStopedEntity(dto.GrillPosition.Reel, dto.GrillPosition.Line);

            _totalWinTextAnim.TextRenderer.Text = _totalWinTextStatic.TextRenderer.Text = _winTextAnim.TextRenderer.Text = string.Empty;
            _totalWin = 0;
            if (grill == null)
            {
                return;
            }
            
            long sum = 0;
            // The first value is thrown as sausages and the rest as steaks; sum is the total
            // before each throw. For values [100, 250], the first call gets prev 0 and current
            // 100, making _totalWin 100, and the second gets prev 100 and current 250, making it
            // 350.
            for (int i = 0; i < dto.Values.Count; i++)
            {
                var masterState = i > 0 ? GrillMasterStates.THROW_STEAK : GrillMasterStates.THROW_SAUSAGES;
                var itemState = i > 0 ? FlayItemStates.STEAK : FlayItemStates.SAUSAGE;
                
                await GrillAnimation(grill, masterState, itemState, sum, dto.Values[i]);
                sum += dto.Values[i];
            }
        }

        /// <summary>
        /// Entities for the boom positions are looked up before the rocket flight. After the rocket
        /// action's duration, each one plays drawable 23 for the show-transform time, then drawable
        /// 22 for its regular duration, and is stopped. The grill is finally left on its "static"
        /// action.
        /// </summary>
        public async Task BoomAnimation(KingOfGrillManDto dto)
        {
            Evtero.Entities.Entity grill = _reelEngine.GetStopedEntity(dto.GrillPosition.Reel, dto.GrillPosition.Line);
            if (grill == null)
            {
                return;
            }
            var icons = dto.BoomPositions.Select(x => _reelEngine.GetStopedEntity(x.Reel, x.Line)).ToList();
            await FlingAnimationOnGrill(grill, GrillMasterStates.THROW_FIREWORK, FlayItemStates.ROCKET, GrillMasterStates.EXPLOSION);

            _grillSounds.PostStateMachineEvent(GrillSounds.ROCKET);

            await GameTimer.Wait(_fireItemDuration);

            _reelEngine.StopAnimation(grill, FlayItemStates.ROCKET);

            foreach (var icon in icons)
            {
                icon.AddComponent(ComponentNames.DrawableIndex, 23);
                _reelEngine.StartAnimation(icon);
            }

            PlaySound(21);

            await GameTimer.Wait(_wildShowTransformDuraion);

            foreach (var icon in icons)
            {
                // StopAnimation before StartAnimation restarts the icon so it plays the new
                // drawable's action from its beginning.
                icon.AddComponent(ComponentNames.DrawableIndex, 22);
                _reelEngine.StopAnimation(icon);
                _reelEngine.StartAnimation(icon);
            }

            await GameTimer.Wait(_wildRegularTransformAnimationDuration);

            foreach (var icon in icons)
            {
                _reelEngine.StopAnimation(icon);
            }

            _reelEngine.StartAnimation(grill, "static");
        }

        /// <summary>
        /// Each multiplier pairs a final drawable index with an intermediate "catch" drawable
        /// index.
        /// </summary>
        public Task X2Animation(KingOfGrillManDto dto)
        {
            return WildDogAnimation(dto.X2Positions, 19, 25);
        }

        public Task X3Animation(KingOfGrillManDto dto)
        {
            return WildDogAnimation(dto.X3Positions, 20, 26);
        }

        /// <summary>
        /// Run passes hideMaster false during free spins, so the master stays between spins;
        /// FinishFromIdle hides it when free spins end.
        /// </summary>
        public async Task FinishAnimation(KingOfGrillManDto dto, bool hideMaster)
        {
            if (hideMaster)
            {
                _grillMaster.PostStateMachineEvent(GrillMasterStates.DISAPPEAR);
            }

            var grill = _reelEngine.GetStopedEntity(dto.GrillPosition.Reel, dto.GrillPosition.Line);
            if (grill != null)
            {
                _reelEngine.StopAnimation(grill);
                
                // Converts the static placeholder's world position into the fly item's parent
                // space and uses it as the flying text's start position.
                var grillPosition = _grillTextPlaceholder.TransformModel.WorldTransform.Position -
                                    _flyItem.Parent.TransformModel.WorldTransform.Position;

                _flyPoints.TransformModel.Position = grillPosition;
                // Shows the total left by the last GrillAnimation call, or nothing if that total
                // is zero.
                _flyPoints.FindById<BitmapTextNode>(TOTAL_WIN_TEXT_ID).TextRenderer.Text = WinToString(_totalWin);

                _flyPoints.PostStateMachineEvent(FlayTextStates.SHOW);
                _flyTextSound.PostStateMachineEvent(GrillSounds.PLAY);

                grill.AddComponent(ComponentNames.DrawableIndex, 21);

                // Moves the total text to the target node over FINAL_DELAY milliseconds before the
                // footer is updated.
                await Evtero.Ext.ActionExtensions.StartActionAsync(_flyPoints, _flyPoints.GetMoveAction(_flyTextTarget, FINAL_DELAY));

                // The footer shows the response's WinAmount, not the grill total accumulated here.
                _footer.TotalWinCenter.TextRenderer.Text = dto.WinAmount.ToCommaSeparatedString();
                _flyPoints.PostStateMachineEvent(FlayTextStates.WIN_ANIMATION);
                _bgSound.PostStateMachineEvent("off");
                // Holds for TEXT_TO_SHOW_DELAY so the win animation is visible before Run
                // publishes the win.
                await GameTimer.Wait(TEXT_TO_SHOW_DELAY);
            }
        }

        /// <summary>
        /// Hides the master only when a default state exists and is not active, so a master already
        /// back in default is left alone.
        /// </summary>
        public void FinishFromIdle()
        {
            var defaultState = _grillMaster.StateMachine.FindStateById<AbstractState>(GrillMasterStates.DEFAULT);
            if (defaultState != null && !_grillMaster.StateMachine.GetActiveStates().Contains(defaultState))
            {
                _grillMaster.PostStateMachineEvent(GrillMasterStates.DISAPPEAR);
            }
        }

        /// <summary>
        /// Handles positions one after another: after a sausage flight, each entity plays its catch
        /// drawable for that icon's default action duration, then is switched to the wild drawable
        /// and stopped, so it stays static.
        /// </summary>
        private async Task WildDogAnimation(IEnumerable<KingOfGrillManDto.Position> positions, int wildIndex, int wildCatchIndex)
        {
            foreach (var position in positions)
            {
                var entity = _reelEngine.GetStopedEntity(position.Reel, position.Line);
                await FlingAnimation(entity, GrillMasterStates.THROW_SAUSAGES, FlayItemStates.SAUSAGE, GrillMasterStates.WORRIED);
                entity.AddComponent(ComponentNames.DrawableIndex, wildCatchIndex);
                _reelEngine.StartAnimation(entity);

                PlaySound(wildCatchIndex);

                await GameTimer.Wait((int)_reelEngine.IconModel.Icon(wildCatchIndex, true).GetActions()[string.Empty].DurationInMilliseconds);
                entity.AddComponent(ComponentNames.DrawableIndex, wildIndex);
                _reelEngine.StopAnimation(entity);

            }
        }

        /// <summary>
        /// The icon model may have no sound for an index, in which case nothing plays.
        /// </summary>
        private void PlaySound(int wildCatchIndex)
        {
            var player = _reelEngine.IconModel.GetIconSound(wildCatchIndex);
            player?.Play();
        }

        /// <summary>
        /// _totalWin is updated before the flight. While the item action plays, the static total
        /// shows the new sum and the animated text shows this throw's amount. After the wait, the
        /// animated total takes the sum and the per-item text is cleared.
        /// </summary>
        private async Task GrillAnimation(Evtero.Entities.Entity grill, string masterState, string itemState, long prevAmount, long currentAmount)
        {
            _totalWin = prevAmount + currentAmount;

            await FlingAnimationOnGrill(grill, masterState, itemState, GrillMasterStates.SURPRISED);

            _grillSounds.PostStateMachineEvent(GrillSounds.ITEM);

            _winTextAnim.TextRenderer.Text = WinToString(currentAmount);
            _totalWinTextStatic.TextRenderer.Text = WinToString(_totalWin);

            await GameTimer.Wait(_sausageItemDuration);

            _totalWinTextAnim.TextRenderer.Text = WinToString(_totalWin);
            _winTextAnim.TextRenderer.Text = string.Empty;

            _reelEngine.StopAnimation(grill, itemState);
        }

        /// <summary>
        /// After the flight the grill is switched to drawable 24 and plays the action named after
        /// the item state, matching the action names whose durations Initialize read.
        /// </summary>
        private async Task FlingAnimationOnGrill(Evtero.Entities.Entity grill, string masterState, string itemState, string emotionState)
        {
            await FlingAnimation(grill, masterState, itemState, emotionState);

            _reelEngine.StopAnimation(grill);
            grill.AddComponent(ComponentNames.DrawableIndex, 24);
            _reelEngine.StartAnimation(grill, itemState);
        }

        /// <summary>
        /// Tilt and throw are awaited in order. The throw-finish and emotion events run in an async
        /// lambda that is not awaited, so the item's flight runs while the master finishes its
        /// throw.
        /// </summary>
        private async Task FlingAnimation(Evtero.Entities.Entity entity, string masterState, string itemState, string emotionState)
        {
            await _grillMaster.PostStateMachineEventAsync(GrillMasterStates.TILT);
            await _grillMaster.PostStateMachineEventAsync(masterState);
            
            new Action(async () =>
            {
                await _grillMaster.PostStateMachineEventAsync(GrillMasterStates.THROW_FINISH);
                _grillMaster.PostStateMachineEvent(emotionState);
            })();
            
            

            var entityPosition = GetPosition(entity);
            var grillPosition = _grillMaster.TransformModel.Position;
            // Bezier control point halfway along x at y 0 in scene space: a master at x 100 and a
            // target at x 500 give a control point of (300, 0).
            var middle = new Evtero.Vector2D((grillPosition.X + entityPosition.X) * 0.5f, 0);
            
            _flyItem.PostStateMachineEvent(itemState);
            _flyItem.TransformModel.Position = grillPosition;
            await _flyItem.QuadraticBezierMoveAsync(FLY_DURATION, grillPosition, middle, entityPosition);
            // Resets the fly item so it is hidden or idle until the next throw.
            _flyItem.PostStateMachineEvent(FlayItemStates.DEFAULT);
        }

        /// <summary>
        /// Converts the entity's position from icons-holder space into _scene space by adding the
        /// holder's world position and subtracting the scene's world position.
        /// </summary>
        private Evtero.Vector2D GetPosition(Evtero.Entities.Entity entity)
        {
            return entity.Get<Evtero.Vector2D>(_positionIndex) +
                   _iconsHolder.TransformModel.WorldTransform.Position - _scene.TransformModel.WorldTransform.Position;
        }
    
        /// <summary>
        /// The string values must equal state or event ids in the scene's state machines; the
        /// constant names are only local labels.
        /// </summary>
        private static class FlayItemStates {
            public const string DEFAULT = "default";
            public const string SAUSAGE = "sausage";
            public const string STEAK = "steak";
            public const string ROCKET = "rocket";
        }
    
        private static class FlayTextStates {
            public const string DEFAULT = "default";
            public const string SHOW = "show";
            public const string WIN_ANIMATION = "partical";
        }
        
        private static class GrillMasterStates {
            public const string THROW_SAUSAGES = "throw_sausages";
            public const string EXPLOSION = "explosion";
            
            public const string DEFAULT = "default";
            public const string EXPLOSION_END = "explosion_end";

            public const string WORRIED = "worried";
            public const string START = "start";
            public const string THROW_FIREWORK = "throw_firework";
            public const string DISAPPEAR = "disappear";
            public const string THROW_STEAK = "throw_steak";
            public const string SURPRISED = "surprised";
            public const string IDLE = "idle";
            public const string TILT = "tilt";
            public const string THROW_FINISH = "throw_finish";
        }
        
        private static class GrillSounds {
            public const string ON = "on";
            public const string PLAY = "play";
            public const string OFF = "off";
            public const string DEFAULT = "default";
            public const string ITEM = "item";
            public const string ROCKET = "rocket";
        }

    }
    
    /// <summary>
    /// Connects the animation to the runner pipeline, the reel game's free-spin end event and the
    /// footer.
    /// </summary>
    internal class KingOfGrillManAnimationComponent: SlotComponent, IRunnerComponent
    { 
        private KingOfGrillFooter _footer;
        private KingOfGrillManAnimation _animation;
        private BaseReelsGame _reelsGame;
        private ZALVETIA.Machines.Slot.SlotCommon.GraphicsSlotGame<BaseReelsGame> _gameScene;
        private readonly FooterComponent _footerComponent;

        public KingOfGrillManAnimationComponent(FooterComponent footerComponent)
        {
            _footerComponent = footerComponent;
        }
		
		/// <summary>
		/// The cast throws if the footer is not a KingOfGrillFooter, and _gameScene is null if the
		/// scene is not that GraphicsSlotGame type.
		/// </summary>
		public override void Load(ZALVETIA.Machines.Slot.SlotCommon.LoadContext context)
		{
            _footer = (KingOfGrillFooter)_footerComponent.Footer;
             _animation = new KingOfGrillManAnimation(context, _footer); 
             _gameScene = context.GameScene as ZALVETIA.Machines.Slot.SlotCommon.GraphicsSlotGame<BaseReelsGame>;
             _reelsGame = context.ReelsGame;
         }

         /// <summary>
         /// Must follow Load, which creates _animation and stores _reelsGame.
         /// </summary>
         public override void Initialize()
         {
             _animation.Initialize(_reelsGame);
             this.SetGameEnvironment(MachineEnvironment);
         }

         public override void Subscribe()
         {
             _reelsGame.EndFreeSpins += ReelsGameOnEndFreeSpins;
         }

         /// <summary>
         /// The null check lets Unsubscribe run even if Load never set _reelsGame.
         /// </summary>
         public override void Unsubscribe()
         {
             if (_reelsGame != null)
             {
                 _reelsGame.EndFreeSpins -= ReelsGameOnEndFreeSpins;
             }
         }

         /// <summary>
         /// Ending free spins hides a master that FinishAnimation kept visible during them.
         /// </summary>
         private void ReelsGameOnEndFreeSpins(End end)
         {
             _animation.FinishFromIdle();
         }

         /// <summary>
         /// async void, so the caller tracks completion through the awaiter. A reference is taken
         /// only after a DTO is read, so a spin with no feature returns without touching it.
         /// Background sound plays only outside free spins and auto spins.
         /// </summary>
         public async void Run(Awaiter<bool> awaiter)
         {
            bool isFreeSpins = CurrentResponse.FreeSpins.Count > 0;
            bool playBgSound = CurrentResponse.FreeSpins.Count <= 0 && !_gameScene.SlotStateListener.IsAutoSpins;
            var dto = KingOfGrillManDto.Read(CurrentResponse, _gameScene.SlotStateListener);
            
            if (dto == null)
            {
                return;
            }

            _footerComponent.Footer.ToBusySpin();
            awaiter.AddRef();
            await _animation.StartAnimation(dto, playBgSound);
            await _animation.GrillAnimation(dto);

            // Each optional step runs only when the DTO lists positions for it, and always after
            // the grill throws.
            if (dto.BoomPositions.Count > 0)
            {
                await _animation.BoomAnimation(dto);
            }

            if (dto.X2Positions.Count > 0)
            {
                await _animation.X2Animation(dto);
            }

            if (dto.X3Positions.Count > 0)
            {
                await _animation.X3Animation(dto);
            }

            await _animation.FinishAnimation(dto, !isFreeSpins);

            ((IEventPublisher)MachineEnvironment.EventAggregator).SendMessageAsync(new SlotEvents.Win(CurrentResponse.WinAmount, CurrentResponse.FreeSpinsAmount));
            // Released after the win event is sent; SendMessageAsync is not awaited, so the
            // release does not wait for its handlers.
            awaiter.Release();
        }
    }
}
