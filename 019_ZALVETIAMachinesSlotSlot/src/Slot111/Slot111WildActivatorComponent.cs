/*
 * Wild activator component that gets the footer from its constructor and the response wrapper from
 * Load. Both are passed into each Slot111WildActivator, so Load has to run before
 * CreateWildActivator or the activator receives a null wrapper.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero.Components;
using Evtero.Scene.V2;
using ReelsEngine;
using ReelsEngine.BaseGame;


namespace ZALVETIA.Machines.Slot.Slot.Slot111
{
	internal class Slot111WildActivatorComponent : CommonWildActivatorComponent
	{
		private FooterComponent _footer;
		private ResponseWrapper _responseWrapper;

		public Slot111WildActivatorComponent(int slotColumns, IEnumerable<IconDescr> wildIndexes, int maxWildsPerReel,
			List<int> wildReelsIndexes, FooterComponent footer) : base(slotColumns, wildIndexes, maxWildsPerReel, wildReelsIndexes)
		{
			_footer = footer;
		}

		public override void Load(LoadContext context)
		{
			base.Load(context);
			_responseWrapper = context.ResponseWrapper;
		}

		protected override IReelAnimationActivator CreateWildActivator(GameEnvironment gameEnvironment, GameComponent[][] wilds,
			GameComponent animIconHolder, IReelAnimationNameConvention nameConvention = null)
		{
			return new Slot111WildActivator(wilds, gameEnvironment.ReelConfig.SymbolSize, animIconHolder as SceneObject, _wildIndexes, nameConvention, _footer, _responseWrapper);
		}
	}
}
