/*
 * Turns containers that wrap scene objects or the game into DTOs, either one flat SceneDto per
 * container or a recursive SceneContainerDto tree. Each path first fills id, type, states and
 * flags from the scene object. SceneVisibilityHook then overwrites visibility with the container's
 * on-screen test in its coordinate system. The tree path also copies the result into container DTO
 * types and recurses through GetChildren.
 */
using AutomationApi.API.Dto;
using AutomationApi.API.Ext;
using AutomationApi.Navigator.Container;
using Evtero;
using Evtero.Fsm;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Widgets;
using System;
using Linq.Extras;
using System.Collections.Generic;
using System.Linq;
using AutomationApi.V2.API.Ext;
using AutomationApi.Navigator.Mapping;

namespace AutomationApi.V2.API
{
     partial class SceneDtoConverter : AutomationApi.API.ISceneDtoConverter
    {
        readonly ISceneTypeNameMapping _nameMapping;
        public SceneDtoConverter(ISceneTypeNameMapping nameMapping)
        {
            _nameMapping = nameMapping;
        }

        #region Conversion
        public List<SceneDto> Convert(List<IGameComponentContainer> containerList){
            return containerList.Select(Convert).ToList();
        }

		/// <summary>
		/// Text scene objects are checked before plain SceneObject, because they are SceneObjects
		/// too and would otherwise lose their text. An unsupported source throws ArgumentException.
		/// Children are converted depth-first, in GetChildren order.
		/// </summary>
		public SceneContainerDto ConvertTree(IGameComponentContainer container){
			SceneContainerDto dto = null;

			var coordinateSystem = container.GetCoordinateSystem();

			if (container.Source is AbstractTextRendererSceneObject)
                dto = ToTextContainerDto((SceneTextDto) SceneVisibilityHook(Convert((AbstractTextRendererSceneObject) container.Source, coordinateSystem), container, coordinateSystem));
			else if (container.Source is SceneObject)
                dto = ToContainerDto(SceneVisibilityHook(Convert((SceneObject) container.Source, coordinateSystem), container, coordinateSystem));

			if (container.Source is Game)
                dto = ToContainerDto(SceneVisibilityHook(Convert((Game) container.Source), container, coordinateSystem));

			if (dto == null)
				throw new ArgumentException("Could not convert " + container.GetType().FullName + " to SceneDto");

			dto.children = container.GetChildren().Select(ConvertTree).ToArray();

			return dto;
		}

		SceneDto Convert(Game game){
			return new SceneDto(){
				type = _nameMapping.GetName(game),
			};
		}

		SceneDto Convert(SceneObject scene, RectangleF coordinateSystem){
			return FillInFrom(new SceneDto(), scene );
		}

		SceneTextDto Convert(AbstractTextRendererSceneObject scene, RectangleF coordinateSystem){
			return (SceneTextDto) FillInFrom(new SceneTextDto() { text = scene.TextRenderer.Text }, scene);
		}

		/// <summary>
		/// Uses the same dispatch as ConvertTree, without children or container types. The text
		/// check must come before the SceneObject check here as well.
		/// </summary>
		SceneDto Convert(IGameComponentContainer container)
		{
			var coordinateSystem = container.GetCoordinateSystem();

            if (container.Source is AbstractTextRendererSceneObject)
                return SceneVisibilityHook(Convert((AbstractTextRendererSceneObject)container.Source, coordinateSystem), container, coordinateSystem);
            if (container.Source is SceneObject)
                return SceneVisibilityHook(Convert((SceneObject)container.Source, coordinateSystem), container, coordinateSystem);
            if (container.Source is Game)
				return SceneVisibilityHook(Convert((Game) container.Source), container, coordinateSystem);

			throw new ArgumentException("Could not convert " + container.GetType().FullName + " to SceneDto");
		}

		/// <summary>
		/// Copies the five shared fields into what and returns that same instance, which is why
		/// callers can cast the result back to the type they passed in. Text is not copied; the
		/// caller sets it.
		/// </summary>
		SceneDto FillInFrom(SceneDto what, SceneDto dto){
			what.id = dto.id;
			what.states = dto.states;
			what.touchable = dto.touchable;
			what.type = dto.type;
			what.visible = dto.visible;

			return what;
		}

		SceneDto FillInFrom(SceneDto dto, SceneObject scene){
			dto.id        = scene.Id;
			dto.touchable = scene.IsTouchable();
			dto.visible   = scene.IsVisible();
			dto.states    = CollectStates(scene.StateMachine).ToArray();
			dto.type      = _nameMapping.GetName(scene);

			return dto;
		}

		/// <summary>
		/// The on-screen result replaces the visible flag set by FillInFrom, and touchable is ANDed
		/// with it. For example, a touchable object that is off screen ends up with touchable =
		/// false.
		/// </summary>
		SceneDto SceneVisibilityHook(SceneDto dto, IGameComponentContainer container, RectangleF coordinateSystem){
			dto.visible   = container.IsVisibleOnScreen(coordinateSystem);
			dto.touchable = dto.touchable && dto.visible;

			return dto;
		}


		SceneContainerDto ToTextContainerDto(SceneTextDto dto){
			return (SceneTextContainerDto) FillInFrom(new SceneTextContainerDto(){ text = dto.text }, dto);
		}

		SceneContainerDto ToContainerDto(SceneDto dto){
			return (SceneContainerDto) FillInFrom(new SceneContainerDto(), dto);
		}
        #endregion
    }
}
