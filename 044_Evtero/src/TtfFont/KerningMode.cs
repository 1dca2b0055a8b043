/*
 * Selects between default, unfitted and unscaled kerning.
 */
namespace Evtero.TtfFont
{
    public enum KerningMode
    {
        KerningDefault,
        KerningUnfitted,
        KerningUnscaled
    }
}
