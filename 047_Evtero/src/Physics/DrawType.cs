namespace Evtero.Physics
{
	/// <summary>
	/// What a physics debug draw listener draws; the values are DrawListener's flag bits.
	/// </summary>
	[System.Flags]
	public enum DrawType : uint
	{
		Shape = Common.DrawListener.ShapeBit,
		Joint = Common.DrawListener.JointBit,
		Aabb = Common.DrawListener.AabbBit,
		Pair = Common.DrawListener.PairBit,
		CenterOfMass = Common.DrawListener.CenterOfMassBit
	}
}
