/*
 * Plugs Slot68's own scatter-pay game into the shared scatter-pay component by overriding its
 * factory, which builds a Slot68ScatterPay from inherited state.
 */
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Scatter;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot68
{
    class Slot68ScatterPayComponent : ScatterPayComponent
    {
        public Slot68ScatterPayComponent(ScatterType scatterType, FooterComponent footerComponent) : base(scatterType, footerComponent)
        {
        }

        protected override AbstractScatterGame CreateScatterGame(ScatterType scatterType)
        {
            // The new game is kept in the inherited scene field as well as returned.
            _scatterPayScene = new Slot68ScatterPay(_env, _footer, _game, _scatterType);
            return _scatterPayScene;
        }
    }
}
