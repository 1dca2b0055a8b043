/*
 * Registry of typed converters: register one provider per input-output pair, fetch it by that
 * pair, then convert into a new object or map onto an existing target.
 */
namespace ReelsEngine.BaseGame.ReelNetAPI {
    public interface IProviderFactory {
        void Register<TIn, TOut>(IProvider<TIn,TOut> provider);
        IProvider<Tin, Tout> GetProvider<Tin, Tout>();
        void Clear();
    }

    public interface IProvider<Tin, Tout> : IProvider {
        Tout ConvertObject(Tin obj);
        void Map(Tin source, Tout target);
    }

    public interface IStartGameProvider<T> : IProvider<T, StartGameResponse> {
        new StartGameResponse ConvertObject(T obj);
    }
}
