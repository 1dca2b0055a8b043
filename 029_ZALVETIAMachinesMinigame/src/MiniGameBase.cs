using System.Collections.Generic;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Interface;
using MinigameEngine.Infrastructure.Messaging;
using Slots.Common.API.Model.Machine;
using ZALVETIA.Machines.Minigame.MiniGame196;
using ZALVETIA.Machines.Minigame.MiniGamePluginV3;
using ZALVETIA.Machines.Slot.Config;

namespace ZALVETIA.Machines.Minigame
{
    /// <summary>
    /// One part of a mini game that plays several games in turn (a picks game, then a wheel):
    /// the plugin hands it its engine, its restore messages and its scenes' resource manager,
    /// and asks it for the messages of its start, restore and the server's answers.
    /// </summary>
    public abstract class MiniGameBase<TResponse> : ISeparatedMiniGame<TResponse> where TResponse : BonusLevelResponse
    {
        /// <param name="services">Further services of the plugin; the parts of this version take none.</param>
        protected MiniGameBase(double bet, ICustomGameConfig config, IMiniGame miniGameEngine, List<IMessageCore> restoreMessages,
            MinigameResourceManager resourceManager, params object[] services)
        {
            Bet = bet;
            Config = config;
            MiniGameEngine = miniGameEngine;
            RestoreMessages = restoreMessages;
            ResourceManager = resourceManager;
        }

        protected double Bet { get; private set; }

        protected ICustomGameConfig Config { get; private set; }

        protected IMiniGame MiniGameEngine { get; private set; }

        protected List<IMessageCore> RestoreMessages { get; private set; }

        protected MinigameResourceManager ResourceManager { get; private set; }

        public virtual bool IsIdleAnimationSupported => true;

        public abstract void InitializeStartMessage(IRoundMessage initMessage, TResponse response);

        public abstract INextRoundMessage CreateRestoreMessages(TResponse restore);

        public abstract IEnumerable<IMessageCore> ConvertResponseToMessage(TResponse response, int localSelection);

        /// <summary>The last message of the part: its total win and the formula that makes it.</summary>
        public virtual IRoundMessage GetFinishMessage(TResponse response, string formula = null)
        {
            var message = new RoundMessage(MessageResult.Finish) { TotalWin = (long)response.totalWin };
            message.SetValue("totalWin", response.totalWin);
            if (formula != null)
            {
                message.SetValue("formula", formula);
            }
            return message;
        }
    }
}
