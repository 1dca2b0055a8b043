using System.Threading.Tasks;

namespace ZALVETIA.Machines.Shared.Slot.Components.StartBonus
{
    /// <summary>Starts the machine's bonus game; the task ends once the bonus has been played.</summary>
    public interface IBonusGameLauncher
    {
        Task StartBonusAsync();
    }
}
