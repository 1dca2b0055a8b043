namespace AutomationApi.Navigator.Mapping
{
    /// <summary>
    /// The type name a node of the game reports to the tests.
    /// </summary>
    public interface ISceneTypeNameMapping
    {
        string GetName(object source);
    }
}
