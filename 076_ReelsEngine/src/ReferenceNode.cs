/*
 * A control node that copies the incoming custom models into its own buffer, puts its own
 * TransformModel in the transform slot, and passes that buffer to the base update.
 */
using Evtero;
using Evtero.Scene.V3;
using Evtero.Models;


namespace ReelsEngine
{
	public class ReferenceNode : ControlNode
	{
		readonly AbstractModel[] _customModels;

		public ReferenceNode( Game game, int capacity = 0 )
			: base( game, capacity )
		{
			_customModels = new AbstractModel[ModelsRegistrator.DefaultModelsRegistrator.ModelsCount];
		}

		public override void Update( GameTime time, TransformModel transformModel, AbstractModel[] customModels )
		{
			_customModels.CopyFrom( customModels );
			_customModels[TransformModel.IntType] = TransformModel;

			base.Update( time, transformModel, _customModels );
		}
	}
}
