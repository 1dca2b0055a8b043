/*
 * Wraps a scene object as a cursor and ignores base offset updates.
 */
namespace Evtero.Scene.V2.Widgets
{
    public class SceneCursor : AbstractCursor<SceneObject>
    {
        public SceneCursor(SceneObject view) : base(view)
        {
        }

        public override void SetBaseOffset(int baseLine)
        {
        }
    }
}
