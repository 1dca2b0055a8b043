namespace Evtero {
	/// <summary>
	/// A 3x3 matrix laid out row by row, the shape of a mat3 shader parameter (the colour
	/// transforms of Hue fill it).
	/// </summary>
	public struct Matrix3D {
		public float M11;
		public float M12;
		public float M13;
		public float M21;
		public float M22;
		public float M23;
		public float M31;
		public float M32;
		public float M33;

		public static readonly Matrix3D Identity = new Matrix3D { M11 = 1f, M22 = 1f, M33 = 1f };
	}
}
