/*
 * Base for dance board controllers of one model type. It keeps the config, the map and the
 * characters for subclasses, which apply each model update in UpdateAsync. Dispose does nothing
 * here and is left for subclasses to override.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Components.BoardGame
{
    public abstract class DanceBoardControllerBase<TModel> : IDanceBoardController<TModel>, IDisposable
    {
        protected readonly IDanceBoardConfig Config;
        protected readonly IDanceBoardMapController Map;
        /// <summary>
        /// Read-only list of the board's characters; subclasses look characters up in it by id.
        /// </summary>
        protected readonly IReadOnlyList<IDanceBoardCharacterController> Characters;

        protected DanceBoardControllerBase(IDanceBoardConfig config, IDanceBoardMapController map, IReadOnlyList<IDanceBoardCharacterController> characters)
        {
            Config = config;
            Map = map;
            Characters = characters;
        }

        public abstract Task UpdateAsync(TModel model, CancellationToken token = default(CancellationToken));

        public virtual void Dispose()
        {
        }
    }
}
