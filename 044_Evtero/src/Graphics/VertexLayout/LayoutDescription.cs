/*
 * Compares arrays of vertex slot descriptions by value, so separately built but equal layouts
 * match, and defines the slot record itself: a stride, a step and its vertex elements.
 */
using System.Collections.Generic;

namespace Evtero.Graphics.VertexLayout
{
    public class SlotsDescriptionComparer : IEqualityComparer<SlotDescription[]>
    {
        public bool Equals(SlotDescription[] x, SlotDescription[] y)
        {
            // Order matters: slots and elements are compared position by position, and a null
            // array throws on Length.
            if (x.Length != y.Length)
                return false;

            for (int i = 0; i < x.Length; i++)
            {
                SlotDescription slot1 = x[i];
                SlotDescription slot2 = y[i];
                if (slot1.Stride != slot2.Stride || slot1.Elements.Length != slot2.Elements.Length
                    || slot1.Step != slot2.Step)
                    return false;

                VertexElement[] e1 = slot1.Elements;
                VertexElement[] e2 = slot2.Elements;
                for (int j = 0; j < e1.Length; j++)
                {
                    VertexElement element1 = e1[j];
                    VertexElement element2 = e2[j];
                    if (element1.Format != element2.Format || element1.Offset != element2.Offset ||
                        element1.Usage != element2.Usage)
                        return false;
                }
            }
            return true;
        }

        public int GetHashCode(SlotDescription[] obj)
        {
            // XOR of every field agrees with Equals but ignores order and cancels pairs: a slot
            // with stride 16 and step 16 adds 0, and two identical slots cancel each other to 0.
            int hash = 0;
            foreach (SlotDescription slotDescription in obj)
            {
                hash ^= slotDescription.Stride;
                hash ^= slotDescription.Step;
                foreach (VertexElement element in slotDescription.Elements)
                {
                    hash ^= element.Offset;
                    hash ^= (int)element.Format;
                    hash ^= (int)element.Usage;
                }
            }
            return hash;
        }
    }

    public struct SlotDescription
    {
        public readonly int Stride;
        public readonly int Step;
        /// <summary>
        /// The given array is stored as it is, so changing it afterwards changes the equality and
        /// hash of any slot array holding this slot.
        /// </summary>
        public readonly VertexElement[] Elements;

        public SlotDescription(int stride, int step, params VertexElement[] elements)
        {
            Stride = stride;
            Step = step;
            Elements = elements;
        }

        /// <summary>
        /// A slot read per vertex (step 0), the form the model builders use.
        /// </summary>
        public SlotDescription(int stride, VertexElement[] elements) : this(stride, 0, elements)
        {
        }
    }
}
