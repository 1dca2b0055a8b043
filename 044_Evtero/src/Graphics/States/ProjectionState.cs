/*
 * Builds a projection matrix once, in the constructor, from a ProjectionDescription and keeps
 * both. The mode selects the matrix builder, and the description's Transform is then combined with
 * the result.
 */
namespace Evtero.Graphics.States
{
    public class ProjectionState
    {
        // Not readonly: the scene nodes read its planes through ref locals (writing them would not
        // rebuild Projection).
        public ProjectionDescription Description;
        public Matrix4D Projection;
        /// <summary>
        /// Leaves Description and Projection at their default values.
        /// </summary>
        public ProjectionState()
        {
        }

        public ProjectionState(ProjectionDescription description)
        {
            Description = description;
            RectangleF rectangle = description.Planes;
            switch (description.Mode)
            {
                case ProjectionMode.Orthogonal:
                    // Y+Height is passed as bottom and Y as top, so Y grows downward. Planes (0,
                    // 0, 800, 600) gives left 0, right 800, bottom 600 and top 0.
                    Matrix4D.CreateOrthogonal(rectangle.X, rectangle.X + rectangle.Width, rectangle.Y + rectangle.Height, rectangle.Y, out Projection);
                    break;
                case ProjectionMode.Orthogonal3D:
                    Matrix4D.CreateOrthogonal(rectangle.X, rectangle.X + rectangle.Width, rectangle.Y + rectangle.Height, rectangle.Y, description.Near, description.Far, out Projection);
                    break;
                case ProjectionMode.Perspective:
                    Matrix4D.CreatePerspective(rectangle.X, rectangle.X + rectangle.Width, rectangle.Y + rectangle.Height, rectangle.Y, description.Near, description.Far, out Projection);
                    break;
                case ProjectionMode.PerspectiveFieldOfView:
                    Matrix4D.CreatePerspectiveFieldOfView(description.FieldOfView, description.Aspect, description.Near, description.Far, out Projection);
                    break;
            }
            // Transform is the first operand and the built projection the second. A mode not
            // handled above leaves Projection at its default before this step.
            Matrix4D.Multiply(ref description.Transform, ref Projection, out Projection);
        }
    }
}
