using ReelsEngine;
using Slots.Common.Machines;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.ExtraWinsComponents
{
    /// <summary>
    /// After a spin the server calls a mega win (MEGA_WIN), where the host enables it and nothing holds big and mega wins
    /// back, tells the slot game so that the host shows its mega win popup; the slot waits until the host releases
    /// the awaiter.
    /// </summary>
    public class MegaWinComponent : SlotComponent, IRunnerComponent
    {
        public const string MegaWinType = "MEGA_WIN";

        private readonly IBigMegaWinLocker _locker;

        protected ResponseWrapper _responseWrapper;

        public MegaWinComponent() : this(null)
        {
        }

        public MegaWinComponent(IBigMegaWinLocker locker)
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
            if (response != null && ShouldShowMegaWinOnRunnable(response.WinType))
            {
                SendMegaWinEvent(awaiter, response.WinAmount);
            }
        }

        protected virtual bool ShouldShowMegaWinOnRunnable(string winType)
        {
            return MegaWinCondition(winType);
        }

        protected bool MegaWinCondition(string winType)
        {
            return (_locker == null || !_locker.IsLockBigMegaWin)
                   && MachineEnvironment.PluginFeatures != null && MachineEnvironment.PluginFeatures.IsMegaWinEnabled
                   && (winType == MegaWinType);
        }

        protected void SendMegaWinEvent(Awaiter<bool> awaiter, double winAmount)
        {
            awaiter?.AddRef();
            MachineEnvironment.EventAggregator.SendMessage(new ExtraWinEvents.ExtraWinGained(awaiter, ExtraWinType.MegaWin, winAmount,
                LevelUpComponent.GetLevelChangedArgs(_responseWrapper)));
        }
    }
}
