using Evtero.Ext;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot {
    // ReSharper disable InconsistentNaming
    public enum NamedJackpot
    {
        /// <summary>
        /// None lies outside the tiers and has no text key.
        /// </summary>
        None = -1,
        /// <summary>
        /// Later tiers count up from 0 in declared order.
        /// </summary>
        [Value("mini")]  Mini = 0,
        [Value("minor")] Minor,
        [Value("major")] Major,
        [Value("grand")] Grand,
        [Value("maxi")]  Maxi,
        [Value("mega")]  Mega,
        [Value("super")] Super,
        [Value("social")] Social,
        SocialBooster,
        // The social jackpot's battles (Slot450's wheel wins them: their amount comes with the spin's answer).
        BATTLE,
        FULL_BATTLE,
        // Slot450's fifth tier, above its grand.
        ULTIMATE,

        // The names other machines give the social jackpot (a machine's type mapping gives Social for the id
        // that its popup then compares with SocialJackpot).
        [Value("social")] SocialJackpot = Social,
        [Value("social")] JackpotSocial = Social,
        [Value("social")] Jackpot = Social,
        // 408's and 409's builders' name for it (409's jackpot module registers its one social jackpot item as Social's).
        [Value("social")] MeowWheelJackpot = Social,

        // The tiers as the social jackpots' machines (369, 450) spell them (an alias's text is its tier's, whichever
        // name the runtime gives the value).
        [Value("mini")]  MINI = Mini,
        [Value("minor")] MINOR = Minor,
        [Value("major")] MAJOR = Major,
        [Value("grand")] GRAND = Grand,
        [Value("mega")]  MEGA = Mega,
        // 369's builder's name for its mega social jackpot (its jackpot module registers it as MEGA).
        [Value("mega")]  Slot369MegaJackpot = Mega
    }
    // ReSharper restore InconsistentNaming
}
