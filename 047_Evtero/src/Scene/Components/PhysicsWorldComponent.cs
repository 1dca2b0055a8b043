/*
 * Owns a physics World and drives it from the game loop. Update advances the world by the elapsed
 * frame time multiplied by TimeScale, then runs the optional updater. SetWorldUpdater registers
 * the updater for contact and destruction callbacks, and SetDebugComponent registers the draw
 * listener. DebugDraw sets the listener's matrix and position from this component's world
 * transform before asking the world to draw. Dispose disposes the world.
 */
namespace Evtero.Scene.Components
{    
    using System;

    using Evtero.Models;
    
    using Evtero.Physics.Dynamics;
    using Evtero.Graphics;
    using Evtero.Physics;

    public class PhysicsWorldComponent : PhysicsTransformComponent, IDisposable
    {
        PhysicsDefaultDrawListener _drawListener;
        PhysicsWorldUpdater _worldUpdater;

        public readonly World World;
        public readonly PhysicsWorldScale WorldScale;
        
        /// <summary>
        /// Both iteration counts are passed to every Step.
        /// </summary>
        public int VelocityIterations = 8;
        public int PositionIterations = 3;

        /// <summary>
        /// Zero or negative pauses both stepping and the updater; e.g. 0.5 with a 16 ms frame steps
        /// 8 ms.
        /// </summary>
        public float TimeScale = 1.0f;

        public PhysicsWorldComponent(TransformModel transformModel, World world) : base (transformModel)
        {
            World = world;
            WorldScale = new PhysicsWorldScale();
        }

        public void SetDebugComponent(PhysicsDefaultDrawListener drawListener)
        {
            _drawListener = drawListener;
            World.SetDebugDraw(_drawListener);
        }

        public void SetWorldUpdater(PhysicsWorldUpdater worldUpdater)
        {
            _worldUpdater = worldUpdater;

            // The same object receives both contact and destruction callbacks.
            World.SetContactListener(_worldUpdater);
            World.SetDestructionListener(_worldUpdater);
        }

        public void Update(GameTime time)
        {
            if(TimeScale > 0.0f)
            {
                World.Step((float)(time.ElapsedTime.TotalSeconds * TimeScale), VelocityIterations, PositionIterations);

                if(_worldUpdater != null)
                {
                    // Runs after Step, so it sees the post-step state.
                    _worldUpdater.Update(time);
                }
            }
        }

        public void DebugDraw(RenderContext renderContext)
        {
            if(_drawListener != null)
            {
                //Матрица скейла для правильного отображения вершин полигонов и проч...
                Matrix2D.Scale(ref TransformModel.WorldTransform.Transform, ref WorldScale.Scale, out _drawListener.Matrix);
                // Begin must come before DrawDebugData, because the listener's draw calls write
                // into the batch it obtains.
                _drawListener.Position = TransformModel.WorldTransform.Position;
                _drawListener.Begin(renderContext);
                World.DrawDebugData();
            }
        }

        public void Dispose()
        {
            World.Dispose();
        }

    }
}
