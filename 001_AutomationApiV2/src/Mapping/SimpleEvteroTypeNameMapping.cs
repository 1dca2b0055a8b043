/*
 * Classifies a source object into a SceneType by runtime type checks, then turns that type into
 * the name string used by DTOs and containers.
 */
using Evtero.Scene.V2;
using AutomationApi.Navigator.Mapping;
using SceneApiV2 = Evtero.Scene.V2;


namespace AutomationApi.V2.Mapping{
    class SimpleEvteroTypeNameMapping: ISceneTypeNameMapping
    {
        public string GetName(object source)
		{
			return SceneTypeConverter.ToString(GetSceneType(source));
		}

		internal SceneType GetSceneType(object source)
		{
			// Checks run top to bottom and the first match wins, so a type that passes several
			// tests gets the earliest category. Any other SceneObject is a plain Container, and
			// anything that is neither a SceneObject nor a Game is Unknown.
			if (source is SceneObject){
				if(source is SceneApiV2.Widgets.AbstractButton)
					return SceneType.Button;

				if(source is SceneApiV2.SoundModelSceneObject)
					return SceneType.SoundModelContainer;

				if(source is SceneApiV2.Widgets.AbstractTextEdit)
					return SceneType.TextEdit;

				if(source is SceneApiV2.AbstractTextRendererSceneObject)
					return SceneType.TextContainer;

				if(source is SceneApiV2.VideoFrameSceneObject)
					return SceneType.VideoFrameContainer;

				if (source is SceneApiV2.SpriteRendererSceneObject ||
					source is SceneApiV2.TextureRendererSceneObject || 
					source is SceneApiV2.RenderTargetSceneObject ||
                    source is SceneApiV2.Blur2SceneObject ||
					source is SceneApiV2.Glow2SceneObject)

					return SceneType.GraphicsContainer;

				if(source is SceneApiV2.ParticleSceneObject)
					return SceneType.ParticleSystemContainer;

				return SceneType.Container;
			}

			if (source is Evtero.Game)
				return SceneType.Game;

			return SceneType.Unknown;
		}
    }
}
