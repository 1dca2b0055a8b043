/*
 * Lets an object receive the token that ties it to an owner.
 */
namespace SmartContent.Common.Ownership
{
    public interface IOwnership
    {
        void AddOwnershipToken(OwnershipToken ownershipToken);
    }
}
