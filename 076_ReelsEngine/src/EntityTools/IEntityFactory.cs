/*
 * Creates and initializes entities for reel cells, placed either at an explicit position or by
 * line number, or as a list built from a first-line shift.
 */
using System.Collections.Generic;
using Evtero.Entities;
using Evtero;
using Evtero.Components;
using Evtero.Actions;
using Evtero.Actions.Interval;

namespace ReelsEngine.EntityTools {
    public interface IEntityFactory {
        /// <summary>
        /// Only this overload defaults enumerationIndex to 0; the line-number overload requires it.
        /// </summary>
        Entity CreateAndInitialize(int reelIndex, int lineIndex, Vector2D position, int drawableIndex, uint enumerationIndex = 0);
        Entity CreateAndInitialize(int reelIndex, int lineIndex, int lineNumber, int drawableIndex, uint enumerationIndex);
        IList<Entity> CreateAndInitialize(int fistLineShift);
    }
}
