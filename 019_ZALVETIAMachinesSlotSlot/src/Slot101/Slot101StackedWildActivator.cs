/*
 * Plays an effect on the entities of one force-stopped reel. Load finds the "wild_stop" sound, and
 * Initialize caches the reel engine and the index of its drawable-index component. Activate then
 * builds a timed action. For each line that holds a force-stopped entity, that action briefly
 * swaps the entity's drawable index, restarts its animation, waits, and then restores the original
 * index. Load and Initialize must both run before Activate or StopSound.
 */
using System;
using System.Collections.Generic;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Entities;
using Index = Evtero.Entities.Index;
using Evtero.Scene.V2;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.Components;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot101
{
    internal class Slot101StackedWildActivator
    {
        private SoundPlayerSceneObject _sound;
        private ReelEngine _reelEngine;
        private Index _drawIndex;

        public void Load(SceneObject scene)
        {
            var sceneObject = scene.FindById<SceneObject>("wild_stop");
            // The object found is used as the sound player if it is one. Otherwise its first child
            // is cast to one, and that explicit cast throws if the child is not a sound player.
            _sound = (sceneObject as SoundPlayerSceneObject)?? ((SoundPlayerSceneObject) sceneObject.Children[0]);
        }

        public void Initialize(ReelEngine reelEngine)
        {
            _reelEngine = reelEngine;
            _drawIndex = _reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
        }

        public AbstractIntervalAction Activate(int reel)
        {
            var list = new List<AbstractIntervalAction>();
            // Lines are visited from the highest index down to 0, which gives the highest line a
            // newDraw of 0.
            for (var line = _reelEngine.ReelConfig.LineCount - 1; line >= 0; line--)
            {
                var entity = _reelEngine.GetForceStopedEntity(reel, line);
                if (entity != null)
                {
                    // The current drawable index is captured here so that the last steps of the
                    // sequence can put it back.
                    var draw = entity.Get<int>(_drawIndex);
                    var newDraw = _reelEngine.ReelConfig.LineCount - line - 1;
                    var action = new SequenceInterval(new AbstractIntervalAction[]
                    {
                        new EmptyIntervalAction((newDraw)*100),
                        new FuncIntervalAction(() => entity.Set(_drawIndex, 19 + newDraw)),
                        new FuncIntervalAction(() => _reelEngine.StopAnimation(entity, string.Empty)),
                        new FuncIntervalAction(() => _reelEngine.StartAnimation(entity, string.Empty)),
                        new EmptyIntervalAction(700),
                        new FuncIntervalAction(() => entity.Set(_drawIndex, draw)),
                        new FuncIntervalAction(() => _reelEngine.StopAnimation(entity, string.Empty)),
                    });
                    list.Add(action);
                }
            }
            // The sound is wrapped around the per-line actions only when at least one entity was
            // found. Otherwise a zero-length action is returned, so callers always receive an
            // action they can sequence.
            if (list.Count > 0)
            {
                // The sound is stopped before it is played. All line actions then run in parallel,
                // and the sound is stopped again after the parallel block.
                return new SequenceInterval(new AbstractIntervalAction[]
                {
                    ActionPlans.Sounds.Stop(_sound.ToSoundWrapper()),
                    ActionPlans.Sounds.Play(_sound.ToSoundWrapper()),
                    new ParallelInterval(list),
                    ActionPlans.Sounds.Stop(_sound.ToSoundWrapper())
                });
            }
            return new EmptyIntervalAction(0);
        }



        /// <summary>
        /// Stops the wild_stop sound directly, outside any action sequence.
        /// </summary>
        public void StopSound()
        {
            _sound.Stop();
        }
    }
}
