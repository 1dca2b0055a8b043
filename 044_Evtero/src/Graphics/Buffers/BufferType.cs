using System;

namespace Evtero.Graphics.Buffers
{
    public enum BufferType
    {
        Index,

        Vertex
    }
}
