/*
 * Base for element layout strategies: one method reduces per-element size requirements to what a
 * whole group needs, the other places every element in a given area; derived classes pass a type
 * number to the base item.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Layouts.Elements
{
    public abstract class AbstractStrategy : AbstractItem
    {
        public abstract void CalculateOverallElementInfo(in Size maxSize, in Rectangle padding,in  Size spacing, IReadOnlyList<ElementInfo> elementInfos, out ElementInfo result);
        public abstract void CalculateElements(in StrategyParameters parameters, in ElementInfo elementInfo, IReadOnlyList<ElementInfo> elementInfos, Element[] elements);

        protected AbstractStrategy(Int32 intType) : base(intType)
        {
            
        }
    }
}
