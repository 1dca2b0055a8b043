/*
 * Holds the element and attribute names that XmlMiniGameConfigurationReader looks up while parsing
 * the round configuration. The same string can serve several constants because each is read on a
 * different element. For example, "type" is read both on Round and on Component.
 */
namespace MinigameEngine.Core.Configuration
{
	/// <summary>
	/// The constant hold all constant strings used in round configuration
	/// </summary>
	public class MiniGameConfigurationConstrants
	{
		/// <summary>The rounds node name</summary>
		public const string RoundsNodeName = "Rounds";

		public const string RoundNodeName = "Round";

		public const string CommonNameAttributeKey = "name";
		public const string ComponentType = "type";
		/// <summary>
		/// Read on a Round element, while ComponentType is read on a Component element.
		/// </summary>
		public const string RoundType = "type";
		public const string Jump = "jump";
		public const string RoundScene = "scene";
		public const string RoundSceneAlign = "sceneAlign";

		public const string RoundReturns = "return";

		/// <summary>The components node</summary>
		public const string RoundComponents = "Components";

		public const string RoundComponent = "Component";
		public const string ComponentPlaceholder = "PlaceHolder";
		public const string ComponentTemplate = "Template";

		public const string ComponentCreate = "Creation";

		/// <summary>
		/// Read on both Template and PlaceHolder elements, together with count and sourceScene.
		/// </summary>
		public const string ComponentTemplateValue = "value";
		/// <summary>
		/// Read only on the Creation element.
		/// </summary>
		public const string ComponentCreateTemplate = "template";
		public const string ComponentTemplateCount = "count";
		public const string ComponentTemplateSourceScene = "sourceScene";
		public const string ComoponentBehaviour = "behaviour";
		public const string ComponentInterval = "interval";

		/// <summary>
		/// Looked up under each Round; TemplatesExecute is looked up under the root's Templates
		/// element.
		/// </summary>
		public const string ComponentExecute = "Execute";
		public const string ComponentSourceId = "sourceId";
		public const string SendValue = "sendValue";
		public const string DimPercent = "dimPercent";

		public const string TemplatesNodeName = "Templates";
		public const string TemplatesExecute = "Execute";
		public const string ParametersNodeName = "Parameters";
		public const string ParameterNodeName = "Parameter";

		public const string IsFinalRound = "isFinalRound";
	}
}
