namespace ZALVETIA.Common.Model.UserCenter.TabStateManager
{
    /// <summary>
    /// Remembers which tab of a user center screen was open last (the tabs named by T).
    /// </summary>
    public interface IUserCenterTabStateManager<T>
    {
        T TabState { get; }

        void SaveTabState(T tab);
    }
}
