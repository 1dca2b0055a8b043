/*
 * Exposes one read-write contrast scale for a contrast effect.
 */
using System;

namespace Evtero.Graphics.Effects
{
    public interface IContrast
    {
        Single ContrastScale { get; set; }
    }
}
