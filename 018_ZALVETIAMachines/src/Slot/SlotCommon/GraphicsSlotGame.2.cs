using ZALVETIA.Machines.Clovers;
using ZALVETIA.Machines.Slot;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.Slot.Factory;
using ZALVETIA.Machines.Slot.Reels.Multipliers;
using ZALVETIA.Machines.Slot.ReelsGames;
using ZALVETIA.Machines.Slot.Scatter;
using ZALVETIA.Machines.Slot.Utils;
using ZALVETIA.Machines.Slot.Win;
using ZALVETIA.Machines.Shared.Messages;
using ZALVETIA.Machines.Shared.Misc;
using ZALVETIA.Machines.Shared.Slot.Stats;
using ZALVETIA.Machines.Slot.SlotCommon.Bonus;
using MinigameEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.V2ToV3Migration;
using ReelsEngine.EventArgs.Flow;
using ReelsEngine.EventArgs.NetApi;
using ReelsEngine.Fsm;
using ReelsEngine.Fsm.States;
using ReelsEngine.Helpers;
using Core.Constants;
using Core.Machines;
using Evtero.Components;
using Evtero.Content;
using Evtero.Scene.V3;
using Evtero.Effects;
using Slots.Common;
using Slots.Common.API;
using Slots.Common.API.Model.Machine;
using Slots.Common.SlotUi.Footer;
using Slots.Common.Migration.V3;
using Slots.Common.Sound;
using Slots.Common.Sound.SoundPlayers;
using Slots.Common.Sound.SoundsExecuting;
using Slots.Common.Sound.SoundTriggers;
using Slots.Common.TimeProvider;
using Slots.Common.Utils;
using Slots.Common.Utils.Debug;
using ZALVETIA.Common.UI;
using Evtero;
using XLog;
using ReelsEngine.Infrastructure;
using ContentSystem.Scenes;
using Evtero.Scene.Common;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using Slots.Common.Infrastructure.Themes;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// Ties the base slot game to a concrete spin result type, so spin responses are handled as
    /// TSpinResult.
    /// </summary>
    public class GraphicsSlotGame<TReelsGame, TSpinResult> : GraphicsSlotGame<TReelsGame>
        where TReelsGame : BaseReelsGame
        where TSpinResult : SpinResult
    {
        public GraphicsSlotGame(GraphicsSlotGameParams slotGameParams) : base(slotGameParams)
        {
        }

        protected override SpinFacade SpinFacade
        {
            get
            {
                // Built lazily on first access and then cached, so every later call returns the
                // same facade. It is built from the base fields, so the request facade, game
                // service, converter and ResponseWrapper must already be set before the first
                // read.
                return _spinFacade ??
                       (_spinFacade =
                           new SpinFacade<TSpinResult>(_requestFacade, _gameService, _respConverter,
                               ResponseWrapper));
            }
        }
    }
}
