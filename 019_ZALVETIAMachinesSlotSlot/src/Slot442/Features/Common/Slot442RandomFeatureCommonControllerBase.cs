/*
 * Shared base for random-feature controllers that swap icons on the active reel engine and place
 * overlays in a sticky holder node. Scene lookups are deferred through Lazy, so the scene must be
 * available on first use rather than at construction. Replacement actions change both the drawn
 * entity and the spin response's ViewReels, which keeps the shown icons and the response data in
 * step. Derived classes supply PlayFeatureAsync and may override SoundControlNodeId.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot442.Features.Common
{
    using global::ReelsEngine.V2ToV3Migration;
    using Actions;
    using ZALVETIA.Machines.Core;
    using ZALVETIA.Machines.Core.BaseGame;
    using ZALVETIA.Machines.Core.ReelNetAPI;
    using ZALVETIA.Machines.Core.Sounds;
    using ZALVETIA.Machines.Shared;
    using ZALVETIA.Machines.Shared.Slot.MultiEngine;
    using ZALVETIA.Machines.Shared.Slot.ReelEngineInfra;
    using ZALVETIA.Machines.Slot.Scene;
    using global::ReelsEngine.Components;
    using Evtero;
    using Evtero.Actions;
    using Evtero.Actions.Interval;
    using Evtero.Entities;
    using Evtero.Ext;
    using Evtero.Scene.V3;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    public abstract class Slot442RandomFeatureCommonControllerBase
    {
        private const string StickyHolderId = "sticky_holder_0";

        protected readonly IResponseProvider<SpinResponse> SpinResponseProvider;
        protected readonly Lazy<ContainerNode> StickyHolder;
        /// <summary>
        /// Read by ReplaceAllIconsOnReelsAction, where each entry maps a reel position to the
        /// entity whose icon is swapped.
        /// </summary>
        protected Dictionary<IconIndex, Entity> TargetEntitiesDict;
        protected readonly Lazy<SoundPlayerNode> FeatureSoundNode;

        private readonly IMultiReelEngine _multiReelEngine;

        protected virtual string SoundControlNodeId => string.Empty;

        protected Slot442RandomFeatureCommonControllerBase(IMultiReelEngine multiReelEngine, ISlotSceneProvider slotSceneProvider, IResponseProvider<SpinResponse> spinResponseProvider)
        {
            _multiReelEngine = multiReelEngine;
            SpinResponseProvider = spinResponseProvider;
            StickyHolder = new Lazy<ContainerNode>(() => slotSceneProvider.SlotScene.FindById<ContainerNode>(StickyHolderId));
            TargetEntitiesDict = new Dictionary<IconIndex, Entity>();
            // The lambda reads the virtual SoundControlNodeId only on the first access to Value,
            // so the derived override is used; the base default is an empty id.
            FeatureSoundNode = new Lazy<SoundPlayerNode>(() => slotSceneProvider.SoundScene.FindById<ControlNode>(SoundControlNodeId).ExtractSound());
        }

        /// <summary>
        /// Builds one replacement for each entry as the dictionary stands when this is called;
        /// entries added later are not included, and an empty dictionary gives an empty parallel
        /// action.
        /// </summary>
        protected AbstractIntervalAction ReplaceAllIconsOnReelsAction(int replaceWithIconId)
        {
            var performActions = new List<AbstractIntervalAction>();
            foreach (var kvp in TargetEntitiesDict)
            {
                performActions.Add(ReplaceIconOnReelAction(kvp.Key, kvp.Value, replaceWithIconId));
            }

            return new ParallelInterval(performActions);
        }

        protected AbstractIntervalAction ReplaceIconOnReelAction(IconIndex iconIndex, Entity entity, int replaceWithIconId)
        {
            return new ParallelInterval(
                new FuncIntervalAction(() =>
                {
                    // The drawable component index is looked up when the action runs, from
                    // whichever engine is active at that moment.
                    entity.Set(GetReelEngine().EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex), replaceWithIconId);
                }),
                new FuncIntervalAction(() => { ChangeSpinResponseViewReelsIconData(iconIndex, replaceWithIconId); }));
        }

        protected Vector2D GetIconTopLeftPosition(IconIndex iconIndex)
        {
            return GetReelEngine().GetIconTopLeftPosition(iconIndex.AsPoint());
        }

        protected FuncIntervalAction ClearHolder()
        {
            return new FuncIntervalAction(() =>
            {
                StickyHolder.Value.RemoveAllChildren();
            });
        }

        protected IReelEngine GetReelEngine()
        {
            // Uses the first engine flagged Active; LINQ First throws InvalidOperationException
            // when no engine is active.
            return _multiReelEngine.ReelEngines.First(x => x.Active);
        }

        private void ChangeSpinResponseViewReelsIconData(IconIndex iconIndex, int replaceWithIconId)
        {
            SpinResponseProvider.Current.ViewReels[iconIndex.Reel][iconIndex.Line] = replaceWithIconId;
        }

        public abstract Task PlayFeatureAsync(CancellationToken token);
    }
}
