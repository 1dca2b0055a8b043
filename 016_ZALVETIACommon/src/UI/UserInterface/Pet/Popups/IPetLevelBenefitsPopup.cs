/*
 * Pet level benefits popup that returns Evtero.Unit. It exposes the items holder and scrollbar
 * nodes, sets the level in the left, central and right columns, picks the highlighted column by a
 * state string, and shows progress as a current and a max int.
 */
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Widgets;
using Slots.Common.StagesBase;

namespace ZALVETIA.Common.UI.UserInterface.Pet.Popups
{
    public interface IPetLevelBenefitsPopup: IPopupV3<Evtero.Unit>
    {
        LinearLayoutGroupNode ItemsHolder { get; }
        NinePatchScrollBarNode ScrollBar { get; }
        ControlNode ScrollBarVertical { get; }

        void SetLeftColumnLevel(int level);
        void SetCentralColumnLevel(int level);
        void SetRightColumnLevel(int level);

        void SetHighlightedColumn(string state);

        void SetCurrentProgress(int currentProgress, int maxProgress);

        void SetPetLevel(int currentPetLevel);
    }
}
