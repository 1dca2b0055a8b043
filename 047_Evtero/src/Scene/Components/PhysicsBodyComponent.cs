/*
 * Copies a physics body's position and rotation into the scene transform model, converting through
 * the shared world scale. Update only reads the body, so it belongs after the world has stepped.
 */
namespace Evtero.Scene.Components
{
    using Evtero.Physics.Dynamics;
    using Evtero.Models;
    
    public class PhysicsBodyComponent : PhysicsTransformComponent
    {   
        public Body Body;
        public PhysicsWorldScale WorldScale;

        public PhysicsBodyComponent(TransformModel transformModel, PhysicsWorldScale scale, Body body) : base(transformModel)
        {
            Body = body;                     
            WorldScale = scale;
        }

        public void Update()
        {
            // With no body, the transform is left unchanged.
            if(Body != null)
            {
                Vector2D pos;
                // Per-axis product, e.g. body position (2,3) with scale (10,-10) gives (20,-30);
                // AngleSign can flip the rotation direction.
                Vector2D.Multiply(ref Body.m_xf.P, ref WorldScale.Scale, out pos);

                TransformModel.Position = pos;
                TransformModel.AngleInRadians = Body.m_sweep.A * WorldScale.AngleSign;
            }
        }
    }
}
