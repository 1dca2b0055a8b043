namespace Slots.Common.Authentication.Model
{
    /// <summary>
    /// The kind of credential an account holds.
    /// </summary>
    public enum CredentialType
    {
        NonTransactionable,
        Facebook
    }
}
