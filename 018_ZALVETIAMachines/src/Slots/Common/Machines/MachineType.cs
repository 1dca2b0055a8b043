namespace Slots.Common.Machines
{
    /// <summary>The kind of game a plug-in is, as its game id (the mini games' is 1, the id each of them is made with).</summary>
    public static class MachineType
    {
        public const int MiniGame = 1;
    }
}
