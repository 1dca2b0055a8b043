/*
 * Wraps a button whose first child holds the card's skins, tracks a CardState that starts at None,
 * and shows or hides the button while enabling or disabling it.
 */
using Evtero.Scene.V2;
using Evtero.Scene.V2.Widgets;

namespace ZALVETIA.Machines.Minigame.MiniGame75
{
    class Card
    {
        public AbstractButton Button { get; private set; }
        public SceneObject Skins { get; private set; }
        public CardState State;

        public Card(AbstractButton item)
        {
            Button = item;
            Skins = Button.Children[0];
            State = CardState.None;
        }

        public void SetActive(bool enable)
        {
            Button.Active = enable;
            Button.Visible = enable;
        }
    }
}
