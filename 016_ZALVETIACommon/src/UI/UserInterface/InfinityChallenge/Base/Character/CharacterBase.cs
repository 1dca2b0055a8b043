/*
 * Board character that loads a user's avatar into a holder and animates a move along a list of
 * spot nodes. Initialize stores the avatar provider and ids, and it reloads the avatar whenever
 * the provider reports a downloaded remote package. MoveAsync builds an action sequence and runs
 * it on the game's frame pulse. Up to six spots are each jumped with pre-jump, jump and post-jump;
 * longer paths get two jumps, then a slide. The returned task completes when the sequence ends,
 * and it is cancelled by a newer move or by disposal. State names and the avatar holder come from
 * derived classes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Common.Model;
using ZALVETIA.Common.UserInterface;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Utils;
using Nito.AsyncEx;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Character
{
    public abstract class CharacterBase : UiControl, ICharacter
    {
        /// <summary>
        /// Paths of up to this many spots are jumped spot by spot. Longer paths switch to
        /// SmoothlyMoving.
        /// </summary>
        private const int MaxJumpCount = 6;
        /// <summary>
        /// Number of leading spots that SmoothlyMoving jumps before it starts sliding.
        /// </summary>
        private const int JumpCount = 2;

        protected abstract string PreJumpStateName { get; }
        protected abstract string JumpStateName { get; }
        protected abstract string PostJumpStateName { get; }
        protected abstract string SlideStateName { get; }
        protected abstract ContainerNode AvatarHolder { get; }

        private string _avatarId;
        private string _usersnId;
        /// <summary>
        /// Replaced on each avatar load, so only the newest load request holds a token that has not
        /// been cancelled.
        /// </summary>
        private CancellationTokenSource _tokenSourceLoadAvatar = new CancellationTokenSource();
        private IUserAvatarProvider _avatarProvider;
        /// <summary>
        /// Completion source of the move in progress. It is null when no move is running.
        /// </summary>
        private TaskCompletionSource _moveCompletion;
        private ActionActivator _actionActivator;

        /// <summary>
        /// Milliseconds for each intermediate slide step. LastSlideDuration is used for the eased
        /// final step.
        /// </summary>
        private const int SlideDuration = 120;
        private const int LastSlideDuration = 400;

        public ContainerNode CharacterNode => this;

        protected CharacterBase(AbstractNode node) : base(node)
        {
        }

        /// <summary>
        /// Must run before Dispose, because Dispose unsubscribes from this provider and disposes
        /// it. The handler is attached before the first load, so a download reported later also
        /// triggers a reload.
        /// </summary>
        public void Initialize(IUserAvatarProvider avatarProvider, string avatarId, string userSnId)
        {
            _avatarProvider = avatarProvider;
            _avatarId = avatarId;
            _usersnId = userSnId;
            _avatarProvider.OnRemotePackageDownloaded += UpdateAvatar;
            UpdateAvatar();
        }

        public void InitializeStartPosition(Vector2D startPosition)
        {
            CharacterNode.TransformModel.Position = startPosition;
        }

        public Task MoveAsync(IList<ControlNode> spots)
        {
            // A move that is still running is abandoned. Its awaiters see cancellation, and its
            // activator is stopped and unhooked before a new one starts.
            _moveCompletion?.SetCanceled();
            _moveCompletion = new TaskCompletionSource();
            DisposeActionActivator();
            _actionActivator = new ActionActivator(Game.FramePulse);
            _actionActivator.Ended += CharacterStopped;
            _actionActivator.Action = CreateMovement(spots);
            _actionActivator.Start();

            return _moveCompletion.Task;
        }

        private void UpdateAvatar()
        {
            // With neither id set there is nothing to load, and any earlier request is left
            // untouched.
            if (string.IsNullOrEmpty(_avatarId) && string.IsNullOrEmpty(_usersnId)) return;
            // The previous request's token is cancelled before a new request is issued with a
            // fresh token.
            _tokenSourceLoadAvatar.Cancel();
            _tokenSourceLoadAvatar = new CancellationTokenSource();
            _avatarProvider.AddBigAvatar(AvatarHolder, _avatarId, _usersnId, _tokenSourceLoadAvatar.Token);
        }

        private SequenceInterval CreateMovement(IList<ControlNode> spots)
        {
            // Example: 6 spots give six jump sequences. 7 spots give two jumps, then the slide
            // state's action, then five slide moves.
            return new SequenceInterval(spots.Count <= MaxJumpCount ? JumpMoving(spots) : SmoothlyMoving(spots));
        }

        private List<AbstractIntervalAction> JumpMoving(IList<ControlNode> spots)
        {
            var jumpList = new List<AbstractIntervalAction>();

            // The three enter actions are looked up once and used for every spot. Each move lasts
            // as long as the jump action, so the move and the jump end together inside the
            // parallel step.
            var preJumpAction = ((ControlNode) _sceneObject).StateMachine.FindStateById(PreJumpStateName).EnterAction;
            var jumpAction = ((ControlNode) _sceneObject).StateMachine.FindStateById(JumpStateName).EnterAction;
            var postJumpAction = ((ControlNode) _sceneObject).StateMachine.FindStateById(PostJumpStateName).EnterAction;

            foreach (var spot in spots)
            {
                var moveAction = new MoveToObjectV3(this, spot);
                moveAction.DurationInMilliseconds = jumpAction.DurationInMilliseconds;

                jumpList.Add(new SequenceInterval(new AbstractIntervalAction[]
                {
                    preJumpAction,
                    new ParallelInterval(new List<AbstractIntervalAction>
                    {
                        moveAction.WithInterpolateFunction(Vector2D.LinearInterpolation),
                        jumpAction,
                    }),
                    postJumpAction
                }));
            }

            return jumpList;
        }

        private List<AbstractIntervalAction> SmoothlyMoving(IList<ControlNode> spots)
        {
            // Only reached with more than MaxJumpCount spots, so there are at least seven and the
            // first two are always present.
            var smoothlyMovingList = new List<AbstractIntervalAction>(JumpMoving(spots.Take(JumpCount).ToList()));
            var slideAction = ((ControlNode) _sceneObject).StateMachine.FindStateById(SlideStateName).EnterAction;
            smoothlyMovingList.Add(slideAction);

            // Example with 9 spots: indices 2 to 7 slide for 120 ms each, and index 8 takes 400 ms
            // with quadratic ease-out. The slide part therefore lasts 6 × 120 + 400 = 1120 ms.
            for (var i = JumpCount; i < spots.Count; i++)
            {
                var moveAction = new MoveToObjectV3(CharacterNode, spots[i]);
                moveAction.DurationInMilliseconds = SlideDuration;
                var interpolatedMove = moveAction.WithInterpolateFunction(Vector2D.LinearInterpolation);

                if (i == spots.Count - 1)
                {
                    interpolatedMove.DurationInMilliseconds = LastSlideDuration;
                    interpolatedMove.WithTimeFunction(Tweeners.Quad.EaseOutOnUnitIntervalDelegate);
                }

                smoothlyMovingList.Add(interpolatedMove);
            }

            return smoothlyMovingList;
        }

        /// <summary>
        /// Ended fires when the sequence finishes; the activator is released, then the task
        /// completes, so an awaiter that moves again at once finds no finished move to cancel.
        /// </summary>
        private void CharacterStopped()
        {
            var moveCompletion = _moveCompletion;
            _moveCompletion = null;
            DisposeActionActivator();
            moveCompletion.SetResult();
        }

        private void DisposeActionActivator()
        {
            // Returns at once when no activator exists, so MoveAsync, CharacterStopped and Dispose
            // can all call it.
            if (_actionActivator == null) return;
            _actionActivator.Stop();
            _actionActivator.Ended -= CharacterStopped;
            _actionActivator = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The activator is stopped right after this, so an unfinished move's task would
                // otherwise never complete. It is cancelled instead.
                _moveCompletion?.SetCanceled();
                _moveCompletion = null;
                DisposeActionActivator();
                _tokenSourceLoadAvatar.Cancel();
                _avatarProvider.OnRemotePackageDownloaded -= UpdateAvatar;
                // The provider is disposed here, so this character takes ownership of the instance
                // passed to Initialize.
                _avatarProvider.Dispose();
                AvatarHolder.RemoveAllChildren();
            }
            base.Dispose(disposing);
        }
    }
}
