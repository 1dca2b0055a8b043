/*
 * After a spin stops, awards the social jackpot by returning the controller's task, so the worker
 * pipeline waits for the award and can cancel it through the token.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot424.Features.SocialJackpot;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Features.Respins.Workers
{
    public class Slot424AfterStopSpinWorker : IWorker
    {
        private readonly Slot424SocialJackpotController _socialJackpotController;
        
        public Slot424AfterStopSpinWorker(Slot424SocialJackpotController socialJackpotController)
        {
            _socialJackpotController = socialJackpotController;
        }
        
        public Task DoWorkAsync(CancellationToken token)
        {
            return _socialJackpotController.AwardSocialJackpotAsync(token);
        }
    }
}
