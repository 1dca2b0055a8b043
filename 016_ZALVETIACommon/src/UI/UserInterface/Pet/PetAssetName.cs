/*
 * A one-member enum: Pet is 0, which is also the default value.
 */
namespace ZALVETIA.Common.UI.UserInterface.Pet
{
    public enum PetAssetName
    {
        Pet
    }
}
