using System.Threading;
using System.Threading.Tasks;
using Evtero.Utils;
using Slots.Common.API.Model.SocialJackpot;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Panel.Animation;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Animation.Anticipation;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Controller
{
    /// <summary>
    /// A social jackpot's item of the machine's jackpot panel: shows its pool, and a won amount with its win state; its
    /// anticipation is a state of its own, and its end the idle state (invented names: no file names them).
    /// </summary>
    public class SocialJackpotItemController : ISocialJackpotItemController, ISocialJackpotItemAnticipationController
    {
        private const string WinState = "win";
        private const string AnticipationState = "anticipation";
        private const string IdleState = "idle";

        private readonly NamedJackpot _type;
        private readonly ISocialJackpotDataProvider _dataProvider;
        private readonly JackpotPanelItemAnimationController _items;

        public SocialJackpotItemController(NamedJackpot type, ISocialJackpotDataProvider dataProvider, JackpotPanelItemAnimationController items)
        {
            _type = type;
            _dataProvider = dataProvider;
            _items = items;
        }

        /// <summary>Shows the jackpot's pool.</summary>
        public void Refresh() => _items.SetText(_type, _dataProvider.GetValue(_type).ToCommaSeparatedString());

        public Task PlayCurrentWinAsync(long winAmount, CancellationToken token)
        {
            _items.SetText(_type, winAmount.ToCommaSeparatedString());
            _items.Play(_type, WinState);
            return Task.CompletedTask;
        }

        public void Enable() => _items.Play(_type, AnticipationState);

        public void Disable() => _items.Play(_type, IdleState);
    }
}
