/*
 * Three dragon states as an enum, with Sleepy as the default value zero.
 */
namespace ZALVETIA.Common.DragonRun.Models
{
    public enum DragonRunDragonState
    {
        Sleepy,
        Angry,
        Furious
    }
}
