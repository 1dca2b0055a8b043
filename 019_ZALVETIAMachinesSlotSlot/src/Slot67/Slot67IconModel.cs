/*
 * Extends the symbol icon model with per-reel bonus icons, an icon-to-symbol lookup table and blur
 * effects driven by markers in the scene. Icon sends non-animated bonus ids to the per-reel bonus
 * icon and everything else to the base model. Both animated wrap overrides first run
 * CreateBlurWrap on the raw scene object and only then let the base class wrap it, so the blur is
 * set before wrapping. The render target and state machine dictionaries start empty and are
 * exposed for other code to fill and read.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Evtero.Components;
using Evtero.Graphics.Effects;
using ReelsEngine.V2ToV3Migration;
using Evtero.Scene.V2;
using Evtero.Scene.V3;

using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot67
{
	public class Slot67IconModel : ReelsEngine.SymbolIconModel
	{
		private const string StateMachineFormat = "stm_{0}";
		private const string RenderTargetFormat = "rt_{0}";
		private const string BonusIconFormat = "bonus_{0}";
		private const string AnimatedAction = "play";
		/// <summary>
		/// Matches a child id such as blur_5; the single digit 0 to 7 is captured as the blur
		/// radius.
		/// </summary>
		private const string BlurPattern = @"blur_(?<radius>[0-7])";
		public const string StopState = "stop";
		readonly int _reelCount;
		/// <summary>
		/// Each row is a pair searched by TryGetMappedIcon: the first column is the icon index and
		/// the second is the symbol index it maps to.
		/// </summary>
		readonly int[,] _iconMapping =
		{
			{2, 13},
			{3, 14},
			{4, 15},
			{5, 16},
			{6, 17},
		};
		readonly List<int> _bonusIds;
		readonly IDictionary<int, AbstractNode> _symbolRenderTargets;
		readonly IDictionary<int, AbstractNode> _complexRenderTargets;
		readonly IDictionary<AbstractNode, AbstractNode> _stateMachines;
		Dictionary<int, SceneObject> _bonusIcons;

		public Slot67IconModel(GameComponent iconsScene, GameComponent soundsScene, IIconNameConvention nameConvention, IList<Symbol> superSymbols, int reelCount, List<int> bonusIds, params string[] animationNames)
			: base(iconsScene, soundsScene, nameConvention, superSymbols, animationNames)
		{
			_reelCount = reelCount;
			_bonusIds = bonusIds;
			_complexRenderTargets = new Dictionary<int, AbstractNode>();
			_symbolRenderTargets = new Dictionary<int, AbstractNode>();
			_stateMachines = new Dictionary<AbstractNode, AbstractNode>();
		}

		public IDictionary<int, AbstractNode> SymbolRenderTargets
		{
			get { return _symbolRenderTargets; }
		}
		public IDictionary<AbstractNode, AbstractNode> StateMachines
		{
			get { return _stateMachines; }
		}

		/// <summary>
		/// Returns null when no render target is stored for the index.
		/// </summary>
		public AbstractNode GetComplexRenderTargetIcon(int index)
		{
			AbstractNode result;
			_complexRenderTargets.TryGetValue(index, out result);
			return result;
		}

	

		/// <summary>
		/// Linear scan over the rows, where GetUpperBound(0) + 1 is the row count, five here. Icon
		/// index 4 yields symbol 15 and true; an index with no row leaves -1 and returns false.
		/// </summary>
		public bool TryGetMappedIcon(int iconIndex, out int symbolIndex)
		{
			symbolIndex = -1;

			for (var i = 0; i < _iconMapping.GetUpperBound(0) + 1; i++)
			{
				if (iconIndex == _iconMapping[i, 0])
				{
					symbolIndex = _iconMapping[i, 1];
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Only bonus ids requested without animation use the reel-specific icon; every other
		/// request goes to the base lookup with 0 as its third argument.
		/// </summary>
		public GameComponent Icon(int reelIndex, int iconIndex, bool animated)
		{
			if (_bonusIds.Contains(iconIndex) && !animated)
				return (GameComponent) _bonusIcons[reelIndex];
			return base.Icon(iconIndex, animated, 0);
		}

		protected override GameComponent CreateAnimatedIconWrap(int index, GameComponent animatedIcon, string[] animationNames)
		{
			CreateBlurWrap(animatedIcon);
			return base.CreateAnimatedIconWrap(index, animatedIcon, animationNames);
		}

		protected override GameComponent CreateAnimatedSymbolWrap(Symbol symbol, GameComponent animatedSymbol, string[] animationNames)
		{
			CreateBlurWrap(animatedSymbol);
			return base.CreateAnimatedSymbolWrap(symbol, animatedSymbol, animationNames);
		}

		/// <summary>
		/// Only the first matching child is used, and it is removed after the loop so the children
		/// are not changed while being enumerated. For example, a child with id blur_3 gives the
		/// object a Blur with Radius 3 and is then removed; children with null ids are skipped.
		/// </summary>
		void CreateBlurWrap(GameComponent sceneObject)
		{
			var regex = new Regex(BlurPattern);
			GameComponent radiusHolder = null;
			foreach (var c in sceneObject.GetChildren())
			{
				var k = c.Id;
				if (k == null)
					continue;

				var match = regex.Match(k.ToString());
				if (match.Success)
				{
					var radiusGroup = match.Groups["radius"];
					sceneObject.GetRenderStates().Effect = new Blur(sceneObject.RenderSupport)
					{
						Radius = Convert.ToInt32(radiusGroup.Value)
					};
					radiusHolder = c;
					break;
				}
			}
			if (radiusHolder != null)
				sceneObject.RemoveChild(radiusHolder, ComponentRemoveMode.Silent);
		}
	}
}
