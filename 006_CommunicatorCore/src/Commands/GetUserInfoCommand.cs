/*
 * Member-less command: an instance carries no data beyond its type.
 */
namespace Communicator.Core.Commands
{
    public class GetUserInfoCommand
    {
    }
}
