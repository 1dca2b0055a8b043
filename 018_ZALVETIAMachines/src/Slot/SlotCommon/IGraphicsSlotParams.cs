using System.Collections.Generic;
using ContentSystem.Scenes;
using Evtero.Components;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.BaseGame.SlotBehavior;
using ReelsEngine.Lines;
using Slots.Common.Machines;
using Slots.Common.Screen;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// What a slot is made of: its grid, its special icons, the names of its resources, its footer and
    /// orientation, and the factories of its reels config, icon enumerator and line model.
    /// </summary>
    public interface IGraphicsSlotParams
    {
        int SlotColumns { get; }

        int SlotRows { get; }

        int ReelCount { get; }

        int LineCount { get; }

        List<IconDescr> WildIcons { get; }

        List<IconDescr> ScatterIcons { get; }

        List<IconDescr> BonusIcons { get; }

        List<IconDescr> LongIcons { get; }

        /// <summary>Where a wild's cells lie on the reels, for the win lines' wild animations; none by default.</summary>
        IWildEnumerator WildEnumerator { get; }

        List<Symbol> SuperSymbols { get; }

        IResourceNameConvention ResourceConvention { get; }

        /// <summary>The version of the slot's scenes; the game corrects it to what the resources hold.</summary>
        SceneVersion SceneVersion { get; set; }

        FooterType FooterType { get; set; }

        GameOrientation InitialSlotOrientation { get; }

        bool ShowFooterInMiniGame { get; }

        bool UseGlobalProviderFactory { get; }

        SlotBehaviorDescriptionProvider BehaviorDescriptionProvider { get; }

        IReelsConfig CreateReelConfig(GameComponent slotScene);

        IIconEnumerator CreateIconEnumerator();

        ILineModel CreateLineModel(GameComponent slotScene, IResourceFactory resourceFactory);

        /// <summary>Throws when the start response does not fit the slot (its reels against the grid and config).</summary>
        void ValidateStartGameResponse(StartGameResponse response, IGameConfig gameConfig);
    }
}
