/*
 * Moves the attached transform model to the element's position on each rectangle change;
 * TransformModel must be set.
 */
using Evtero.Graphics;
using Evtero.Models;

namespace Evtero.Layouts
{
    public abstract class TransformLayoutElement : LayoutElement
    {
        public TransformModel TransformModel;

        protected override void OnElementRectChanged() => TransformModel.Position = Position;
    }
}
