namespace Facebook.Common.Model
{
    /// <summary>
    /// The signed-in Facebook user, known by id.
    /// </summary>
    public class FacebookUser
    {
        public FacebookUser(string id)
        {
            Id = id;
        }

        public string Id { get; }

        public override string ToString() => $"FacebookUser {Id}";
    }
}
