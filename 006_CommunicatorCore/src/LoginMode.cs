namespace Communicator.Core
{
    /// <summary>
    /// Login based on
    /// </summary>
    public enum LoginMode
    {
        //None
        None = 0,
        //Standalone and the rest default methods
        Standalone = 1,
        //Facebook
        Facebook = 2,
    }
}
