/*
 * Plays the left and/or right footer trail rays for a re-spin mode and, while they run, moves the
 * footer splash node into the footer's win holder. PlayTrailsAsync reparents the splash with
 * AddToFooter and builds one parallel action per side whose condition matches the mode. It runs
 * both actions through the frame pulse and, in a finally block, puts the splash back with
 * RemoveFromFooter. The two move methods share the remembered original parent and position, so
 * each AddToFooter should be followed by its RemoveFromFooter before the next trail plays.
 */
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot367.Features.Enums;
using ZALVETIA.Machines.Slot.Slot.Slot367.Conditions;
using ReelsEngine.V2ToV3Migration;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Scene.V3;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.Features.Trails.WinBoxes
{
    public class Slot414FooterTrailProcessor : ISlot414FooterTrailProcessor
    {
        private const string RayFooterLeftId = "ray_footer_left";
        private const string RayFooterRightId = "ray_footer_right";
        private const string FooterSplashId = "footer_splash";
        private const string PlayExtendedAnimName = "play_extended";

        /// <summary>
        /// Filled by AddToFooter through a ref argument; it is written back to the node by
        /// RemoveFromFooter.
        /// </summary>
        private Vector2D _splashOriginalPosition;
        
        private readonly Lazy<ControlNode> _leftFooterTrail;
        private readonly Lazy<ControlNode> _rightFooterTrail;
        private readonly Lazy<ControlNode> _footerSplash;
        private readonly ISpinStopFooter _footer;
        private readonly IFramePulse _framePulse;
        private readonly ICondition<Slot367RespinMode> _isLeftReSpin;
        private readonly ICondition<Slot367RespinMode> _isRightReSpin;
        private readonly ICondition _isFsEnd;

        /// <summary>
        /// Set by AddToFooter to the splash's container parent before the move; RemoveFromFooter
        /// re-adds the node there.
        /// </summary>
        private ContainerNode _originalParent;

        /// <summary>
        /// This is null when the footer, its SlotFooter or its WinHolder is missing, and both move
        /// methods check for that before touching the holder.
        /// </summary>
        private ControlNode FooterHolder => _footer?.SlotFooter?.WinHolder;
        
        /// <summary>
        /// This is the local position given to the splash inside the win holder; the recorded
        /// original position is written back on removal.
        /// </summary>
        private readonly Vector2D _footerWinHolderPositionWithOffSet = new Vector2D(40f, 40f);

        public Slot414FooterTrailProcessor(
            ISpinStopFooter footer,
            ISlotSceneProvider slotScene,
            IConditionProvider conditionProvider,
            IFramePulse framePulse)
        {
            _footer = footer;
            _framePulse = framePulse;
            _isLeftReSpin = conditionProvider.GetCondition<ICondition<Slot367RespinMode>>(Slot367ConditionConstants.IsLeftRespinMode);
            _isRightReSpin = conditionProvider.GetCondition<ICondition<Slot367RespinMode>>(Slot367ConditionConstants.IsRightRespinMode);
            _isFsEnd = conditionProvider.GetCondition<ICondition>("IsFreeSpinsEnd");
            _leftFooterTrail = new Lazy<ControlNode>(() => slotScene.SlotScene.FindById<ControlNode>(RayFooterLeftId));
            _rightFooterTrail = new Lazy<ControlNode>(() => slotScene.SlotScene.FindById<ControlNode>(RayFooterRightId));
            _footerSplash = new Lazy<ControlNode>(() => slotScene.SlotScene.FindById<ControlNode>(FooterSplashId));
        }

        public async Task PlayTrailsAsync(Slot367RespinMode reSpinMode, CancellationToken token)
        {
            // When the token is already cancelled or the footer is gone or disposed, nothing is
            // moved or played, and the finally block below is not reached.
            if (token.IsCancellationRequested || _footer?.SlotFooter == null || _footer.IsDisposed)
            {
                return;
            }

            // A side whose condition does not match keeps an empty action, so both
            // StartActionSafeAsync calls can run without branching.
            AbstractIntervalAction leftTask = new EmptyIntervalAction();
            AbstractIntervalAction rightTask = new EmptyIntervalAction();
            // The free-spins-end case uses the extended trail animation, and every other case uses
            // "play".
            var animName = _isFsEnd.IsSatisfied() ? PlayExtendedAnimName : "play";
            AddToFooter(_footerSplash.Value, ref _splashOriginalPosition);
            
            // Left and right are checked independently, so a mode that satisfies both conditions
            // plays both trails together, each paired with the splash "win" event.
            if (_isLeftReSpin.IsSatisfied(reSpinMode))
            {
                leftTask = new ParallelInterval(_leftFooterTrail.Value.PostStateMachineEventAndWait(animName, 0), _footerSplash.Value.PostStateMachineEventAndWait("win", 0));
            }

            if (_isRightReSpin.IsSatisfied(reSpinMode))
            {
                rightTask = new ParallelInterval(_rightFooterTrail.Value.PostStateMachineEventAndWait(animName, 0), _footerSplash.Value.PostStateMachineEventAndWait("win", 0));
            }

            // Cancellation is swallowed so the caller sees a normal completion, and the finally
            // block restores the splash whether the actions finish, are cancelled or throw.
            try
            {
                await Task.WhenAll(
                    _framePulse.StartActionSafeAsync(leftTask, token),
                    _framePulse.StartActionSafeAsync(rightTask, token));
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                RemoveFromFooter(_footerSplash.Value);
            }
        }

        private void AddToFooter(ControlNode node, ref Vector2D originalPosition)
        {
            // A node without a container parent stays where it is, and no parent or position is
            // recorded for it.
            if (node.Parent is ContainerNode parent)
            {
                _originalParent = parent;
                originalPosition = node.TransformModel.Position;
                parent.RemoveChild(node);
            
                if (FooterHolder != null)
                {
                    FooterHolder.AddChild(node);
                    node.TransformModel.Position = _footerWinHolderPositionWithOffSet;
                    // DrawOrder int.MaxValue keeps the splash above the holder's other children.
                    node.DrawOrder = int.MaxValue;
                }
            }
        }

        private void RemoveFromFooter(ControlNode node)
        {
            // The containment check makes this do nothing unless AddToFooter actually placed the
            // node in the holder.
            if (node.Parent != null && FooterHolder != null && FooterHolder.Children.Contains(node))
            {
                FooterHolder.RemoveChild(node);

                if (_originalParent != null)
                {
                    _originalParent.AddChild(node);
                    node.TransformModel.Position = _splashOriginalPosition;
                }
            }
        }
    }
}
