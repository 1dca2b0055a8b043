using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.FeatureBlast
{
    /// <summary>The feature blast's tooltip, shown and hidden with its animation.</summary>
    public interface IFeatureBlastTooltipItem
    {
        Task ShowTooltipAsync();

        Task HideTooltipAsync();
    }
}
