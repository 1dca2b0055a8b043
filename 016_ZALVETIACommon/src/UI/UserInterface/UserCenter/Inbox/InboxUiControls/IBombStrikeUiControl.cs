
/*
 * Declares a bomb strike inbox control fed by a nested bonus DTO.
 */
namespace ZALVETIA.Common.UI.UserInterface.UserCenter.Inbox.InboxUiControls
{
	public interface IBombStrikeUiControl
	{
		void SetBonus(NewBonusDto.BombStrikeBonusDto bonus);
		void SetUserName(string name);
		void SetActivatedState();
	}
}
