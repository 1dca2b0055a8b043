/*
 * An EventArgs subclass with no members of its own, so handlers learn only that the event
 * happened.
 */
using System;

namespace ZALVETIA.Machines
{
    public class BuyCoinsEventArgs : EventArgs
    {
        public BuyCoinsEventArgs()
        {
        }
    }
}
