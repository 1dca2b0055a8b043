/*
 * Creates and animates sticky icon entities. Load stores the context, and the ReelEngine property
 * reads that context on every use, so Load must come before any other call. CreateStickyIcons
 * makes one sticky entity per position using the configured sticky icon id. StartStickyIcons
 * builds an action that creates those entities, plays their animation and the icon sound for the
 * length of the icon's default action, and then stops both. RemoveStickyIcons clears all sticky
 * entities from the entities engine.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.ReelEngineExtentions;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Entities;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot102
{
    internal class MoonlightSantaStickyIconAnimation
    {
        private readonly int _stickyIconId;
        private LoadContext _context;
        private ReelEngine ReelEngine { get { return _context.GameEnvironment.ReelEngine; } }
        
        public MoonlightSantaStickyIconAnimation(int stickyIconId)
        {
            _stickyIconId = stickyIconId;
        }
        
        public void Load(LoadContext context)
        {
            _context = context;
        }
        
        public List<Entity> CreateStickyIcons(IEnumerable<IconIndex> icons)
        {
            // Positions for which no entity is created are filtered out, so the returned list can
            // be shorter than the input.
            return icons
                .Select(icon => ReelEngine.CreateStickyWildIconEntity(icon.Reel, icon.Line, _stickyIconId))
                .Where(entity => entity != null)
                .ToList();
        }
        
        public AbstractIntervalAction StartStickyIcons(List<IconIndex> icons)
        {
            List<Entity> entites = null;
            // The duration and the sound are read when the action is built, but the entities are
            // created only when the first step runs. The list is therefore shared between the
            // first and last steps through the captured local above.
            var duration = ReelEngine.IconModel.Icon(_stickyIconId).GetActions()[string.Empty].DurationInMilliseconds;
            var sound = ReelEngine.IconModel.GetIconSound(_stickyIconId);
            return new SequenceInterval(new List<AbstractIntervalAction>()
            {
                new FuncIntervalAction(() =>
                {
                    entites = CreateStickyIcons(icons);
                    foreach (var entity in entites)
                    {
                        ReelEngine.StartAnimation(entity, string.Empty);
                    }
                    sound.Play();
                }),
                new EmptyIntervalAction(duration),
                new FuncIntervalAction(() =>
                {
                    sound.Stop();
                    foreach (var entity in entites)
                    {
                        ReelEngine.StopAnimation(entity, string.Empty);
                    }
                })
            });
        }

        public void RemoveStickyIcons()
        {
            ReelEngine.EntitiesEngine.RemoveAllStickyIconEntities();
        }
    }
}
