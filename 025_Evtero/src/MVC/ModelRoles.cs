namespace Evtero.MVC
{
    /// <summary>
    /// What a model is asked for about a cell: its data, the type of view it needs, or its order.
    /// </summary>
    public static class ModelRoles
    {
        public const int Data = 0;
        public const int Type = 1;
        public const int Order = 2;
    }
}
