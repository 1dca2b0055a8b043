/*
 * Keeps one scene node on the award zone. The node is looked up by its configured id the first
 * time it is needed, and on that first find it is placed from the start-game answer. After that,
 * each action or state call first moves the node with Place to a model's first cell and scale,
 * then sends a state name to the node's state machine. MoveAction is the only call that tweens;
 * the others place the node at once when they run. Dispose only forgets the cached node, so the
 * next access searches the scene again.
 */
using System;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Events;
using Evtero.Ext;
using Evtero.Ext.Utils;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Machines.Resources;
using Slots.Common.StagesBase;
using Slots.Common.Utils.AnimatePropertyActions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Popups;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Config;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Model;
using ZALVETIA.Machines.Shared.Slot.ReelEngineInfra;
using ZALVETIA.Machines.Slot.Scene;

namespace ZALVETIA.Machines.Shared.Slot.AwardZone.Controller
{
    /// <summary>
    /// The award zone's node of the slot's scene (its structure config's id), drawn over one cell: it stands on the
    /// zone's first cell (its line and reel) and is scaled to the zone's size, a square of cells; it starts where the
    /// start-game answer puts it, and plays its states (its animations provider's names) through its state machine.
    /// </summary>
    public class AwardZoneController : IAwardZoneController
    {
        private readonly ISlotSceneProvider _slotSceneProvider;
        private readonly IResponseProvider<IStartGameAwardZoneResponse> _startGameAwardZoneProvider;
        private readonly IResponseProvider<SpinResponse> _spinResponseProvider;
        private readonly IReelEngineHelper _reelEngineHelper;
        private readonly IAwardZoneAnimationsProvider _animationsProvider;
        private readonly IAwardZoneStructureConfig _structureConfig;
        /// <summary>
        /// Cached node. It stays null, and is looked up again on every access, until the scene
        /// holds a node with the configured id.
        /// </summary>
        private AbstractNode _node;

        public AwardZoneController(
            ISlotSceneProvider slotSceneProvider,
            IResponseProvider<IStartGameAwardZoneResponse> startGameAwardZoneProvider,
            IResponseProvider<SpinResponse> spinResponseProvider,
            ISlotUiControlFactory slotUiControlFactory,
            IFramePulse framePulse,
            IReelEngineHelper reelEngineHelper,
            IAwardZoneAnimationsProvider awardZoneAnimationsProvider,
            IAwardZoneStructureConfig awardZoneStructureConfig,
            IMachineOpenPopupManager openPopupManager,
            IStageHolder stageHolder)
        {
            _slotSceneProvider = slotSceneProvider;
            _startGameAwardZoneProvider = startGameAwardZoneProvider;
            _spinResponseProvider = spinResponseProvider;
            _reelEngineHelper = reelEngineHelper;
            _animationsProvider = awardZoneAnimationsProvider;
            _structureConfig = awardZoneStructureConfig;
        }

        /// <summary>The zone's node, put where the start-game answer's zone stands when it is first asked for.</summary>
        protected AbstractNode Node
        {
            get
            {
                if (_node == null)
                {
                    // _node is set before Place runs because Place reads Node again; with the
                    // field already set, that read returns the cached node instead of searching
                    // the scene.
                    _node = _slotSceneProvider.SlotScene?.FindById<AbstractNode>(_structureConfig.AwardZoneId);
                    // Start placement happens only on the access that first finds the node; later
                    // moves come only from the actions and state calls.
                    var startZone = _startGameAwardZoneProvider.Current?.AwardZone;
                    if (_node != null && startZone != null)
                    {
                        Place(startZone);
                    }
                }
                return _node;
            }
        }

