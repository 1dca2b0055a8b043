namespace Slots.Common.API.Model.Machine
{
    /// <summary>The server's answer to a spin: its result, the kind of win, and the level rewards it brings.</summary>
    public class SpinGameResponse
    {
        public SpinResult spinResult;
        public string winType;
        public double experienceMultiplier;
        public object rewards;
        public object boostLevelUpInfo;
        public RateStatus RateStatusEnum;
    }
}
