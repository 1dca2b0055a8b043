namespace ZALVETIA.Machines.Minigame.MiniGame166
{
    /// <summary>One wheel of the progressive bonus as the server sends it: whether it plays and its sectors' values.</summary>
    public class WheelItem
    {
        public bool active;

        public double[] values;
    }
}
