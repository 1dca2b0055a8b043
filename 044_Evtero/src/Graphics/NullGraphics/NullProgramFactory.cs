/*
 * Returns the same do-nothing program for every program type and ignores registrations; it casts
 * the device to NullGraphicsDevice, so any other device throws InvalidCastException.
 */
using System;

namespace Evtero.Graphics.NullGraphics
{
    public class NullProgramFactory : IProgramFactory
    {
        public AbstractProgram CreateProgram(IGraphicsDevice device, int type, ulong defines)
        {
            return new NullDefaultProgram((NullGraphicsDevice)device, defines);
        }

        public void RegisterProgram(int type, Func<IGraphicsDevice, ulong, AbstractProgram> creator)
        {
        }
    }
}
