using System.Collections.Generic;
using ContentSystem;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using Slots.Common.Screen;
using ZALVETIA.Machines.Shared.ServiceFacade;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Factory.Components;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>What the host hands a slot game: the game, its reels game and builder, the services and its content.</summary>
    public class GraphicsSlotGameParams
    {
        public SlotsGame SlotsGame { get; set; }

        public BaseReelsGame ReelsGame { get; set; }

        public ICommonComponentsBuilder ComponentsBuilder { get; set; }

        /// <summary>Components the slot starts with instead of its default ones (a footer sound and a bet manager component).</summary>
        public IList<ISlotComponent> DefaultComponents { get; set; }

        /// <summary>Components added after the builder's.</summary>
        public IList<ISlotComponent> AdditionComponents { get; set; }

        public IDispatcher Dispatcher { get; set; }

        public IEventAggregator EventAggregator { get; set; }

        public GameInfo GameInfo { get; set; }

        public GameSession GameSession { get; set; }

        public IGameService GameService { get; set; }

        public IRequestFacade RequestFacade { get; set; }

        public IMachineServiceFacade ServiceFacade { get; set; }

        public IMachineRequestProviderFactory RequestProviderFactory { get; set; }

        /// <summary>The response converters all slots share.</summary>
        public IProviderFactory ProviderFactory { get; set; }

        public SlotUiControlFactory UiControlFactory { get; set; }

        public IContentProvider FeatureContentProvider { get; set; }

        public TReelsGame GetReelsGame<TReelsGame>() where TReelsGame : BaseReelsGame
        {
            return (TReelsGame)ReelsGame;
        }
    }
}
