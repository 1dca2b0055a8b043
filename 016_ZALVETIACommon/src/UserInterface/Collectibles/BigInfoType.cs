/*
 * Big info kinds; Group is 0, the default value.
 */
namespace ZALVETIA.Common.UserInterface.Collectibles
{
	public enum BigInfoType
	{
        Group,
        Card,
        Character
	}
}
