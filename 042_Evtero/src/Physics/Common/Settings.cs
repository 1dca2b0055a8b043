namespace Evtero.Physics.Common
{
	/// <summary>
	/// Tuning constants of the physics world, in metres, kilograms and seconds.
	/// </summary>
	public static class Settings
	{
		public const float Epsilon = 1.192092896e-07f;
		public const float Pi = 3.14159265359f;
		public const int MaxManifoldPoints = 2;
		public const int MaxPolygonVertices = 8;
		/// <summary> Fattens tree proxies so small moves do not touch the tree. </summary>
		public const float AabbExtension = 0.1f;
		/// <summary> Predicts tree proxy movement from the body's displacement. </summary>
		public const float AabbMultiplier = 2.0f;
		public const float LinearSlop = 0.005f;
		public const float AngularSlop = 2.0f / 180.0f * Pi;
		/// <summary> Collision skin of polygons. </summary>
		public const float PolygonRadius = 2.0f * LinearSlop;
		public const float MaxLinearCorrection = 0.2f;
		public const float MaxAngularCorrection = 8.0f / 180.0f * Pi;
		public const float MaxTranslation = 2.0f;
		public const float MaxTranslationSquared = MaxTranslation * MaxTranslation;
		public const float MaxRotation = 0.5f * Pi;
		public const float MaxRotationSquared = MaxRotation * MaxRotation;
		/// <summary> How fast overlap is resolved: 1 removes it in one step, lower is softer. </summary>
		public const float Baumgarte = 0.2f;
		public const float VelocityThreshold = 1.0f;
		public const float TimeToSleep = 0.5f;
		public const float LinearSleepTolerance = 0.01f;
		public const float AngularSleepTolerance = 2.0f / 180.0f * Pi;

		/// <summary> Friction mixing: the geometric mean, so a frictionless fixture slides on anything. </summary>
		public static float MixFriction(float friction1, float friction2)
		{
			return (float)System.Math.Sqrt(friction1 * friction2);
		}

		/// <summary> Restitution mixing: the bouncier fixture wins. </summary>
		public static float MixRestitution(float restitution1, float restitution2)
		{
			return restitution1 > restitution2 ? restitution1 : restitution2;
		}
	}
}
