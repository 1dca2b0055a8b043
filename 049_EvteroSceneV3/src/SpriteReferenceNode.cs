/*
 * Renders a SpriteFrameSheet that is assigned from code rather than loaded by name. The sheet is
 * held through a Reference wrapper. Setting the property re-assigns that reference and hands the
 * same sheet to the renderer. The reference is disposed before the base on disposal.
 */
using Evtero.Renderers;
using Evtero.Sprite;
using Evtero.Utils;

namespace Evtero.Scene.V3
{
    public class SpriteReferenceNode : SpriteRendererNode
    {
        private readonly Reference<SpriteFrameSheet> _reference;

        public SpriteReferenceNode(Game game)
            : base(game, new SpriteRenderer())
        {
            _reference = new Reference<SpriteFrameSheet>();
        }

        public SpriteFrameSheet SpriteFrameSheetReference
        {
            get => _reference.Value;
            set
            {
                // The reference is updated first, so the getter and the renderer end up holding
                // the same sheet.
                _reference.ReAssign(value);
                NormalSpriteRenderer.SpriteFrameSheet = value;
            }
        }

        public SpriteRenderer NormalSpriteRenderer
        {
            get => (SpriteRenderer)SpriteRenderer;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing == true)
                _reference.Dispose();

            base.Dispose(disposing);
        }
    }
}
