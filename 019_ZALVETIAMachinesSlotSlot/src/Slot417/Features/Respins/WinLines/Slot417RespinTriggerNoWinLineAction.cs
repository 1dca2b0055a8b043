/*
 * Win-line action shown when respins are triggered without a paying line. Build starts two things
 * together: a sound-and-blink action over a collected set of icons, and the award zone win action.
 * CreateAnimationItem fills that icon set from up to three sources: the optional respin icon's
 * cells, the icons of the first win line flagged as an award zone, and the icons of the scatter
 * line. Configuration such as the reel count, the view reels and the win lines comes from the base
 * class.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.BaseGame;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.Lines;
using ZALVETIA.Machines.Core.ReelNetAPI.Model;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Controller;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot355;
using ZALVETIA.Machines.Slot.Slot.Slot355.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot417.Animations;
using Evtero.Actions.Interval;
using Evtero.Scene.V3;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Features.Respins.WinLines
{
    internal class Slot417RespinTriggerNoWinLineAction : Slot417ScatterNoWinLineAction
    {
        private readonly IAwardZoneController _awardZoneController;
        private readonly AwardZoneDataProvider _awardZoneDataProvider;
        /// <summary>
        /// -1 means no extra respin icon; any other value adds that icon's cells to the animation.
        /// </summary>
        private readonly int _respinIconId;

        public Slot417RespinTriggerNoWinLineAction(Slot355ReelEngineHelper reelEngineHelper,
            ISlot355ParamsConfig paramsConfig,
            IReelEngine engine,
            List<List<int>> viewReels,
            IEnumerable<Line> winLines,
            ILineModel lineModel,
            IReelsLinesObject lineRenderer,
            ISpinConfig config,
            string animation,
            SoundPlayerNode winLinesSound,
            SoundPlayerNode spinSound,
            IEnumerable<int> scatterIcons,
            IAwardZoneController awardZoneController,
            AwardZoneDataProvider awardZoneDataProvider,
            int respinIconId = -1)
            : base(reelEngineHelper, paramsConfig, engine, viewReels, winLines, lineModel, lineRenderer, config,
                animation, winLinesSound, spinSound, scatterIcons)
        {
            _awardZoneController = awardZoneController;
            _awardZoneDataProvider = awardZoneDataProvider;
            _respinIconId = respinIconId;
        }

        protected override AbstractIntervalAction Build()
        {
            List<AbstractIntervalAction> workflow = new List<AbstractIntervalAction>();
            AnimationLinesDataItem animationItem = CreateAnimationItem();
            // The award zone is fetched when Build runs, so it reflects the provider's state at
            // build time.
            var awardZone = _awardZoneDataProvider.GetSpinAwardZone();

            workflow.Add(CreateSingleLineSoundBlinkAction(animationItem));
            workflow.Add(_awardZoneController.WinAction(awardZone));
            
            // Both actions start together, so the blink and the award zone win play at the same
            // time.
            return new ParallelInterval(workflow);
        }

        /// <summary>
        /// Virtual so a subclass can choose a different set of icons to animate.
        /// </summary>
        protected virtual AnimationLinesDataItem CreateAnimationItem()
        {
            AnimationLinesDataItem animationItem = new AnimationLinesDataItem();
            Line respinTriggerLine = GetRespinTriggerLine();
            Line scatterLine = GetScatterLine(ParamsConfig.ReelCount);

            // Without an award-zone line, an empty item is returned. In that case neither the
            // respin icon cells nor the scatter line icons are added, even if they exist.
            if (respinTriggerLine?.IconsIndexes == null)
            {
                return animationItem;
            }

            // Adds every position that ViewReels.Find returns for the respin icon id. No
            // de-duplication is done against the line icons added below.
            if (_respinIconId != -1)
            {
                IList<IconIndex> icon = ViewReels.Find(new List<int> { _respinIconId });
                animationItem.IconsBatch.AddRange(icon);
            }

            foreach (int iconIndex in respinTriggerLine.IconsIndexes)
            {
                animationItem.IconsBatch.Add(GetIconInfo(iconIndex));
            }

            // The scatter line is optional; when it is missing, only the trigger line's icons and
            // the respin icon cells are animated.
            if (scatterLine?.IconsIndexes != null)
            {
                foreach (int iconIndex in scatterLine.IconsIndexes)
                {
                    animationItem.IconsBatch.Add(GetIconInfo(iconIndex));
                }
            }

            return animationItem;
        }

        /// <summary>
        /// Picks the first win line marked IsAwardZone, or null when there is none.
        /// </summary>
        private Line GetRespinTriggerLine() => WinLines.FirstOrDefault(p => p.IsAwardZone);
    }
}
