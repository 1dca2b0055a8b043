/*
 * Keeps a long icon from showing twice while one of its cells animates. Load maps each long icon
 * id to its greatest length from the slot params, and Initialize hooks the reel engine's animation
 * start and stop events. On start, the animated entity's cell is found and its part number gives
 * the icon's top cell. The other stopped entities holding that icon's matching parts are hidden
 * and recorded under the animated entity. On stop they are shown again, and Deinitialize unhooks
 * the events and forgets the record.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero.Entities;
using ReelsEngine;
using ZALVETIA.Machines.Slot.EnvironmentComponents;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// A long icon (one symbol over several cells of a reel, each cell showing its part: icon * 100 + part, from
    /// the top) plays its animation whole from the cell it starts on: while it plays, the still parts of that icon
    /// in the other cells are hidden, and shown again when it stops.
    /// </summary>
    public class HideLongStaticsComponent : EnvironmentComponent
    {
        /// <summary>
        /// A cell's icon id is the long icon id times 100 plus its 1-based part counted from the
        /// top, so 503 is part 3 of icon 5.
        /// </summary>
        private const int PartsBase = 100;

        /// <summary>
        /// Maps an animated entity to the parts it hid; an existing entry also stops a repeated
        /// start event from hiding parts again.
        /// </summary>
        private readonly Dictionary<Entity, List<Entity>> _hidden = new Dictionary<Entity, List<Entity>>();
        private ReelEngine _reelEngine;
        private Dictionary<int, int> _lengths;

        public override void Load(LoadContext context)
        {
            base.Load(context);
            // Several entries for one icon index collapse to the greatest length among them.
            _lengths = context.SlotParams.LongIcons.GroupBy(icon => icon.IconIndex)
                .ToDictionary(group => group.Key, group => group.Max(icon => icon.Length));
        }

        public override void Initialize()
        {
            base.Initialize();
            _reelEngine = LoadContext.ReelsGame.ReelEngine;
            _reelEngine.AnimationStarted += OnAnimationStarted;
            _reelEngine.AnimationStopped += OnAnimationStopped;
        }

        public override void Deinitialize()
        {
            if (_reelEngine != null)
            {
                _reelEngine.AnimationStarted -= OnAnimationStarted;
                _reelEngine.AnimationStopped -= OnAnimationStopped;
                _reelEngine = null;
            }
            _hidden.Clear();
            base.Deinitialize();
        }

        private void OnAnimationStarted(Entity entity)
        {
            if (_hidden.ContainsKey(entity) || !TryFindCell(entity, out var reel, out var line))
            {
                return;
            }
            var icon = _reelEngine.GetStopedIconIndex(reel, line);
            // Ids below 100 are plain icons, and ids whose long icon has no length entry are left
            // alone.
            if (icon < PartsBase || !_lengths.TryGetValue(icon / PartsBase, out var length))
            {
                return;
            }
            var top = line - (icon % PartsBase - 1);
            var statics = new List<Entity>();
            for (var part = 0; part < length; part++)
            {
                var other = _reelEngine.GetStopedEntity(reel, top + part);
                // Only cells still showing the expected part of the same icon are hidden; the
                // animated entity itself and lines above the reel's top are skipped.
                if (top + part >= 0 && other != null && other != entity
                    && _reelEngine.GetStopedIconIndex(reel, top + part) == (icon / PartsBase) * PartsBase + part + 1)
                {
                    _reelEngine.SetVisible(other, false);
                    statics.Add(other);
                }
            }
            _hidden[entity] = statics;
        }

        private void OnAnimationStopped(Entity entity)
        {
            if (!_hidden.TryGetValue(entity, out var statics))
            {
                return;
            }
            // The entry is removed before the parts are shown, so a later start on the same entity
            // records its parts afresh.
            _hidden.Remove(entity);
            foreach (var other in statics)
            {
                _reelEngine.SetVisible(other, true);
            }
        }

        /// <summary>
        /// Searches every stopped cell, reel by reel, and returns the first one holding the entity;
        /// otherwise it sets both outputs to -1 and returns false.
        /// </summary>
        private bool TryFindCell(Entity entity, out int reel, out int line)
        {
            var config = MachineEnvironment.ReelConfig;
            for (reel = 0; reel < config.ReelCount; reel++)
            {
                for (line = 0; line < config.LineCount; line++)
                {
                    if (_reelEngine.GetStopedEntity(reel, line) == entity)
                    {
                        return true;
                    }
                }
            }
            reel = line = -1;
            return false;
        }
    }
}
