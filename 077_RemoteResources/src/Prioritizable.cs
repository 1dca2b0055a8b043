/*
 * Pairs an id with an integer priority in public fields.
 */
namespace RemoteResources
{
    public class Prioritizable<TId>
    {
        public TId Id;
        public int Priority;
    }
}
