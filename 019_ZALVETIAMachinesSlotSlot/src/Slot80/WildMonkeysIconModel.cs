/*
 * Prepares animated icon nodes for this slot on top of the default icon model. After the base
 * model is built, the "icon_gold" node is wrapped in a ReferenceModelNode and registered as static
 * icon 99. Two copies of each transform-to-wild icon are each wrapped in a new ControlNode whose
 * actions are collapsed to the default state. Finally the surprise icons get their "anim" and
 * "feature" actions merged. Icon returns those wrappers for animated transform-to-wild indexes and
 * defers to the base model for every other request.
 */
using System;
using System.Collections.Generic;
using ReelsEngine;
using ReelsEngine.Components;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.BaseGame;

namespace ZALVETIA.Machines.Slot.Slot.Slot80
{
    class WildMonkeysIconModel : DefaultIconModel
    {
        private readonly string[] _animationNames;
        private const int COPY_COUNT = 2;
        /// <summary>
        /// Maps a transform-to-wild icon index to its copies, keyed by copy number 0 or 1; a copy
        /// has no entry when its scene node was not found.
        /// </summary>
        private Dictionary<int, Dictionary<int, ControlNode>> _lowToWildIcons;

        public WildMonkeysIconModel(AbstractNode icons, GameComponent soundsScene, IIconNameConvention nameConvention,
            List<IconDescr> longIcons, params string[] animationNames) : base(icons, soundsScene, nameConvention, longIcons, animationNames)
        {
            // Stored before CollectActionsForHiIcons runs, because that method reads the first
            // animation name from this field.
            _animationNames = animationNames;
            CreateGoldIcon(99, icons, "icon_gold");
            CreateLowWildsIocns(icons, animationNames);
            CollectActionsForHiIcons();
        }

        private void CollectActionsForHiIcons()
        {
            foreach (var index in WildMonkeysConstants.SURPRISE_ICONS_INDEXES)
            {
                var hiIconIndex = index - 8; //skip 8 first low icons
                // CollectActions runs first and clears every action on the icon, so
                // CollectFeatureActions has to come after it for the merged "feature" entry to
                // survive.
                CollectActions(animIcons[hiIconIndex] as ControlNode, "anim", _animationNames[0]);
                CollectFeatureActions(animIcons[hiIconIndex] as ControlNode);
            }
        }

        private void CollectFeatureActions(ControlNode icon)
        {
            // Removing before adding replaces an existing "feature" entry instead of adding the
            // key a second time.
            var action = icon.CollectParallelAction("feature");
            icon.Actions.Remove("feature");
            icon.Actions.Add("feature", action);
        }

        /// <summary>
        /// Merges the parallel action collected for animName into one action and clears all other
        /// actions. It then stores that action under newAnimName and a RepeatInterval of it under
        /// "repeated", so each call leaves exactly those two entries.
        /// </summary>
        protected void CollectActions(ControlNode icon, string animName, string newAnimName)
        {
            var action = icon.CollectParallelAction(animName);
            icon.Actions.Clear();
            icon.Actions.Add(newAnimName, action);
            icon.Actions["repeated"] = new RepeatInterval(action, 0);
        }
        
        private void CreateLowWildsIocns(AbstractNode icons, string[] animationNames)
        {
            var iconsWithWild = WildMonkeysConstants.TRANSFORM_TO_WILD_ICONS_INDEXES;
            _lowToWildIcons = new Dictionary<int, Dictionary<int, ControlNode>>(iconsWithWild.Count);
            foreach (var iconNum in iconsWithWild)
            {
                _lowToWildIcons[iconNum] = new Dictionary<int, ControlNode>();
                for (int i = 0; i < COPY_COUNT; i++)
                {
                    // Scene ids use a one-based icon number plus the copy number; for example,
                    // icon index 0 looks up "anim_1_0" and "anim_1_1".
                    var baseIcon = icons.FindById<AbstractNode>(string.Format("anim_{0}_{1}", iconNum + 1, i));
                    if (baseIcon != null)
                    {
                        var parentNode = new ControlNode(baseIcon.Game, 0); 

                        // The node is swapped for a wrapper in four steps: detach it from its
                        // parent, nest it in the wrapper, attach the wrapper to the same parent,
                        // then copy DrawOrder so the wrapper sorts where the node did.
                        var oldParentOfChild = baseIcon.Parent as RenderStatesNode;
                        oldParentOfChild.RemoveChild(baseIcon);
                        
                        parentNode.AddChild(baseIcon);
                        oldParentOfChild.AddChild(parentNode);
                        
                        parentNode.DrawOrder = baseIcon.DrawOrder;
                        
                        foreach (var name in animationNames)
                        {
                            // Each call clears the wrapper's actions, so after this loop only the
                            // action collected for the last animation name remains, under the
                            // default state name.
                            CollectActions(parentNode, name, ReelEngineNames.DefaultStateName);
                        }

                        _lowToWildIcons[iconNum].Add(i, parentNode);
                    }
                }
            }
        }

        private void CreateGoldIcon(int index, AbstractNode icons, string iconName)
        {
            var icon = icons.FindById<ControlNode>(iconName);
            if (icon != null)
            {
                // Uses the same wrap-and-reparent steps as the low icons, but with a
                // ReferenceModelNode, and registers the wrapper in staticIcons under index. If the
                // scene has no node named iconName, nothing is registered.
                var parentNode = new ReferenceModelNode(icon.Game, 0);

                var oldParentOfChild = icon.Parent as RenderStatesNode;
                oldParentOfChild.RemoveChild(icon);

                parentNode.AddChild(icon); 
                oldParentOfChild.AddChild(parentNode);

                parentNode.DrawOrder = icon.DrawOrder;
                staticIcons.Add(index, parentNode);
            }
        }

        public override GameComponent Icon(int iconIndex, bool animated, int reelIndex = 0)
        {
            // Only animated requests for transform-to-wild indexes are redirected, and the copy
            // alternates by reel parity: reel 3 gets copy 3 % 2 = 1 and reel 4 gets copy 0. Both
            // copies must exist for any index requested this way, since the inner lookup needs the
            // key.
            if (animated && WildMonkeysConstants.TRANSFORM_TO_WILD_ICONS_INDEXES.Contains(iconIndex))
            {
                return _lowToWildIcons[iconIndex][reelIndex%COPY_COUNT];
            }
            return base.Icon(iconIndex, animated, reelIndex);
        }
    }
}
