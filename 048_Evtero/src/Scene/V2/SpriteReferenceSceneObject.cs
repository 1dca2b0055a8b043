/*
 * Sprite scene object whose frame sheet is set from code rather than loaded by name. The setter
 * stores the sheet in a Reference holder and also gives it to the SpriteRenderer created in the
 * constructor. Disposing the object disposes that holder before the base cleanup runs.
 */
using Evtero.Renderers;
using Evtero.Sprite;
using Evtero.Utils;

namespace Evtero.Scene.V2
{
    public class SpriteReferenceSceneObject : SpriteRendererSceneObject
    {
        private readonly Reference<SpriteFrameSheet> _reference;

        public SpriteReferenceSceneObject(Game game)
            : base(game, new SpriteRenderer())
        {
            this._reference = new Reference<SpriteFrameSheet>();
        }

        public SpriteFrameSheet SpriteFrameSheetReference
        {
            get => this._reference.Value;
            set
            {
                this._reference.ReAssign(value);
                this.NormalSpriteRenderer.SpriteFrameSheet = value;
            }
        }

        public SpriteRenderer NormalSpriteRenderer => (SpriteRenderer) this.SpriteRenderer;

        protected override void Dispose(bool disposing)
        {
            // The holder is disposed only on an explicit Dispose call, when disposing is true.
            if(disposing)
                this._reference.Dispose();

            base.Dispose(disposing);
        }
    }
}
