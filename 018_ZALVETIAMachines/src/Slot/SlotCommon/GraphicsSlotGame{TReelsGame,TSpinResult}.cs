/*
 * Slot game variant whose SpinFacade is a SpinFacade<TSpinResult>, built lazily from collaborators
 * that the base class holds. The first read creates the facade and caches it in _spinFacade, and
 * every later read returns that same instance. The constructor only forwards its parameters to the
 * base.
 */
using ZALVETIA.Machines.Slot;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.Slot.Factory;
using ZALVETIA.Machines.Slot.ReelsGames;
using MinigameEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.V2ToV3Migration;
using Evtero.Components;
using Evtero.Content;
using Evtero.Scene.V3;
using Slots.Common;
using Slots.Common.API;
using Slots.Common.API.Model.Machine;
using Slots.Common.Utils;
using ZALVETIA.Common.UI;
using Evtero;
using XLog;
using ContentSystem.Scenes;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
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
                // The facade is created only while _spinFacade is null and is then stored, so the
                // same ResponseWrapper-bound instance is reused.
                return _spinFacade ??
                       (_spinFacade =
                           new SpinFacade<TSpinResult>(_requestFacade, _gameService, _respConverter,
                               ResponseWrapper));
            }
        }
    }
}
