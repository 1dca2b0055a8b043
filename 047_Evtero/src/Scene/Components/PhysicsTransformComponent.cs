/*
 * Base for physics components, holding the transform model they read or write; it is set once in
 * the constructor.
 */
namespace Evtero.Scene.Components
{
    using Evtero.Models;

    public class PhysicsTransformComponent
    {
        public readonly TransformModel TransformModel;

        public PhysicsTransformComponent(TransformModel transformModel)
        {
            TransformModel = transformModel;
        }
    }
}
