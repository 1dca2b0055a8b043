/*
 * Builds the Robin Hood respins animation builder on Initialize and registers it through
 * SetAnimation, combining the slot parameters kept from the constructor with the environment's
 * action plan builder, a fresh animation context, the event aggregator, and info, video and sticky
 * helpers made from the loaded scene and reels game.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot106
{
	using RespinsSlot;

	/// <summary>
	/// Компонент анимации робин гуда.
	/// </summary>
	internal class RobinHoodRespinsAnimationComponent : RespinsAnimationComponent
	{
		private readonly RobinHoodReelParams _parameters;

		/// <summary>
		/// Инициализирует новый экземпляр RobinHoodRespinsAnimationComponent
		/// </summary>
		/// <param name="parameters">Параметры слота.</param>
		public RobinHoodRespinsAnimationComponent(RobinHoodReelParams parameters)
		{
			_parameters = parameters;
		}
		/// <inheritdoc />
		public override void Initialize()
		{
			// The scene must be an Evtero V2 SceneObject, otherwise the as casts hand null to the
			// info and video objects, which look up ids on it.
			var animationBuilder = new RobinHoodRespinsAnimationBuilder(
				_parameters,
				LoadContext.GameEnvironment.GetActionPlanBuilder<RobinHoodActionPlanBuilder>(),
				new RespinsAnimationContext(LoadContext),
				new RobinHoodRespinsInfo(LoadContext.Scene as Evtero.Scene.V2.SceneObject),
				new RobinHoodRespinsBigVideo(LoadContext.Scene as Evtero.Scene.V2.SceneObject, LoadContext.ResourceFactory),
				new RobinHoodRespinsStickyActivator(LoadContext.ReelsGame),
				MachineEnvironment.EventAggregator);

			SetAnimation(animationBuilder);
		}
	}
}
