/*
 * Builds Slot442's named game conditions and registers them with a condition provider. The
 * conditions read three response providers: the generic spin response, the Slot442 spin model and
 * the start-game model. Most are lambdas, so they read each provider's Current and Previous when
 * they are evaluated, not when they are registered. Recovery conditions tell a state restored from
 * the start-game response, when no spin model exists yet, apart from live spins. A final group
 * reports which random feature the current spin model carries.
 */
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features;
using ZALVETIA.Machines.Slot.Slot.Slot442.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Conditions
{
    public class Slot442ConditionRegistrar : IConditionRegistrar
    {
        private readonly IResponseProvider<SpinResponse> _responseProvider;
        private readonly IResponseProvider<Slot442MaasSpinModel> _maasSpinModel;
        private readonly IResponseProvider<Slot442MaasStartGameModel> _maasStartGameResponseProvider;

        public Slot442ConditionRegistrar(
            IResponseProvider<SpinResponse> responseProvider,
            IResponseProvider<Slot442MaasSpinModel> maasSpinModel,
            IResponseProvider<Slot442MaasStartGameModel> maasStartGameResponseProvider)
        {
            _responseProvider = responseProvider;
            _maasSpinModel = maasSpinModel;
            _maasStartGameResponseProvider = maasStartGameResponseProvider;
        }

        public void RegisterConditions(IConditionProvider conditionProvider)
        {
            var isScatterCondition = new IsScatter<SpinResponse>().WrapWithProvider(_responseProvider);

            // True only between the start-game response and the first spin, when a start-game
            // model exists but no spin model has arrived.
            conditionProvider.RegisterCondition("OnStartCondition", new FuncCondition(
                () => _maasSpinModel.Current == null && _maasStartGameResponseProvider.Current != null));

            var isFreeSpins = new IsFreeSpins<SpinResponse>();
            var isFreeSpinsStart = new ResponseFuncCondition<SpinResponse>(
                (c, p) => c != null && c.FreeSpins.Count > 0 && c.FreeSpins.IsBegin);
            var isFreeSpinsEnd = new IsFreeSpinsEnd<SpinResponse>();
            var isReSpins = new IsReSpins<SpinResponse>();
            // Respins still pending on a response with no predecessor mean the session resumed
            // mid-respins. Current is read without a null check, so a response must exist when
            // this is evaluated.
            var isReSpinsRecoveryCondition = new FuncCondition(() =>
                _responseProvider.Current.ReSpinCount > 0 && _responseProvider.Previous == null);
            var isReSpinsStart = new IsReSpinsStart<SpinResponse>();
            var isReSpinsEnd = new IsReSpinsEnd<SpinResponse>();

            var isSingleSpinResponse = isReSpins.Or(isReSpinsEnd).ToResponseCondition();
            var isRegularSpins = new IsRegularSpin<SpinResponse>(isFreeSpins, isSingleSpinResponse);

            var showStartPopup = isFreeSpins.Or(isReSpins)
                .GetInverted().Reduce<SpinResponse, SpinResponse, SpinResponse>(c => c, c => null);

            var isFreeSpinRecoveryCondition = new FuncCondition(() =>
                _maasSpinModel.Current == null
                && _maasStartGameResponseProvider.Current.FreeSpins?.CurrentFreeSpinAmount > 0);

            // There are three cases: restored free spins as above; the spin after a free spin,
            // e.g. previous count 1 and current 0; or the first spin of a round, where the current
            // count equals the total, e.g. 10 of 10. Missing spin models make the lifted
            // comparisons false.
            var isFreeSpinsRecoveryOrFreeSpins = new FuncCondition(() =>
                (_maasSpinModel.Current == null && _maasStartGameResponseProvider.Current.FreeSpins?.CurrentFreeSpinAmount > 0)
                || (_maasSpinModel.Current?.CurrentFreeSpinCount >= 0 && _maasSpinModel.Previous?.CurrentFreeSpinCount > 0)
                || (_maasSpinModel.Current?.CurrentFreeSpinCount > 0
                    && _maasSpinModel.Current?.CurrentFreeSpinCount == _maasSpinModel.Current?.TotalFreeSpinCount));
            
            var isSpinAverageBetInfo = new FuncCondition(
                () => _maasSpinModel.Current != null && _maasSpinModel.Current.AverageBetInfo?.AverageBet > 0);

            conditionProvider.RegisterCondition("IsScatter", isScatterCondition);
            conditionProvider.RegisterCondition("ShowStartPopup", showStartPopup);
            conditionProvider.RegisterCondition("IsRegularSpins", isRegularSpins.ToWrappedShortCondition(_responseProvider));
            conditionProvider.RegisterCondition("IsBaseGameMode", isRegularSpins.ToResponseCondition());
            // IsFreeSpinMode and IsRespinsMode register the bare response conditions, while
            // IsFreeSpins and IsReSpins register the same conditions with _responseProvider
            // attached.
            conditionProvider.RegisterCondition("IsFreeSpinMode", isFreeSpins);
            conditionProvider.RegisterCondition("IsFreeSpins", isFreeSpins.WrapWithProvider(_responseProvider));
            conditionProvider.RegisterCondition("IsFreeSpinsStart", isFreeSpinsStart.WrapWithProvider(_responseProvider));
            conditionProvider.RegisterCondition("IsFreeSpinsEnd", isFreeSpinsEnd.WrapWithProvider(_responseProvider));
            conditionProvider.RegisterCondition("IsFreeSpinsRecoveryOrFreeSpins", isFreeSpinsRecoveryOrFreeSpins);
            conditionProvider.RegisterCondition("IsFreeSpinsRecovery", isFreeSpinRecoveryCondition);
            conditionProvider.RegisterCondition("IsSpinAverageBetInfo", isSpinAverageBetInfo);
            conditionProvider.RegisterCondition("IsRespinsMode", isReSpins);
            conditionProvider.RegisterCondition("IsReSpinsRecovery", isReSpinsRecoveryCondition);
            conditionProvider.RegisterCondition("IsReSpins", isReSpins.WrapWithProvider(_responseProvider));
            conditionProvider.RegisterCondition("IsReSpinsStart", isReSpinsStart.WrapWithProvider(_responseProvider));
            conditionProvider.RegisterCondition("IsReSpinsEnd", isReSpinsEnd.WrapWithProvider(_responseProvider));

            // Random features
            {
                conditionProvider.RegisterCondition("IsFullReelWildsFeature", IsRandomFeatureActive(Slot442FeatureType.FullReelWilds));
                conditionProvider.RegisterCondition("IsLowIconReplacementFeature", IsRandomFeatureActive(Slot442FeatureType.SymbolReplacement));
                conditionProvider.RegisterCondition("IsScatteredRandomWildsFeature", IsRandomFeatureActive(Slot442FeatureType.ScatteredRandomWilds));
                conditionProvider.RegisterCondition("IsStackedSymbolFeature", IsRandomFeatureActive(Slot442FeatureType.StackedSymbol));
                conditionProvider.RegisterCondition("IsDoublePayingSymbolFeature", IsRandomFeatureActive(Slot442FeatureType.DoublePayingSymbols));

                // Any feature other than None counts. Like the feature checks above, this
                // dereferences the current spin model, so a spin model must exist when it is
                // evaluated.
                conditionProvider.RegisterCondition("IsRandomFeatureTriggered", new FuncCondition(() => _maasSpinModel.Current.RandomFeatureType != Slot442FeatureType.None)
                );
            }
        }

        /// <summary>
        /// The lambda captures featureType, so each registration compares against its own feature
        /// at evaluation time.
        /// </summary>
        private IConditionBase IsRandomFeatureActive(Slot442FeatureType featureType)
        {
            return new FuncCondition(() =>  _maasSpinModel.Current.RandomFeatureType == featureType);
        }
    }
}
