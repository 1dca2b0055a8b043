namespace AutomationApi.Navigator.Container.CustomAttributes
{
    /// <summary>
    /// Attributes whose value a container computes instead of reading the source's member of that name.
    /// </summary>
    public interface ICustomAttributeProvider
    {
        bool IsCustomAttribute(string attribute);

        string GetValue(IGameComponentContainer container, string attribute);
    }
}
