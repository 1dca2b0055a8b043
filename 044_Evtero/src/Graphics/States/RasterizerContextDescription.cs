/*
 * Rasterizer inputs: a scissor rectangle and a viewport, each with its own enable flag.
 */
using System;

namespace Evtero.Graphics.States
{
    public struct RasterizerContextDescription
    {
        public Rectangle Scissor;

        public ViewPort ViewPort;

        public Boolean ViewPortEnable;

        public Boolean ScissorTestEnable;
    }
}
