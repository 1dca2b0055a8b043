/*
 * Creates programs from an int type and ulong defines, using creators registered for each type.
 */
using System;

namespace Evtero.Graphics
{
    public interface IProgramFactory
    {
        AbstractProgram CreateProgram(IGraphicsDevice device, int type, ulong defines);
        void RegisterProgram(int type, Func<IGraphicsDevice, ulong, AbstractProgram> creator);
    }
}
