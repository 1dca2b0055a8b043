/*
 * Holds shared constants for this slot, such as icon ids, animation timings, icon groups and
 * direction strings. Its static helpers scan reels for given icons and build stop and anticipation
 * actions. CreateActicipationAllEnginesSeriesAction creates one Slot122AnticipationParameter and
 * one list, and hands both to every active engine's builder, so all engines in a series share the
 * same anticipation grid.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Evtero;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Slot.Actions.Stop;

namespace ZALVETIA.Machines.Slot.SlotCommon.Slot122
{
    internal class Slot122Helper
    {
        public static readonly Vector2D StartBatScale = new Vector2D(0.6f, 0.6f);
        public static readonly Vector2D EndBatScale = Vector2D.One;

        public const int BaseSlotRerularVampireIconId = 3;
        public const int BaseSlotRerularLadyVampireIconId = 4;
        public const int BaseSlotFreeSpinVampireIconId = 28;
        public const int ColossalSlotRerularVampireIconId = 15;
        public const int ColossalSlotFreeSpinVampireIconId = 29;

        public const int BaseSlotScatterIconId = 1;
        public const int BaseSlotScatterRetriggerIconId = 26;
        public const int ColossalSlotScatterIconId = 13;
        public const int ColossalSlotScatterRetriggerIconId = 27;

        public const int ExpandedAnimationDuration = 1500;
        public const int TransformWaitDuration = 500;
        public const int FlyingAnimationDuration = 400;
        public const int LandingAnimationDuration = 833;
        public const int FlyingBatDuration = 1000;
        public const float ScaleBatDuration = 250f;
        public const int ColossalSlotStoppingDelay = 1400;
        public const int ProgressiveIconAnimBatDuration = 400;
        public const int BonusFlyingAnimationDuration = 1000;

        public static readonly int[] RegularSlotIcons = { 9, 10, 11, 12 };
        public static readonly int[] ColossalSlotIcons = { 21, 22, 23, 24 };

        public const int StartProgressiveIconId = 30;
        public const int ProgressiveIconsCount = 30;
        
        public static readonly List<int> LeftSlotProgressiveIcons = new List<int> { 32, 33, 34, 35 };
        public static readonly List<int> RightSlotProgressiveIcons = new List<int> { 39, 40, 41, 42 };

        public static readonly List<int> LeftSlotProgressiveEmptyIcons = new List<int> { 46, 47, 48, 49 };
        public static readonly List<int> RightSlotProgressiveEmptyIcons = new List<int> { 53, 54, 55, 56 };

        public static readonly List<int> BaseSlotAnticipatedAnimationIconsIds = new List<int> { 121, 2621, 2, 25 };
        public static readonly List<int> ColossalSlotAnticipatedAnimationIconsIds = new List<int> { 1321, 2721 };

        public const string FromTopToBottomDirection = "top_to_bot";
        public const string FromBottomToTopDirection = "bot_to_top";
        public const string Empty = "";

        /// <summary>
        /// Thin factory: every argument goes unchanged to a new SlotStopAction.
        /// </summary>
        public static AbstractIntervalAction CreateMainSlotStopAction(ReelEngine engine, List<List<int>> viewReels, ISpinConfig spinConfig, IAnticipationConfig anticipationConfig, IReelSoundModel soundModel,IReelAnimationActivator anticipatorActivator)          
        {
            return new SlotStopAction(engine, viewReels, spinConfig, anticipationConfig, soundModel, anticipatorActivator);
        }

        public static bool ContainsProgressive(List<int> reel)
        {
            // True when any icon on the reel is in either the left or the right progressive list;
            // an empty reel gives false.
            return reel.Exists(item =>
            {
                return LeftSlotProgressiveIcons.Contains(item) || RightSlotProgressiveIcons.Contains(item);
            });
        }

        /// <summary>
        /// Returns on the first wild icon found on any reel; an empty wild list or an empty view
        /// gives false.
        /// </summary>
        public static bool CheckFeature(List<List<int>> viewReels, List<IconDescr> wildIcons)
        {
            foreach (var wildIcon in wildIcons)
            {
                for (var h = 0; h < viewReels.Count; h++)
                {
                    if (viewReels[h].Contains(wildIcon.IconIndex))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The same test as CheckFeature, applied to a single reel.
        /// </summary>
        public static bool CheckFeatureForReel(List<int> reel, List<IconDescr> wildicons)
        {
            foreach (var icon in wildicons)
            {
                if (reel.Contains(icon.IconIndex))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns -1 when every icon equals iconId, 1 when the last one does, and otherwise 0: {7,
        /// 7, 7} gives -1, {5, 5, 7} gives 1, {7, 5, 5} gives 0. An empty reel passes the first
        /// test and gives -1, so the last element is never read on an empty list.
        /// </summary>
        public static int GetAnimationDirection(List<int> reel, int iconId)
        {
            if (reel.Count(item => item == iconId) == reel.Count)
            {
                return -1;
            }

            return reel[reel.Count - 1] == iconId ? 1 : 0;
        }

        internal static Evtero.Actions.SeriesAction CreateActicipationAllEnginesSeriesAction(IReadOnlyList<ReelEngine> engines, ReadOnlyCollection<IGameConfig> gameConfigs, System.Func<int, Slot122AnticipationParameter, List<int>, AbstractIntervalAction>  singleEngineFunc)
        {
            // Sized by the largest anticipation icon count over all configs; Max throws on an
            // empty config list.
            var slot122AnticipationParameter = new Slot122AnticipationParameter(gameConfigs.Select(gameConfig => gameConfig.AnticipationConfig.AnticipationIcons.Length).Max());
            
            // This must run before any engine builder reads or writes the grid.
            slot122AnticipationParameter.InitTotalSuccessAttempts(gameConfigs);
             
            var gotAnticipation = new List<int>();
            var enganeActionsCollection = new List<AbstractIntervalAction>();
            for (var engineId = 0; engineId < engines.Count; engineId++)
            {
                // Inactive engines are skipped but keep their index, so engineId still selects
                // that engine's columns in the grid.
                if (engines[engineId].Active)
                {
                    // gotAnticipation is one list shared by every engine's builder, so entries
                    // added for one engine are visible to the others.
                    enganeActionsCollection.Add(singleEngineFunc(engineId, slot122AnticipationParameter, gotAnticipation));
                }
            }

            // With no engine active, a series of one empty action (its callers take the series' children).
            if (enganeActionsCollection.Count <= 0)
            {
                return new Evtero.Actions.SeriesAction(new EmptyIntervalAction(0));
            }
            return new Evtero.Actions.SeriesAction(enganeActionsCollection);
        }
    }
}
