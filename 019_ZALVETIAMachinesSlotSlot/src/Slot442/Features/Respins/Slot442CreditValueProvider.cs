/*
 * Turns server icon values into credit amounts by scaling them with the average bet feature value.
 * Values arrive in hundredths: each lookup divides by 100 to get a multiplier, then multiplies by
 * MaasAverageBetManager.FeatureValue and truncates to long. Initial values come from the current
 * spin response, or from the start game response when a respin is being recovered.
 */
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Managers;
using ZALVETIA.Machines.Slot.Slot.Slot442.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Features.Respins;

public class Slot442CreditValueProvider
{
    private readonly IResponseProvider<Slot442MaasSpinModel> _spinResponseProvider;
    private readonly IResponseProvider<Slot442MaasStartGameModel> _startGameResponseProvider;
    private readonly MaasAverageBetManager _maasAverageBetManager;

    public Slot442CreditValueProvider(IResponseProvider<Slot442MaasSpinModel> spinResponseProvider,
        MaasAverageBetManager maasAverageBetManager,
        IResponseProvider<Slot442MaasStartGameModel> startGameResponseProvider)
    {
        _spinResponseProvider = spinResponseProvider;
        _maasAverageBetManager = maasAverageBetManager;
        _startGameResponseProvider = startGameResponseProvider;
    }

    public long GetInitialCreditValue(int iconId, bool isRespinRecovery)
    {
        // The cast truncates toward zero. For example, a multiplier of 1.5 and a FeatureValue of
        // 333 give 499.5, which is returned as 499.
        return (long)(GetInitialMultiplier(iconId, isRespinRecovery) * _maasAverageBetManager.FeatureValue);
    }
    
    public long GetCreditValue(int iconId)
    {
        return (long)(GetMultiplier(iconId) * _maasAverageBetManager.FeatureValue);
    }
    
    public long GetCheckpointCreditValue(double multiplier)
    {
        // The caller passes the raw server value here. For example, 250 with a FeatureValue of
        // 1000 gives 2.5 * 1000 = 2500.
        return (long)(multiplier / 100 * _maasAverageBetManager.FeatureValue);
    }

    private double GetMultiplier(int iconId)
    {
        var value = _spinResponseProvider.Current.IconValues.FirstOrDefault(x => x.IconIndex.DrawableIndex == iconId);
        // An icon with no entry in the spin response is worth 0 rather than causing an error.
        if (value == null)
        {
            return 0;
        }
        
        return (double)value.Value / 100;
    }

    private double GetInitialMultiplier(int iconId, bool isRespinRecovery)
    {
        if (!isRespinRecovery)
        {
            var initialValue = _spinResponseProvider.Current.InitialIconValues
                .FirstOrDefault(x => x.IconIndex.DrawableIndex == iconId);
            if (initialValue == null)
            {
                return 0;
            }
        
            return (double)initialValue.Value / 100;
        }
        
        var recoveryValue = _startGameResponseProvider.Current.IconValues
            .FirstOrDefault(x => x.IconIndex.DrawableIndex == iconId);
        if (recoveryValue == null)
        {
            return 0;
        }
        
        return (double)recoveryValue.Value / 100;
    }
}
