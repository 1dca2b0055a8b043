/*
 * Holds a symbol's id, its reel and line numbers, and its Entity.
 */
using Evtero;
using Evtero.Entities;
using Evtero.Graphics.Primitives;

namespace ZALVETIA.Machines.Slot.Slot.Slot88
{
  class IconData
  {
    public int Id;
    public int Reel;
    public int Line;
    public Entity Entity;
  }
}
