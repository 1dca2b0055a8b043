/*
 * Declares the board game welcome popup, a Unit-result popup with back navigation support, that
 * reports an empty reward line, sets a common title and attaches benefit nodes.
 */
using ZALVETIA.Common.UserInterface.Popups;
using Evtero;
using Evtero.Scene.V3;
using Slots.Common.Navigation;

namespace ZALVETIA.Common.UI.UserInterface.BoardGames
{
    public interface IBoardGameWelcomePopup : IPopupV3<Unit>, INavigationBackSupport    
    {      
       #region Public properties

        bool IsRewardLineEmpty { get; }
        #endregion

        #region Public methods
        void SetCommonTitle();

        void AttachBenefit(AbstractNode benefit);
		#endregion
    }
}
