namespace Slots.Common.RewardsCommon
{
    /// <summary>
    /// A reward icon's holder that shows its icon in a pocket or over the content.
    /// </summary>
    public interface IIconPocketStates
    {
        void SetPocketState();

        void SetRegularState();
    }
}
