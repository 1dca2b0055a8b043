using System;
using System.Collections.Generic;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Entities;
using ReelsEngine.BaseGame;
using ReelsEngine.Components;
using ZALVETIA.Machines.Slot;
using ReelsEngine;
using ZALVETIA.Machines.Slot.ReelEngineExtentions;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot104
{
    internal class DiamondSantaRespinsWildActivator
    {
        private readonly ReelEngine _reelEngine;

        public DiamondSantaRespinsWildActivator(ReelEngine reelEngine)
        {
            _reelEngine = reelEngine;
        }

        public AbstractIntervalAction ExpandWilds(List<IconIndex> icons)
        {
            var drawIdx = _reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
            // Timing and sound come from the first icon only, so every icon in the list shares its
            // duration. The list must not be empty, because icons[0] throws on an empty list.
            var duration = _reelEngine.IconModel.Icon(icons[0].DrawableIndex + 1, true, 0).GetActions()[""]
                .DurationInMilliseconds;
            var sound = _reelEngine.IconModel.GetIconSound(icons[0].DrawableIndex);

            return new SequenceInterval(
                new FuncIntervalAction(() =>
                {
                    foreach (var icon in icons)
                    {
                        var entity = _reelEngine.GetStopedEntity(icon.Reel, icon.Line);
                        if (entity == null) continue;

                        entity.Set(drawIdx, icon.DrawableIndex + icon.Line + 1);
                        _reelEngine.StartAnimation(entity, "");
                    }

                    sound?.Play();
                }, true),
                new EmptyIntervalAction(duration),
                new FuncIntervalAction(() =>
                {
                    sound?.Stop();
                    StickOnWilds(icons);
                }, true)
            );
        }

        public AbstractIntervalAction ExpandBigWild(IconIndex icon)
        {
            var drawableIndex = _reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
            var bigIconAnimationLength = _reelEngine.IconModel.Icon(icon.DrawableIndex + 1, true, 0).GetActions()[""]
                .DurationInMilliseconds;
            var sound = _reelEngine.IconModel.GetIconSound(icon.DrawableIndex);

            return new SequenceInterval(
                new FuncIntervalAction(() =>
                {
                    var entity = _reelEngine.GetStopedEntity(icon.Reel, 0);
                    if (entity == null) return;

                    entity.Set(drawableIndex, icon.DrawableIndex + 1);
                    _reelEngine.StartAnimation(entity, "");
                    sound?.Play();
                }, true),
                new EmptyIntervalAction(bigIconAnimationLength),
                new FuncIntervalAction(() =>
                {
                    sound?.Stop();
                    StickOnBigWild(icon);
                }, true)
            );
        }

        public void StickOnBigWild(IconIndex icon)
        {
            // Clearing every sticky entity first leaves the big wild as the only one. StickOnWilds
            // does not clear, so it adds to existing sticky entities.
            _reelEngine.EntitiesEngine.RemoveAllStickyIconEntities();
            _reelEngine.CreateStickyWildIconEntity(icon.Reel, 0, icon.DrawableIndex);
        }

        public void StickOnWilds(List<IconIndex> icons)
        {
            foreach (var icon in icons)
            {
                _reelEngine.CreateStickyWildIconEntity(icon.Reel, 0, icon.DrawableIndex);
            }
        }

        public AbstractIntervalAction ApplyWilds()
        {
            return new FuncIntervalAction(() =>
            {
                var drawableIdx = _reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
                var reelIdx = _reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.ReelIndex);

                foreach (var entity in _reelEngine.EntitiesEngine.GetStickyEntities().Array)
                {
                    var icon = entity.Get<int>(drawableIdx);
                    var reelNo = entity.Get<int>(reelIdx);

                    var reelEntity = _reelEngine.GetStopedEntity(reelNo, 0);
                    // If no stopped entity is found, the drawable is not written, but the sticky
                    // entity is still unregistered.
                    reelEntity?.Set(drawableIdx, icon);

                    entity.Unregister();
                }
            }, true);
        }

        public AbstractIntervalAction PlayWilds()
        {
            return new FuncIntervalAction(() =>
            {
                foreach (var entity in _reelEngine.EntitiesEngine.GetStickyEntities().Array)
                {
                    // PlayWilds loops the "repeated" animation on the sticky entities, and
                    // StopWilds stops that same loop below.
                    _reelEngine.StartAnimation(entity, "repeated");
                }
            }, true);
        }

        public AbstractIntervalAction StopWilds()
        {
            return new FuncIntervalAction(() =>
            {
                foreach (var entity in _reelEngine.EntitiesEngine.GetStickyEntities().Array)
                {
                    _reelEngine.StopAnimation(entity, "repeated");
                }
            }, true);
        }
    }
}
