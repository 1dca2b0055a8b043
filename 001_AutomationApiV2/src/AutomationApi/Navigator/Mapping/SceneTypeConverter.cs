namespace AutomationApi.Navigator.Mapping
{
    public static class SceneTypeConverter
    {
        /// <summary>
        /// The name that the DTOs carry for a kind of node: the member's own name, e.g. "Button".
        /// </summary>
        public static string ToString(SceneType type)
        {
            return type.ToString();
        }
    }
}
