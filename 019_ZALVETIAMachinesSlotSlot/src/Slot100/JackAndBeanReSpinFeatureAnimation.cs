/*
 * Builds the timed actions for the respin wild feature. Beans fly from a triggering icon to the
 * new wild cells, and sticky wild entities are created, regrown and animated. An info popup plays
 * over a fade overlay, and sticky wilds are later switched to static drawables and removed. Every
 * method except ClearWilds returns an interval action that does its work only when run; ClearWilds
 * acts at once. ApplyWilds adds RespinStaticOffset to each sticky drawable, and ClearWilds
 * subtracts it when copying back to the stopped entity, so the two are meant to be paired in that
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.ReelEngineExtentions;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Entities;
using Index = Evtero.Entities.Index;
using Evtero.Ext;
using Evtero.Ext.Actions;
using Evtero.Ext.Scene;
using Evtero.Scene.V3;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.Components;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot100
{
    internal class JackAndBeanReSpinFeatureAnimation
    {
        private readonly FadeWidgetNode _fade;
        private readonly Evtero.Scene.V3.ControlNode[] _beans;
        private readonly Evtero.Scene.V3.ControlNode _info;
        private readonly Evtero.Scene.V3.ControlNode _growing;
        private readonly Evtero.Scene.V3.ControlNode _fsBg;
        private readonly JackAndBeanSlotParams _parameters;

        public JackAndBeanReSpinFeatureAnimation(GameComponent scene, JackAndBeanSlotParams parameters)
        {
            _parameters = parameters;

            _fsBg = scene.BfSearch<Evtero.Scene.V3.ControlNode>("fs_bg");
            _growing = scene.FindById<Evtero.Scene.V3.ControlNode>("growing_feature_sound");
            // GetFlyAnimation uses bean i for target icon i. There must be at least as many
            // matched bean nodes as target icons, or indexing throws.
            _beans = scene.FindAllByPattern<Evtero.Scene.V3.ControlNode>("bean_{0}").ToArray();
            _info = scene.FindById<Evtero.Scene.V3.ControlNode>("wild_respins");
            // The fade is drawn one step below the info node. It is scaled by the inverse of the
            // scene scale, so a scene scale of 2 gives it a scale of 0.5.
            _fade = new FadeWidgetNode(_info.Game, 0.75f)
            {
                DrawOrder = _info.DrawOrder - 1,
                Visible = false,
                TransformModel = { Scale = Vector2D.Divide(Vector2D.One, scene.GetTransformModel().Scale) }
            };
            _info.Parent.AddChild(_fade);
        }

        public AbstractIntervalAction RecoveryWilds(List<IconIndex> icons, ReelEngine reelEngine)
        {
            // The sticky wilds are created only when the action executes, and no animation is
            // started on them.
            return new FuncIntervalAction(() =>
            {
                foreach (IconIndex icon in icons)
                    reelEngine.CreateStickyWildIconEntity(icon.Reel, icon.Line, icon.DrawableIndex);
            });
        }

        public AbstractIntervalAction BeansAnimation(IconIndex icon, List<IconIndex> icons, ReelEngine reelEngine)
        {
            Index drawIdx = reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);

            // The entity, sound and timing are resolved when BeansAnimation is called, not when
            // the returned sequence runs.
            Evtero.Entities.Entity stoppedEntity = reelEngine.GetStopedEntity(icon.Reel, icon.Line);
            ISoundPlayerWrapper sound = reelEngine.IconModel.GetIconSound(icon.DrawableIndex);
            // This wait covers what is left of the icon's default clip after the 800 ms and 1000
            // ms steps, minus one more ms. For a 3000 ms clip it is 1199 ms, so the final stop
            // step lands near the end of the clip.
            int beanstalkAnimDuration = (int)reelEngine.IconModel.Icon(icon.DrawableIndex).GetActions()[string.Empty].DurationInMilliseconds - 800 - 1000 - 1;

            // Order: animate the trigger icon and play its sound, pause 800 ms, and fly all beans
            // in parallel over 1000 ms. Then reset the beans and spawn animated sticky wilds, wait
            // out the clip, and finally stop the trigger animation and sound.
            return new SequenceInterval(
                new FuncIntervalAction(() =>
                {
                    if (stoppedEntity != null)
                    {
                        // The handler ignores stops of other entities. When the trigger entity's
                        // animation ends, it switches that entity to RespinEmptyWildId and
                        // unsubscribes itself, so it fires only once.
                        Action<Evtero.Entities.Entity> handler = null;
                        handler = entity =>
                                  {
                                      if (entity == stoppedEntity)
                                      {
                                          stoppedEntity.Set(drawIdx, _parameters.RespinEmptyWildId);
                                          reelEngine.AnimationStopped -= handler;
                                      }
                                  };
                        reelEngine.AnimationStopped += handler;
                        reelEngine.StartAnimation(stoppedEntity, string.Empty);
                    }
                    sound?.Play();
                }),
                new EmptyIntervalAction(800),
                new ParallelInterval(GetFlyAnimation(icon, icons, reelEngine, 1000).ToList()),
                new FuncIntervalAction(
                    () =>
                    {
                        // Beans are reset to their default state at the moment the sticky wilds
                        // appear at their landing cells.
                        foreach (Evtero.Scene.V3.ControlNode bean in _beans)
                            bean.PostStateMachineEvent("default");
                        foreach (IconIndex icon1 in icons)
                        {
                            Evtero.Entities.Entity entity = reelEngine.CreateStickyWildIconEntity(icon1.Reel, icon1.Line, icon1.DrawableIndex);
                            if (entity != null)
                                reelEngine.StartAnimation(entity, string.Empty);
                        }
                    }),
                new EmptyIntervalAction(beanstalkAnimDuration),
                new FuncIntervalAction(() =>
                {
                    if (stoppedEntity != null)
                        reelEngine.StopAnimation(stoppedEntity, string.Empty);
                    sound?.Stop();
                }));
        }

        /// <summary>
        /// Yields two actions per target icon: show bean i, then move it along a quadratic Bézier
        /// from the trigger icon's center to the target's center. The control point takes the
        /// midpoint X and Y 0, so a flight from x 100 to x 500 bends through (300, 0). All yielded
        /// actions run inside one ParallelInterval, so the show and move steps start together.
        /// </summary>
        private IEnumerable<AbstractIntervalAction> GetFlyAnimation(IconIndex icon, List<IconIndex> icons, ReelEngine reelEngine, int duration)
        {
            for (int i = 0; i < icons.Count; i++)
            {
                Vector2D v1 = reelEngine.GetIconMiddlePosition(icon);
                Vector2D v2 = reelEngine.GetIconMiddlePosition(icons[i]);
                Vector2D middle = new Vector2D(0.5f * (v1.X + v2.X), 0f);

                Evtero.Scene.V3.ControlNode bean = _beans[i];
                yield return new FuncIntervalAction(() => bean.PostStateMachineEvent("show"));
                yield return new QuadraticBezierMoveActionV3(bean, duration, v1, middle, v2);
            }
        }

        public AbstractIntervalAction ShowReSpinInfo()
        {
            // The fade is visible only while the info node plays its show state and waits for it
            // to finish.
            return new SequenceInterval(
                new FuncIntervalAction(() => _fade.Visible = true),
                _info.PostStateMachineEventAndWait("show"),
                new FuncIntervalAction(() => _fade.Visible = false));
        }

        public AbstractIntervalAction RestoreBgSound(GameEnvironment gameEnvironment, bool isRegular)
        {
            // A regular game loops the start-spin sound again; otherwise the free-spin background
            // node is sent show.
            return isRegular
                       ? ActionPlans.Sounds.PlayLooping(gameEnvironment.RegularSpinSoundModel.GetStartSpinSound())
                       : new FuncIntervalAction(() => _fsBg.PostStateMachineEvent("show"));
        }

        public AbstractIntervalAction BeanstalkAnimation(List<IconIndex> icons, ReelEngine reelEngine)
        {
            return new FuncIntervalAction(() =>
            {
                Index drawIdx = reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
                foreach (IconIndex icon in icons)
                {
                    // A sticky wild that already exists only receives the new drawable id. A
                    // missing one is created with that id, and either case gets its animation
                    // started.
                    Evtero.Entities.Entity entity = reelEngine.GetStickyIconEntity(icon.Reel, icon.Line);
                    if (entity != null)
                    {
                        entity.Set(drawIdx, icon.DrawableIndex);
                    }
                    else
                    {
                        entity = reelEngine.CreateStickyWildIconEntity(icon.Reel, icon.Line, icon.DrawableIndex);
                    }
                    if (entity != null)
                        reelEngine.StartAnimation(entity, string.Empty);
                    // Stop then play is posted for every icon, so the growing sound node restarts
                    // once per icon in the list.
                    _growing.PostStateMachineEvent("stop");
                    _growing.PostStateMachineEvent("play");
                }
            });
        }

        public AbstractIntervalAction ApplyWilds(ReelEngine reelEngine)
        {
            return new FuncIntervalAction(() =>
            {
                reelEngine.StopAllAnimations();
                Index drawIdx = reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
                Index reelIdx = reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.ReelIndex);
                Index lineIdx = reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.LineIndex);
                // For each sticky wild, the stopped entity in the same cell becomes RespinAnimId,
                // and the sticky drawable is shifted by RespinStaticOffset. For example, id 20
                // with offset 10 becomes 30.
                foreach (Evtero.Entities.Entity entity in reelEngine.GetStickyEntities(reelEngine.EntitiesEngine).Array)
                {
                    int drawableIndex = entity.Get<int>(drawIdx);
                    int reelIndex = entity.Get<int>(reelIdx);
                    int lineIndex = entity.Get<int>(lineIdx);

                    Evtero.Entities.Entity stoppedEntity = reelEngine.GetStopedEntity(reelIndex, lineIndex);
                    if (stoppedEntity != null)
                        stoppedEntity.Set(drawIdx, _parameters.RespinAnimId);

                    entity.Set(drawIdx, drawableIndex + _parameters.RespinStaticOffset);
                }
                _growing.PostStateMachineEvent("stop");
            });
        }

        public void ClearWilds(ReelEngine reelEngine)
        {
            Index drawIdx = reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
            Index reelIdx = reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.ReelIndex);
            Index lineIdx = reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.LineIndex);
            foreach (Evtero.Entities.Entity entity in reelEngine.GetStickyEntities(reelEngine.EntitiesEngine).Array)
            {
                int drawableIndex = entity.Get<int>(drawIdx);
                int reelIndex = entity.Get<int>(reelIdx);
                int lineIndex = entity.Get<int>(lineIdx);

                // After ApplyWilds turned 20 into 30 with offset 10, the stopped entity gets 20
                // back. The sticky entity is then unregistered whether or not a stopped entity
                // exists in that cell.
                reelEngine.GetStopedEntity(reelIndex, lineIndex)?.Set(drawIdx, drawableIndex - _parameters.RespinStaticOffset);
                entity.Unregister();
            }
        }
    }
}
