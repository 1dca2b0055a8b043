namespace Slots.Common.API.Model.Machine
{
    /// <summary>A bet feature the server offers (a bet value, a bet multiplier...): its id, level, value and type name.</summary>
    public class GameFeature
    {
        public int id;
        public int levelId;
        public double value;
        public string type;
    }
}
