namespace Slots.Common.API.Model.LobbyService.InApp
{
    /// <summary>
    /// A message the lobby service sends the user (an in-app banner): the image it shows.
    /// </summary>
    public class UserMessage
    {
        public string Url { get; set; }
    }
}
