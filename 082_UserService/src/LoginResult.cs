/*
 * Immutable login outcome. The constructor takes firstRegistration before sessionCreated, the
 * reverse of the order the properties are declared.
 */
namespace UserService
{
    public class LoginResult
    {
        public bool SessionCreated { get; }

        public bool FirstRegistration { get; }

        public LoginResult(bool firstRegistration, bool sessionCreated)
        {
            FirstRegistration = firstRegistration;
            SessionCreated = sessionCreated;
        }
    }
}
