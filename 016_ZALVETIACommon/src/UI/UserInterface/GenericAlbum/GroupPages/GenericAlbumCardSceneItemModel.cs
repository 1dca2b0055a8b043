using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;

namespace ZALVETIA.Common.UI.UserInterface.GenericAlbum.GroupPages
{
    /// <summary>
    /// One card place of an album group page: the holder the card is put in, and its checkbox (the
    /// states node, and the checkbox itself where the place has one).
    /// </summary>
    public class GenericAlbumCardSceneItemModel
    {
        public GenericAlbumCardSceneItemModel(ContainerNode cardHolder, CheckBoxNode checkBox, ControlNode checkBoxStateObject)
        {
            CardHolder = cardHolder;
            CheckBox = checkBox;
            CheckBoxStateObject = checkBoxStateObject;
        }

        public ContainerNode CardHolder { get; }

        public CheckBoxNode CheckBox { get; }

        public ControlNode CheckBoxStateObject { get; }
    }

    /// <summary>
    /// Which card numbers of a layout sit in the ace places (-1: the layout has no such place).
    /// </summary>
    public class CardSceneItemModelIndexMapping
    {
        public CardSceneItemModelIndexMapping(int firstAceIndex, int secondAceIndex, int thirdAceIndex)
        {
            FirstAceIndex = firstAceIndex;
            SecondAceIndex = secondAceIndex;
            ThirdAceIndex = thirdAceIndex;
        }

        public int FirstAceIndex { get; }

        public int SecondAceIndex { get; }

        public int ThirdAceIndex { get; }
    }
}
