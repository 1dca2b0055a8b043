/*
 * Contract for parsing scene, animation and effects resources from a stream; SceneResource here
 * means the V1 type through the using alias.
 */
using Evtero.Resource.Scene.V1;
using Evtero.Resource.Scene.V2;
using SceneResource = Evtero.Resource.Scene.V1.SceneResource;
using System.IO;

namespace Evtero.Media
{
	public interface ISceneV1ResourceProvider
	{
        SceneResource GetSceneResource(Stream stream);
        Animation[] GetAnimationsResource(Stream stream);
        EffectsResource GetEffectResource(Stream stream);
    }
}
