namespace Evtero.Scene.V2.Builders.V2
{
    /// <summary>
    /// What a signal rule is made from: the signal's name, the object that raises it and the
    /// values it must carry.
    /// </summary>
    public struct SignalRuleContext
    {
        public string SignalName;
        public object SignalSource;
        public object[] Params;
    }
}
