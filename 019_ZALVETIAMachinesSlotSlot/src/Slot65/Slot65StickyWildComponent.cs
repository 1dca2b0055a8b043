/*
 * Turns newly landed sticky icons into sticky wilds, with a Musketeer shooting animation. On
 * Initialize, positions restored from the last spin are recreated as sticky wilds and remembered.
 * After each spin, CreateStickyWildAction finds the sticky positions, drops those already stuck
 * and records the rest. It then builds a sequence: volleys of bullets, each paired with a delayed
 * creation of the wild and grouped by the shot period, then the Musketeer's show state, then the
 * footer back to idle. When free spins end and Porthos is current, the holder and the remembered
 * positions are cleared.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.ReelEngineExtentions;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V2;
using Evtero.Scene.V3;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot65
{
    /// <summary>
    /// On this machine the Musketeer appears and shoots the stickies.
    /// Bullets hit the wilds and make their substitutes stick.
    /// The Musketeer always appears when at least one new sticky appears.
    /// </summary>
    class Slot65StickyWildComponent : StickyWildComponent,
        IMusketeerType,
        IListener<ReelsEngine.EventArgs.FreeSpins.End>
    {
        GameComponent _gameScene;
        AbstractNode _holder;
        readonly int _shotPeriod;
        MusketeerComponent _musketeerComponent;
        FooterComponent _footerComponent;
        /// <summary>
        /// Cells already turned into sticky wilds, compared by reel and line only, so no cell is
        /// shot twice; the list is emptied when free spins end.
        /// </summary>
        List<IconInfo> _alreadyStickedIcons = new List<IconInfo>();

        /// <param name="musketeerComponent">Component managing musketeer instances</param>
        /// <param name="stickyIconId">Identifier of stickies</param>
        /// <param name="shotPeriod">How many stickies are covered with one shot. Example: one shot per 5 reels means the period is 5.</param>
        public Slot65StickyWildComponent(MusketeerComponent musketeerComponent, FooterComponent footerComponent, int stickyIconId, int shotPeriod)
            : base(stickyIconId)
        {
            // Used as a modulus once two or more stickies land, so it must be positive.
            _shotPeriod = shotPeriod;
            _musketeerComponent = musketeerComponent;
            _footerComponent = footerComponent;
        }

        public MusketeerType GetMusketeerType()
        {
            return MusketeerType.Porthos;
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);

            if (context != null)
            {
                _gameScene = context.GameScene as SceneObject;
            }
        }

        public override void OnGameSceneLoaded(GameComponent scene)
        {
            MachineEnvironment.EventAggregator.AddListener(this);
            _holder = scene.FindById<AbstractNode>(MusketeerHelper.MUSKETEER_HOLDER_NAME);
        }

        public override void Unload(LoadContext context)
        {
            base.Unload(context);
            _gameScene = null;
            _holder = null;
            _musketeerComponent = null;
            _alreadyStickedIcons = null;
            MachineEnvironment.EventAggregator.RemoveListener(this);
        }

        public override void Initialize()
        {
            base.Initialize();

            // _responseWrapper, _slotParams and _reelsGame are inherited; without a wrapper there
            // is nothing to restore.
            if (_responseWrapper == null)
                return;

            // create already substituted icons
            var restored = _responseWrapper.GameResponse.lastSpinResult.restoredIconsIndexes;
            if (restored == null)
                return;
            foreach (var idx in restored)
            {
                int reelIDx = idx % _slotParams.SlotColumns;
                int lineIDx = idx / _slotParams.SlotColumns; 
                _reelsGame.ReelEngine.CreateStickyWildEntity(reelIDx, lineIDx, StickyWildId, _reelsGame.ReelEngine.IconModel);
                // Recorded so that the next spin does not shoot these cells again.
                _alreadyStickedIcons.Add(new IconInfo { ReelIndex = reelIDx, LineIndex = lineIDx, Id = 0 });
            }
        }

        public void Handle(ReelsEngine.EventArgs.FreeSpins.End e)
        {
            RemoveMusketeer();
        }

        // Bullet action, where ID is the icon position, like "bullet_28".
        AbstractIntervalAction GetBulletAction(IconInfo icon)
        {
            var musketeer = MusketeerHelper.GetMusketeer(_holder);
            if (musketeer == null)
                return new EmptyIntervalAction();

            int bulletCovering = (icon.LineIndex * _slotParams.SlotColumns + icon.ReelIndex + 1);

            var bullet = musketeer.FindById<ControlNode>("bullet_" + bulletCovering);
            // A missing node, state machine or state yields an empty action, so the volley still
            // runs.
            if (bullet == null || bullet.StateMachine == null)
                return new EmptyIntervalAction();
            var state = bullet.StateMachine.FindStateById(MusketeerHelper.ANIM1_STATE_NAME);
            if (state != null)
                return state.EnterAction;
            return new EmptyIntervalAction();
        }

        // Delayed action that creates the sticky wild on the icon's position.
        AbstractIntervalAction GetSubstituteAction(IconInfo icon)
        {
            var innerActions = new List<AbstractIntervalAction>();

            // Waits 1100 ms before the wild is created.
            var timer = new TimedIntervalAction(
                new EmptyIntervalAction(), 1100
            );
            innerActions.Add(timer);

            const string stickyIconState = MusketeerHelper.EMPTY_STATE_NAME;
            var action = new EmptyIntervalAction();
            // The wild entity is created when this step begins, which is after the wait.
            action.Beginning += () => _reelsGame.ReelEngine.CreateStickyWildEntity(icon.ReelIndex, icon.LineIndex, StickyWildId,
                    _reelsGame.ReelEngine.IconModel);
            // The step lasts as long as the sticky icon's empty-state parallel action, so the
            // sequence waits for that animation.
            action.DurationInMilliseconds = _reelsGame.ReelEngine.IconModel.Icon(StickyWildId).CollectParallelAction(stickyIconState).DurationInMilliseconds;
            innerActions.Add(action);

            return new SequenceInterval(innerActions);
        }

        AbstractIntervalAction CreateAnimationActions(List<IconInfo> icons)
        {
            var outerActions = new List<AbstractIntervalAction>();
            var innerActions = new List<AbstractIntervalAction>();

            innerActions.Add(MusketeerHelper.GetMusketeerAnim(_holder, MusketeerHelper.ANIM_STATE_NAME));
            // In each inner group are the musketeer animation and stickies, which happen at the same time.
            // Each outer group is next musketeer shooting.
            for (var i = 0; i < icons.Count; i++)
            {
                // A new volley starts every _shotPeriod stickies, each with its own musketeer
                // animation. With a period of 2 and 5 stickies the groups are [anim, s0, s1],
                // [anim, s2, s3] and [anim, s4].
                if (i > 0 && i % _shotPeriod == 0)
                {
                    outerActions.Add(new ParallelInterval(innerActions));
                    innerActions.Clear();
                    innerActions.Add(MusketeerHelper.GetMusketeerAnim(_holder, MusketeerHelper.ANIM_STATE_NAME));
                }
                innerActions.Add(GetBulletAction(icons[i]));
                innerActions.Add(GetSubstituteAction(icons[i]));
            }
            if (innerActions.Count > 0)
            {
                outerActions.Add(new ParallelInterval(innerActions));
            }
            // After the volleys, the musketeer enters its show state and the final step returns
            // the footer to idle; CreateStickyWildAction set it to busy.
            outerActions.Add(MusketeerHelper.GetMusketeerAnim(_holder, MusketeerHelper.SHOW_STATE_NAME));
            var stopAction = new EmptyIntervalAction();
            stopAction.Beginning += () =>
            {
                _footerComponent.Footer.ToIdleSpin();
            };
            outerActions.Add(stopAction);
            return new SequenceInterval(outerActions);
        }

        bool IsIconAlreadySticked(IconInfo icon)
        {
            for (var i = 0; i < _alreadyStickedIcons.Count; i++)
            {
                if (_alreadyStickedIcons[i].ReelIndex == icon.ReelIndex && _alreadyStickedIcons[i].LineIndex == icon.LineIndex)
                    return true;
            }
            return false;
        }

        void FilterOutAlreadyStickedIcons(List<IconInfo> icons)
        {
            // The index advances only when an item is kept, because RemoveAt shifts the next item
            // into the current slot.
            for (int i = 0; i < icons.Count; )
            {
                if (IsIconAlreadySticked(icons[i]))
                {
                    icons.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
        }

        protected override AbstractIntervalAction CreateStickyWildAction()
        {
            // A null restored list means this spin has no sticky work.
            if (SpinResult.restoredIconsIndexes == null)
                return new EmptyIntervalAction();

            // get reel number and row number for each expected sticky
            var stickies = MusketeerHelper.GetWildList(SpinResult.viewReels, StickyWildId, StickyWildId); 
            FilterOutAlreadyStickedIcons(stickies);
            if (stickies.Count == 0)
                return new EmptyIntervalAction();

            _footerComponent.Footer.ToBusySpin();
            // Positions count as stuck as soon as the animation is built, before it plays.
            _alreadyStickedIcons.AddRange(stickies);
            return CreateAnimationActions(stickies);
        }

        void RemoveMusketeer()
        {
            if (_musketeerComponent.CurrentMusketeer == GetMusketeerType())
            {
                if (_holder != null)
                    _holder.RemoveAllChildren(ComponentRemoveMode.INCOMPONENTS_LOOPMODE);
                // Cleared so that a later free-spin round shoots its stickies from scratch.
                _alreadyStickedIcons.Clear();
                _musketeerComponent.OnMusketeerRemoved(GetMusketeerType());
            }
        }
    }
}