        public AbstractIntervalAction MoveAction(AwardZoneModel awardZone, float? duration)
        {
            // With no duration, or while the node can't be found, the move becomes one instant
            // step. Place checks the node again when that step runs.
            if (duration == null || Node == null)
            {
                return new FuncIntervalAction(() => Place(awardZone));
            }
            // Position and scale tween side by side over the same duration, toward targets
            // computed now, when the action is built, rather than when it runs.
            return new ParallelInterval(
                new MoveToPositionAction(Node, GetPosition(awardZone), duration.Value),
                new ScaleToAction(Node, GetScale(awardZone), duration.Value));
        }

        public AbstractIntervalAction ResetAction(AwardZoneModel awardZone)
        {
            return new FuncIntervalAction(() =>
            {
                Place(awardZone);
                if (Node != null)
                {
                    // The node is made visible before the idle state is sent, so a node whose
                    // Visible was false shows again.
                    Node.Visible = true;
                }
                SetState(_animationsProvider.IdleState);
            });
        }

        public AbstractIntervalAction WinAction(AwardZoneModel awardZone)
        {
            return new FuncIntervalAction(() =>
            {
                Place(awardZone);
                SetState(_animationsProvider.WinState);
            });
        }

        public AbstractIntervalAction HideAction()
        {
            return new FuncIntervalAction(() => SetState(_animationsProvider.HideState));
        }

        public void AnticipationState(AwardZoneModel awardZone)
        {
            Place(awardZone);
            SetState(_animationsProvider.AnticipationState);
        }

        public void IdleState(AwardZoneModel awardZone)
        {
            Place(awardZone);
            SetState(_animationsProvider.IdleState);
        }

        public bool HasAnticipation(int reel, int iconId)
        {
            // True only when a spin answer exists, the reel index is below the ViewReels count and
            // that reel holds the icon; before any spin it is false.
            var viewReels = _spinResponseProvider.Current?.ViewReels;
            return viewReels != null && reel < viewReels.Count && viewReels[reel].Contains(iconId);
        }

        public virtual void Dispose()
        {
            // Only the cached node is dropped; the next access to Node searches the scene again
            // and places it from the start-game answer.
            _node = null;
        }

        private void Place(AwardZoneModel awardZone)
        {
            // A null model or an absent node leaves the node where it is.
            if (awardZone == null || Node == null)
            {
                return;
            }
            var transform = Node.GetTransformModel();
            transform.Position = GetPosition(awardZone);
            transform.Scale = GetScale(awardZone);
        }

        /// <summary>The zone's first cell's place (X its line, Y its reel).</summary>
        private Vector2D GetPosition(AwardZoneModel awardZone)
        {
            return _reelEngineHelper.GetEngine(awardZone.Location.Y, awardZone.Location.X).ReelConfig.SlotPosition;
        }

        /// <summary>
        /// The node covers one cell at scale 1, so a zone of size 3 is scaled to (3, 3) to cover
        /// its 3 by 3 cells.
        /// </summary>
        private static Vector2D GetScale(AwardZoneModel awardZone) => new Vector2D(awardZone.Size, awardZone.Size);

        private void SetState(string state)
        {
            // Skipped when the node is missing or the state name is empty; a node without a state
            // machine gets no event either.
            if (Node != null && !string.IsNullOrEmpty(state))
            {
                Node.GetStateMachine()?.SendEvent(new ParamEvent<string>(state));
            }
        }

        /// <summary>Scales the node from its scale when the action begins to the given one over the duration (ms).</summary>
        private class ScaleToAction : InterpolateIntervalAction<Vector2D>
        {
            private readonly AbstractNode _node;

            public ScaleToAction(AbstractNode node, Vector2D scale, float duration)
            {
                _node = node;
                // Vector2D.Zero is only a placeholder start value; Begin replaces it.
                WithParameters(duration, Vector2D.Zero, scale, Vector2D.LinearInterpolation, value => node.GetTransformModel().Scale = value);
            }

            public override void Begin()
            {
                // Reading the scale when the action begins, not when it was built, makes the tween
                // start from wherever earlier moves or placements left the node.
                StartValue = _node.GetTransformModel().Scale;
                base.Begin();
            }
        }
    }
}
