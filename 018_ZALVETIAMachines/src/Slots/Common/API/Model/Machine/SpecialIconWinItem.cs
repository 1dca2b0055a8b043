namespace Slots.Common.API.Model.Machine
{
    /// <summary>A prize tier of the special icons' re-spins (machine 212's panel): the icons it takes, its win and whether it is won.</summary>
    public class SpecialIconWinItem
    {
        public int IconsCount { get; set; }

        public long WinAmount { get; set; }

        public bool Won { get; set; }
    }
}
