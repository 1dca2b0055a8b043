/*
 * Converts the start game response with the base logic, then rewrites icon ids in place. In the
 * view reels, spun reels and initial reels, any id above 11 is replaced by a random id.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.ReelNetAPI.Providers;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.API.Model.Machine;


namespace ZALVETIA.Machines.Slot.Slot.Slot111
{
	internal class Slot111StartGameResponseProvider : StartGameResponseProvider
	{
		private System.Random _rnd = new System.Random();

		public override ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse ConvertObject(Slots.Common.API.Model.Machine.StartGameResponse gameResponse)
		{
			var startGameResponse = base.ConvertObject(gameResponse);

			TransformIcons(startGameResponse.SpinResponse.ViewReels);
			TransformIcons(startGameResponse.SpinedReels);
			TransformIcons(startGameResponse.InitialReels);

			return startGameResponse;
		}

		private void TransformIcons(List<List<int>> reels)
		{
			foreach (var reel in reels)
			{
				for (var i = 0; i < reel.Count; i++)
				{
					if (reel[i] > 11)
					{
						// Random.Next's upper bound is exclusive, so the replacement lies in 3 to
						// 10.
						reel[i] = _rnd.Next(3, 11);
					}
				}
			}
		}
	}
}
