/*
 * Draws a list of anticipator components. Each one is moved to its stored position and updated
 * against this object's transform and color correction before it is drawn. The list starts empty,
 * nothing is drawn while it is null or empty, and entries without a component are skipped.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Graphics;
using Evtero.Scene.V2;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.ReferenceAnticipators
{
    class ReferenceAnticipatorsRenderObject : SceneObject, IReferenceAnticipatorsRender
    {
        public List<ReferenceAnticipator> Anticipators { get; private set; }

        public GameComponent GameComponent => this;

        public ReferenceAnticipatorsRenderObject(Game game) : base(game)
        {
            Anticipators = new List<ReferenceAnticipator>();
        }

        protected override void DrawSelf(RenderContext renderContext)
        {
            if (Anticipators == null || Anticipators.Count == 0)
                return;
            var hasComponentRequestedToInterruptBatch = false;
            foreach (var anticipator in Anticipators)
            {
                var gameComponent = anticipator.Anticipator;
                if (gameComponent is null)
                    continue;
                // Position is written before Update so that both the update and the draw use this
                // entry's placement.
                gameComponent.GetTransformModel().Position = anticipator.Position;
                gameComponent.Update(Game.GameTime, TransformModel, ColorCorrectionModel);
                gameComponent.Draw(renderContext);
                hasComponentRequestedToInterruptBatch |= gameComponent.IsInterruptBatch;
            }
        }
    }
}
