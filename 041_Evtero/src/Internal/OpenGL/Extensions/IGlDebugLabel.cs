namespace Evtero.Internal.OpenGL.Extensions
{
    /// <summary>
    /// An interface to support <b>GL_EXT_debug_label</b>.
    /// </summary>
    public interface IGlDebugLabel
    {
        /// <summary>
        /// Label an object for debugging purposes.
        /// </summary>
        /// <param name="type">The object type.</param>
        /// <param name="id">The object ID.</param>
        /// <param name="label">The label object.</param>
        void SetObjectLabel(
            int type,
            int id,
            string label);
        /// <summary>
        /// Get the object label for the id specified.
        /// </summary>
        /// <param name="type">The object type.</param>
        /// <param name="id">The object ID.</param>
        /// <returns>The label of the object.</returns>
        string GetObjectlabel(int type, int id);
    }
}
