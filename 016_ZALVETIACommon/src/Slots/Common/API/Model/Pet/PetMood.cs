namespace Slots.Common.API.Model.Pet
{
    /// <summary>
    /// How the user's pet feels, as the server reports it.
    /// </summary>
    public enum PetMood
    {
        Regular,
        Happy,
        Sleep
    }
}
