/*
 * Flies a win amount from a card into place. Start gives the base activator a setup callback that
 * writes the amount into the fly object and moves it onto the card's centre. The fly action built
 * here waits the configured delay, unhides the object, plays its "appear" animation and then runs
 * the base flight. The position and rotation overrides return the object's current local position
 * and zero, so the base works from wherever the setup callback placed it.
 */
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Utils;
using Slots.Common.Machines;
using System;
using System.Collections.ObjectModel;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Slot.Slot125;
using ZALVETIA.Machines.Slot.SlotCommon.Slot163;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot163.MonsterBook
{
    internal class Slot163FlyingObjectActivator : Slot125FlyingObjectActivatorBase
    {
        private readonly Slot163Config _config;

        public Slot163FlyingObjectActivator(GameComponent scene,
            Evtero.Game game,
            IResourceFactory resourceFactory,
            ReadOnlyCollection<ReelEngine> reelEngines,
            string flyObjectName,
            Slot163Config config,
            ContentSystem.Scenes.SceneVersion version)
            : base(scene, game, resourceFactory, reelEngines, flyObjectName, version, "fly_holder", "fly_target")
        {
            _config = config;
        }

        public void Start(double winAmount, GameComponent cardBounds, Action onFlyEnded)
        {
            // The engine, reel and line indices are passed as 0; the position and rotation
            // overrides below ignore them.
            StartFlying(0, 0, 0,
                x => { SetWinTextAndPosition(x, cardBounds, winAmount); },
                onFlyEnded);
        }

        private void SetWinTextAndPosition(GameComponent flyObject, GameComponent cardBounds, double winAmount)
        {
            flyObject.FindById("card_number").GetFormattedTextLine().Text = winAmount.ToCommaSeparatedString();
            // Places the object so its world position matches the card's world position by adding
            // the world offset to its local position. For example, card at world (300,200), fly
            // object at world (100,50) and local (10,10) gives an offset of (200,150) and a new
            // local position of (210,160).
            var cardBoundsPosition = cardBounds.GetTransformModel().WorldTransform.Position;
            var flyObjectWorldPosition = flyObject.CalculateTransformModel().WorldTransform.Position;
            var sizePosition = cardBoundsPosition - flyObjectWorldPosition;
            var flyObjectPosition = flyObject.GetTransformModel().Position + sizePosition;
            // Then shifts by half the card size, so a 120x80 card adds (60,40) and puts the object
            // at the card's centre.
            flyObjectPosition.X += cardBounds.GetSize().Width / 2;
            flyObjectPosition.Y += cardBounds.GetSize().Height / 2;
            flyObject.GetTransformModel().Position = flyObjectPosition;
        }

        protected override AbstractIntervalAction GetFlyAction(GameComponent flyObject, int engineIndex, int reelIndex, int lineIndex)
        {
            // Order matters: the object stays hidden through the delay and is shown only just
            // before "appear" and the flight run.
            return new SequenceInterval(
                new DelayAction(_config.MonsterBook.DelayBeforeWinFly),
                new FuncIntervalAction(() => flyObject.Hidden = false),
                flyObject.GetAnimation("appear"),
                base.GetFlyAction(flyObject, engineIndex, reelIndex, lineIndex));
        }

        protected override Vector2D GetPosition(GameComponent flyObject, int engineIndex, int reelIndex, int lineIndex)
        {
            return flyObject.GetTransformModel().Position;
        }

        protected override float GetRotation(GameComponent flyObject, int engineIndex, int reelIndex, int lineIndex)
        {
            return 0;
        }
    }
}
