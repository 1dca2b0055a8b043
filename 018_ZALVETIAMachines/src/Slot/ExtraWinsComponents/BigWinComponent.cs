using ReelsEngine;
using Slots.Common.Machines;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.ExtraWinsComponents
{
    /// <summary>
    /// After a spin the server calls a big win (BIGWIN, BIGWIN_AND_DUST), where the host enables it and nothing holds big and mega wins
    /// back, tells the slot game so that the host shows its big win popup; the slot waits until the host releases
    /// the awaiter.
    /// </summary>
    public class BigWinComponent : SlotComponent, IRunnerComponent
    {
        public const string BigWinType = "BIGWIN";

        public const string BigWinAndDustType = "BIGWIN_AND_DUST";

        private readonly IBigMegaWinLocker _locker;

        protected ResponseWrapper _responseWrapper;

        public BigWinComponent() : this(null)
        {
        }

        public BigWinComponent(IBigMegaWinLocker locker)
        {
            _locker = locker;
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _responseWrapper = context.ResponseWrapper;
        }

        public virtual void Run(Awaiter<bool> awaiter = null)
        {
            var response = CurrentResponse;
            if (response != null && ShouldShowBigWinOnRunnable(response.WinType))
            {
                SendBigWinEvent(awaiter, response.WinAmount);
            }
        }

        protected virtual bool ShouldShowBigWinOnRunnable(string winType)
        {
            return BigWinCondition(winType);
        }

        protected bool BigWinCondition(string winType)
        {
            return (_locker == null || !_locker.IsLockBigMegaWin)
                   && MachineEnvironment.PluginFeatures != null && MachineEnvironment.PluginFeatures.IsBigWinEnabled
                   && (winType == BigWinType || winType == BigWinAndDustType);
        }

        protected void SendBigWinEvent(Awaiter<bool> awaiter, double winAmount)
        {
            awaiter?.AddRef();
            MachineEnvironment.EventAggregator.SendMessage(new ExtraWinEvents.ExtraWinGained(awaiter, ExtraWinType.BigWin, winAmount,
                LevelUpComponent.GetLevelChangedArgs(_responseWrapper)));
        }
    }
}
