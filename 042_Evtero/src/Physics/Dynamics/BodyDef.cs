namespace Evtero.Physics.Dynamics
{
	/// <summary>
	/// Static bodies never move, kinematic bodies move by their velocity only, dynamic bodies are
	/// moved by forces and contacts. The numbers are those of scene data.
	/// </summary>
	public enum BodyType
	{
		Static = 0,
		Kinematic = 1,
		Dynamic = 2
	}

	/// <summary> Everything needed to create a body; start from Default. </summary>
	public struct BodyDef
	{
		public BodyType Type;
		public Vector2D Position;
		public float Angle;
		public Vector2D LinearVelocity;
		public float AngularVelocity;
		public float LinearDamping;
		public float AngularDamping;
		public bool AllowSleep;
		public bool Awake;
		public bool FixedRotation;
		/// <summary> Continuous collision against dynamic bodies; kept with the body. </summary>
		public bool Bullet;
		public bool Active;
		public float GravityScale;
		/// <summary> The body's name in scene data. </summary>
		public string Id;
		public object UserData;

		public static readonly BodyDef Default = new BodyDef
		{
			Type = BodyType.Static,
			Position = Vector2D.Zero,
			Angle = 0.0f,
			LinearVelocity = Vector2D.Zero,
			AngularVelocity = 0.0f,
			LinearDamping = 0.0f,
			AngularDamping = 0.0f,
			AllowSleep = true,
			Awake = true,
			FixedRotation = false,
			Bullet = false,
			Active = true,
			GravityScale = 1.0f
		};
	}
}
