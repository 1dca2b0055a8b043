namespace ReelsEngine
{
	/// <summary>
	/// Describes an icon with a special role on the reels (a wild, a long icon): its index, how
	/// many lines it spans and free-form properties.
	/// </summary>
	public class IconDescr
	{
		public int IconIndex { get; }

		/// <summary>
		/// Lines the icon covers on a reel; 1 for a plain icon.
		/// </summary>
		public int Length { get; }

		/// <summary>
		/// True for an icon spanning several lines.
		/// </summary>
		public bool IsLong => Length > 1;

		public string[] Props { get; set; }

		public IconDescr(int iconIndex, int length = 1)
		{
			IconIndex = iconIndex;
			Length = length;
			Props = new string[0];
		}
	}
}
