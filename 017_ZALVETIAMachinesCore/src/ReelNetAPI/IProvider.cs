/*
 * Declares typed converters that redeclare the engine provider's ConvertObject and Map with new.
 * It also declares holders of current and previous responses, one of them writable through
 * PushNext, and a converter to StartGameResponse.
 */
namespace ZALVETIA.Machines.Core.ReelNetAPI
{
    public interface IProvider<Tin, Tout> : IProvider, ReelsEngine.BaseGame.ReelNetAPI.IProvider<Tin, Tout>
    {
        new Tout ConvertObject(Tin obj);

        new void Map(Tin source, Tout target);
    }

    public interface IResponseProvider<out T> where T : class
    {
        T Current { get; }
        T Previous { get; }
    }

    public interface IWritableResponseProvider<T> : IResponseProvider<T> where T : class
    {
        void PushNext(T response);
    }

    public interface IStartGameProvider<T> : IProvider<T, StartGameResponse>
    {
        new StartGameResponse ConvertObject(T obj);
    }
}
