/*
 * Draws the visible components of a component collection into the renderer's RenderTarget, using
 * the blend state, projection and effect held by a shared RenderStatesComponent. In EveryFrame
 * mode it clears every frame. In other modes it clears only on the first render after construction
 * or after ClearMode is set, tracked by the ClearFrame flag.
 */
using System;
using Evtero.Components;
using Evtero.Graphics;
using Evtero.Graphics.States;
using Evtero.Renderers;
using Evtero.Scene.Components;

namespace Evtero.Renderers
{
    public class DrawableCollectionRenderer<T> : RenderTargetRenderer where T : GameComponent
    {
        private readonly RenderStatesComponent _renderStates;
        private readonly GameComponentCollection<T> _drawableCollection;
        private ClearMode _clearMode;

        public Color ClearColor;
        public ClearPlane ClearPlane;
        public bool ClearFrame;

        public DrawableCollectionRenderer(
            RenderSupport renderSupport,
            RenderStatesComponent renderStates,
            GameComponentCollection<T> drawableCollection) : base(renderSupport)
        {
            ClearFrame = true;
            ClearColor = Color.Transparent;
            ClearPlane = ClearPlane.Color;
            _renderStates = renderStates;
            _drawableCollection = drawableCollection;
            // Overwrites whatever projection the shared states object held with the default one.
            renderStates.ProjectionState = renderSupport.DefaultProjectionState;
        }

        public ClearMode ClearMode
        {
            get => _clearMode;
            set
            {
                _clearMode = value;
                // Setting any mode, even the current one, forces one clear on the next render.
                ClearFrame = true;
            }
        }

        public Rectangle CoordinateSystem
        {
            set => CoordinateSystemF = Rectangle.ToRectangleF(in value);
            get
            {
                return RectangleF.ToRectangle(in _renderStates.ProjectionState.Description.Planes);
            }
        }

        public RectangleF CoordinateSystemF
        {
            get => _renderStates.ProjectionState.Description.Planes;
            set
            {
                // A new ProjectionState is built only when the planes change, so setting the same
                // rectangle again keeps the existing one.
                if (!_renderStates.ProjectionState.Description.Planes.Equals(value))
                {
                    _renderStates.ProjectionState =
                        new ProjectionState(ProjectionDescription.Orthogonal(value));
                }
            }
        }

        protected override void DoRender(RenderContext renderContext)
        {
            renderContext.DeviceContext.SetRenderTarget(RenderTarget);
            if (_clearMode == ClearMode.EveryFrame || ClearFrame)
            {
                renderContext.DeviceContext.Clear(ClearPlane, ClearColor);
                // Reset so that modes other than EveryFrame keep drawing over the previous
                // contents.
                ClearFrame = false;
            }

            renderContext.BatchStateManager.Begin();
            renderContext.BatchStateManager.PushStates(
                _renderStates._blendState,
                RenderSupport.SamplerStatesManager.LinearClamp,
                RasterizerContext,
                RenderSupport.DepthStencilStatesManager.Disabled,
                _renderStates._projectionState,
                _renderStates._effect);

            // Only the first Count entries of the backing array are drawn, in array order.
            ref Components.Components<T> components = ref _drawableCollection.VisibleComponents;
            var array = components.Collection;
            for (var i = 0; i < components.Count; i++)
            {
                array[i].Draw(renderContext);
            }

            renderContext.BatchStateManager.End();
            renderContext.DeviceContext.SetRenderTarget(null);
        }
    }
}
