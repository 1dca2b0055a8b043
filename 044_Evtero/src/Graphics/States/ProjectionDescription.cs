/*
 * Describes a projection as a mode plus the parameters that mode needs; ProjectionState turns it
 * into a matrix. Each factory sets only the fields its mode reads and leaves the rest at zero.
 * Every factory also sets Transform to identity, so the multiply in ProjectionState leaves the
 * built projection unchanged unless the caller replaces Transform.
 */
namespace Evtero.Graphics.States
{
    public struct ProjectionDescription
    {
        public ProjectionMode Mode;
        /// <summary>
        /// When ProjectionState builds the matrix, left is X, right is X+Width, top is Y and bottom
        /// is Y+Height.
        /// </summary>
        public RectangleF Planes;
        public float FieldOfView;
        public float Aspect;
        public float Near;
        public float Far;

        public Matrix4D Transform;

        public static ProjectionDescription Orthogonal(float x, float y, float width, float height)
        {
            return new ProjectionDescription() { Mode = ProjectionMode.Orthogonal, Planes = new RectangleF(x, y, width, height), Transform = Matrix4D.Identity };
        }

        public static ProjectionDescription Orthogonal(RectangleF coordinateSystem)
        {
            return new ProjectionDescription() { Mode = ProjectionMode.Orthogonal, Planes = coordinateSystem, Transform = Matrix4D.Identity };
        }

        /// <summary>
        /// Adding near and far switches the mode to Orthogonal3D; the four-argument form leaves
        /// Near and Far at zero.
        /// </summary>
        public static ProjectionDescription Orthogonal(float x, float y, float width, float height, float near, float far)
        {
            return new ProjectionDescription() { Mode = ProjectionMode.Orthogonal3D, Planes = new RectangleF(x, y, width, height), Near = near, Far = far, Transform = Matrix4D.Identity };
        }

        public static ProjectionDescription Perspective(float x, float y, float width, float height, float near, float far)
        {
            return new ProjectionDescription() { Mode = ProjectionMode.Perspective, Planes = new RectangleF(x, y, width, height), Near = near, Far = far, Transform = Matrix4D.Identity };
        }

        public static ProjectionDescription Perspective(RectangleF coordinateSystem, float near, float far)
        {
            return new ProjectionDescription() { Mode = ProjectionMode.Perspective, Planes = coordinateSystem, Near = near, Far = far, Transform = Matrix4D.Identity };
        }

        /// <summary>
        /// Planes stays empty here; only the field of view, aspect, near and far values are read.
        /// </summary>
        public static ProjectionDescription PerspectiveFieldOfView(float fieldOfView, float aspect, float near, float far)
        {
            return new ProjectionDescription() { Mode = ProjectionMode.PerspectiveFieldOfView, FieldOfView = fieldOfView, Aspect = aspect, Near = near, Far = far, Transform = Matrix4D.Identity };
        }
    }
}
