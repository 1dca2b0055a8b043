/*
 * Converts a spin answer into a spin model. ConvertObject always creates 376's model, and Map lets
 * 424's route provider fill the shared fields first. Only when both the answer and the model are
 * 376's types does it then add the mystery icon replacements and hand the answer's progressions to
 * the shared progress-by-bet store.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Shared.Slot.Progress;
using ZALVETIA.Machines.Slot.Slot.Slot376.Api;
using ZALVETIA.Machines.Slot.Slot.Slot376.Model;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot424.Model;
using ZALVETIA.Machines.Slot.Slot.Slot424.Providers.Spin;

namespace ZALVETIA.Machines.Slot.Slot.Slot376.Providers.Spin
{
    /// <summary>
    /// Slot376's spin answer read as 424's into its spin model, with the icons its sticky wilds replace; the progress
    /// of the bet it tells is kept for the bets' progress.
    /// </summary>
    public class Slot376MaasSpinRouteProvider : IProvider<Slot424MaasSpinResponse, Slot424MaasSpinModel>
    {
        private readonly Slot424MaasSpinRouteProvider _routeProvider;
        private readonly ProgressByBetDataProvider _progressByBetDataProvider;
        private readonly SlotMysteryIconProvider _mysteryIconProvider = new SlotMysteryIconProvider();

        public Slot376MaasSpinRouteProvider(Slot424MaasSpinRouteProvider routeProvider, ProgressByBetDataProvider progressByBetDataProvider)
        {
            _routeProvider = routeProvider;
            _progressByBetDataProvider = progressByBetDataProvider;
        }

        public Slot424MaasSpinModel ConvertObject(Slot424MaasSpinResponse obj)
        {
            // The declared return type is 424's model, but 376's subtype is created here so that
            // the type check in Map can succeed when the answer is 376's too.
            var model = new Slot376MaasSpinModel();
            Map(obj, model);
            return model;
        }

        public void Map(Slot424MaasSpinResponse source, Slot424MaasSpinModel target)
        {
            _routeProvider.Map(source, target);
            // If either side is only 424's type, just 424's fields are set: there are no
            // replacements and no progress update.
            if (source is Slot376MaasSpinResponse response && target is Slot376MaasSpinModel model)
            {
                model.MysteryIconReplacements = _mysteryIconProvider.Convert(response.MysteryIconReplacement);
                // Runs on every mapped 376 spin answer. The same store is updated by the start
                // game route provider.
                _progressByBetDataProvider.Update(response.Progressions);
            }
        }
    }
}
