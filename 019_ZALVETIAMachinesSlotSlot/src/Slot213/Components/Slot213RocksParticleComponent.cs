/*
 * When rocks are deleted, creates one particle per deleted position and places them under a wrap
 * holder. It flies them all in parallel to an end holder, then removes and deletes them and sends
 * CollectRockAnimationEvent. Initialize finds the holders and creates the controller and launcher,
 * so it must run before any event is handled. Dispose stops the launcher and clears any particles
 * the controller still holds.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.Slot.Slot213.AnimationProviders;
using ZALVETIA.Machines.Slot.Slot.Slot213.Controllers;
using ZALVETIA.Machines.Slot.Slot.Slot213.Events;
using ZALVETIA.Machines.Slot.Slot.Slot213.Models;
using ZALVETIA.Machines.Slot.Components;
using Evtero.Actions.Interval;
using Evtero.Components;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot213.Components
{
	internal class Slot213RocksParticleComponent : ListenerSlotComponent,
		IListener<RocksDeletedEvent>
	{
		private readonly IParticleAnimationProvider _particleAnimationProvider;
		private readonly IParticleNameConvention _particleNameConvention;
		private readonly IHolderNameConvention _holderNameConvention;
		/// <summary>
		/// Passed unchanged to the particle controller. It defaults to 0.
		/// </summary>
		private readonly int _correctStartRockPosition;
		private Slot213RocksParticleController _particleController;
		private ActionLauncher _actionLauncher;
		private GameComponent _endParticlePoint;
		private GameComponent _holder;

		public Slot213RocksParticleComponent(IParticleAnimationProvider particleAnimationProvider,
			IParticleNameConvention particleNameConvention, IHolderNameConvention holderNameConvention, int correctStartRockPosition = 0)
		{
			_particleAnimationProvider = particleAnimationProvider;
			_particleNameConvention = particleNameConvention;
			_holderNameConvention = holderNameConvention;
			_correctStartRockPosition = correctStartRockPosition;
		}

		public override void Initialize()
		{
			base.Initialize();
			_endParticlePoint =
				MachineEnvironment.SlotScene.FindById(_holderNameConvention.EndFlyHolderName);
			_particleController =
				new Slot213RocksParticleController(new ParticleBuilder(MachineEnvironment.ResourceFactory), _correctStartRockPosition);
			_actionLauncher = new ActionLauncher(
				MachineEnvironment.Game.FramePulse, MachineEnvironment.CancellationTokenSource);
			_holder = MachineEnvironment.SlotScene.FindById(_holderNameConvention.WrapHolderName);
		}

		/// <summary>
		/// Being async void, the handler returns to the sender at the await, so another event can
		/// start before this one's particles finish. Exceptions do not reach the sender.
		/// </summary>
		public async void Handle(RocksDeletedEvent message)
		{
			var particleModels = _particleController.CreateParticleViewModels(message.DeletedPositions,
				MachineEnvironment.CancellationTokenSource.Token, _particleNameConvention.ParticleResourcesPath);
			// No particles means no animation and no CollectRockAnimationEvent for this event.
			if (particleModels.Count == 0)
				return;
			// The particles fly to the end holder found in Initialize, using the show and hide
			// states as their start and end.
			var animationData = new ParticleAnimationData(_endParticlePoint, "show", "hide");
			var animations = _particleAnimationProvider.GetParticlesFlyAnimations(particleModels, animationData);
			// Particles join the holder before the flight starts and leave it only after every
			// animation in the parallel group has finished.
			AddComponentsInHolder(particleModels);
			await _actionLauncher
				.StartActionAsync(new ParallelInterval(animations.ToArray()));
			RemoveComponentsFromHolder(particleModels);
			_particleController.DeleteAll();
			// Sent only after the particles are removed and deleted, so listeners run after the
			// flight has ended.
			MachineEnvironment.EventAggregator.SendMessage<CollectRockAnimationEvent>();
		}

		/// <summary>
		/// Unlike removal, there is no null check here, so the wrap holder must have been found in
		/// Initialize.
		/// </summary>
		private void AddComponentsInHolder(IList<ParticleViewModel> particleViewModels)
		{
			foreach (var particleViewModel in particleViewModels)
			{
				_holder.AddChild(particleViewModel.Particle);
			}
		}

		private void RemoveComponentsFromHolder(IList<ParticleViewModel> particleViewModels)
		{
			if (_holder is null)
				return;
			foreach (var particleViewModel in particleViewModels)
			{
				_holder.RemoveChild(particleViewModel.Particle);
			}
		}

		public override void Dispose()
		{
			_actionLauncher?.Dispose();
			// Clears particles the controller still holds, for example when disposal happens while
			// a flight is running.
			RemoveComponentsFromHolder(_particleController?.ParticlesModels);
			_particleController?.DeleteAll();
			base.Dispose();
		}
	}
}
