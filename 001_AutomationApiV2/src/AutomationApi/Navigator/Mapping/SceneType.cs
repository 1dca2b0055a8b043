namespace AutomationApi.Navigator.Mapping
{
    /// <summary>
    /// The kinds of node the tests tell apart.
    /// </summary>
    public enum SceneType
    {
        Unknown,
        Game,
        Container,
        Button,
        SoundModelContainer,
        TextEdit,
        TextContainer,
        VideoFrameContainer,
        GraphicsContainer,
        ParticleSystemContainer,
    }
}
