using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Anticipation.Calculator;

namespace ZALVETIA.Machines.Shared.Slot.Anticipation
{
    /// <summary>
    /// The anticipation of the current response: its reels that anticipate the machine's icons (its scatters, as
    /// the modules give them), by the machine's calculator; worked out again for each new response.
    /// </summary>
    public class AnticipationController : IAnticipationController
    {
        private readonly IList<int> _anticipatedIcons;
        private readonly IAnticipatorCalculator _calculator;
        private readonly IResponseProvider<SpinResponse> _responseProvider;
        private SpinResponse _response;
        private IList<IReelAnticipationResult> _results = new List<IReelAnticipationResult>();

        public AnticipationController(IList<int> anticipatedIcons, IAnticipatorCalculator calculator, IResponseProvider<SpinResponse> responseProvider)
        {
            _anticipatedIcons = anticipatedIcons;
            _calculator = calculator;
            _responseProvider = responseProvider;
        }

        public IReelAnticipationResult GetResult(int reelIndex)
        {
            var response = _responseProvider.Current;
            if (response != _response)
            {
                _response = response;
                _results = response?.ViewReels == null
                    ? new List<IReelAnticipationResult>()
                    : _calculator.Calculate(response.ViewReels, _anticipatedIcons);
            }

            return _results.FirstOrDefault(result => result.ReelIndex == reelIndex);
        }
    }
}
