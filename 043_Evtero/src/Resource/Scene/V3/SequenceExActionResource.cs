
/*
 * Container action that adds a time-function type code and its float parameters to the inherited
 * Children.
 */
namespace Evtero.Resource.Scene.V3;

public class SequenceExActionResource : ActionContainerResource
{
	public int TimeFunctionType;

	public float[] TimeFunctionParameters;
}
