/*
 * Builds the reveal that turns secret icons on stopped reels into the icons they stand for. Each
 * given position is paired with a new substitute entity whose drawable index comes from
 * SecretToIcon. The action plays the secret icon animation, registers the substitutes after
 * SubstituteDelay, and waits out the rest of the animation. It then gives each stopped entity the
 * substitute's index and unregisters every entity that carries the substitute marker. Load must
 * run first, because the engine is reached through the stored context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.ReelEngineExtentions;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Entities;
using Evtero.V1;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.Components;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot102
{
    internal class SecretSymbolAnimationBuilder
    {
        private readonly ISecretSymbolSlotParameters _secretParameters;
        private LoadContext _context;
        private ReelEngine ReelEngine { get { return _context.GameEnvironment.ReelEngine; } }

        public SecretSymbolAnimationBuilder(ISecretSymbolSlotParameters secretParameters)
        {
            _secretParameters = secretParameters;
        }

        public void Load(LoadContext context)
        {
            _context = context;
        }

        public AbstractIntervalAction BuildAnimation(List<IconIndex> icons)
        {
            var drawableIndex = ReelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
            var positionIndex = ReelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.Position);
            var sound = ReelEngine.IconModel.GetIconSound(_secretParameters.SecretIconId);
            var duration = ReelEngine.IconModel.Icon(_secretParameters.SecretIconId).GetActions()[string.Empty].DurationInMilliseconds;
            // The delay is stored as a fraction of the duration and turned back into milliseconds
            // below. With SubstituteDelay 300 and a duration of 1000, the fraction is 0.3, which
            // gives waits of 300 ms and 700 ms. A zero duration gives zero for both waits and
            // avoids a division by zero.
            var delay = duration > 0 ? _secretParameters.SubstituteDelay / duration : 0;
            // Computed once, when the action is built. For each position it holds the stopped
            // entity, a fresh unregistered substitute, and the substitute index mapped from the
            // icon's DrawableIndex.
            var data = icons.Select(icon => new
            {
                SecretIconEntity = ReelEngine.GetStopedEntity(icon.Reel, icon.Line),
                SubstituteEntity = new Entity(ReelEngine.EntitiesEngine),
                SecretIconIndex = _secretParameters.SecretIconId,
                SubstituteIndex = _secretParameters.SecretToIcon(icon.DrawableIndex)
            }).ToList();
            return new SequenceInterval(new List<AbstractIntervalAction>()
            {
                new FuncIntervalAction(() =>
                {
                    // Every use of the sound is guarded against null.
                    if (sound != null)
                    {
                        sound.Play();
                    }
                    foreach (var secretIconKey in data)
                    {
                        ReelEngine.StartAnimation(secretIconKey.SecretIconEntity, string.Empty);
                    }
                }),
                new EmptyIntervalAction((int) Math.Round(delay * duration)),
                new FuncIntervalAction(() =>
                {
                    if (sound != null)
                    {
                        sound.Play();
                    }
                    foreach (var secretIconKey in data)
                    {
                        // Each substitute copies the secret entity's position and carries the
                        // marker, so the last step can find it and remove it.
                        secretIconKey.SubstituteEntity.AddComponent(ComponentNames.Position, secretIconKey.SecretIconEntity.Get<Vector2D>(positionIndex));
                        secretIconKey.SubstituteEntity.AddComponent(ComponentNames.DrawableIndex, secretIconKey.SubstituteIndex);
                        secretIconKey.SubstituteEntity.AddComponent(ComponentNames.Visible, true);
                        secretIconKey.SubstituteEntity.AddComponent(SubstituteSystem.SubstituteMarker, true);
                        secretIconKey.SubstituteEntity.Register();
                    }
                }),
                new EmptyIntervalAction((int) Math.Round((1 - delay) * duration)),
                new FuncIntervalAction(() =>
                {
                    foreach (var secretIconKey in data)
                    {
                        ReelEngine.StopAnimation(secretIconKey.SecretIconEntity, string.Empty);
                        // The stopped entity itself takes the substitute's index, so the revealed
                        // icon stays after the substitutes are removed.
                        secretIconKey.SecretIconEntity.Set(drawableIndex, secretIconKey.SubstituteIndex);
                    }
                    if (sound != null)
                    {
                        sound.Stop();
                    }
                    // Removal goes through a filter on the marker rather than through the data
                    // list, so every registered entity with that marker is unregistered.
                    var marker = ReelEngine.EntitiesEngine.GetComponentIndex(SubstituteSystem.SubstituteMarker);
                    var filter = ReelEngine.EntitiesEngine.GetFilterByIndex(marker);
                    foreach (var entity in ReelEngine.EntitiesEngine.GetEntities(filter).Array)
                    {
                        entity.Unregister();
                    }
                })
            });
        }
    }
}
