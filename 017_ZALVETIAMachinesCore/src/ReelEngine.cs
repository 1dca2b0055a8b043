using System.Diagnostics;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.Common.Environment;
using ZALVETIA.Machines.Shared.Slot.Scene.Reel;
using Evtero;
using Evtero.Entities;
using ReelsEngine;
using ReelsEngine.ReelsSceneObjects;

namespace ZALVETIA.Machines.Core
{
	/// <summary>
	/// The reels engine's ReelEngine (which the slot's environment, its reels game and the machines' components
	/// run) with what the machines' core adds to it: symbols that braking left outside the strip wrapped back
	/// (AfterBreakingPortalSystem), an animation awaited as a task, the core's IReelEngine, IUpdatable and IReelStop. The
	/// rest of it, the same class, stands in the reels engine (076) once.
	/// </summary>
	public class ReelEngine : ReelsEngine.ReelEngine, IReelEngine, IUpdatable, IReelStop
	{
		protected AfterBreakingPortalSystem AfterBreakingPortalSystem;

		public ReelEngine(Game game, IReelsIconsObject iconRenderObject, IReelsIconsObject animIconRenderObject,
							IIconModel iconModel, IReelsConfig config, IIconEnumerator iconEnumerator, bool fixFirstLineShift = false)
			: base(game, iconRenderObject, animIconRenderObject, iconModel, config, iconEnumerator, fixFirstLineShift)
		{
		}

		public override ReelEngine Initialize()
		{
			return (ReelEngine)base.Initialize();
		}

		public virtual async Task StartAnimationAsync(Entity entity, string animation, System.Threading.CancellationToken token)
		{
			if (entity == null)
			{
				if (Debugger.IsAttached)
				{
					Debugger.Break();
				}

				// With a null entity the returned task completes at once and no animation plays.
				return;
			}

			var taskSource = new TaskCompletionSource<Unit>();
			StartAnimation(entity, animation, () => taskSource.TrySetResult(Unit.Nothing));

			// Cancelling the token cancels the awaited task, but the animation itself is not
			// stopped here.
			using (token.Register(() => taskSource.TrySetCanceled()))
			{
				await taskSource.Task;
			}
		}

		protected override void CreateSystems()
		{
			base.CreateSystems();
			// Runs after acceleration (200) and before the braking calculation (300).
			AfterBreakingPortalSystem = new AfterBreakingPortalSystem(EntitiesEngine, InternalConfig, EntityComponents);
			AfterBreakingPortalSystem.UpdateOrder = 250;
			AfterBreakingPortalSystem.Register();
		}
	}
}
