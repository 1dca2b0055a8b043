/*
 * Builds end-of-respins popup data from the current spin response: the accumulated respin win, a
 * fixed 0 as the second value, and the win type's string form.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot442.Features.Respins.Popups
{
	using ZALVETIA.Machines.Core.ReelNetAPI;
	using ZALVETIA.Machines.Shared.Popups.ReSpins.Data.End;
	using Evtero.Ext;
	
	using ZALVETIA.Machines.Slot.Slot.Slot442.Model;

	/// <inheritdoc />
	public class Slot442EndReSpinsPopupDataProvider : IEndReSpinsPopupDataProvider
	{
		private readonly IResponseProvider<Slot442MaasSpinModel> _responseProvider;

		/// <summary>
		/// Initializes a new instance of the <see cref="Slot442EndReSpinsPopupDataProvider"/> class.
		/// </summary>
		/// <param name="responseProvider">The response provider.</param>
		public Slot442EndReSpinsPopupDataProvider(IResponseProvider<Slot442MaasSpinModel> responseProvider)
		{
			_responseProvider = responseProvider;
		}

		/// <inheritdoc />
		public EndReSpinPopupDto GetPopupData()
		{
			// Reads the response that is current at call time, so calling this before the final
			// respin response arrives gives that earlier response's values.
			return new EndReSpinPopupDto(
				_responseProvider.Current.ReSpinAccumulatedWin.Value,
				0,
				_responseProvider.Current.WinType.String());
		}
	}
}
