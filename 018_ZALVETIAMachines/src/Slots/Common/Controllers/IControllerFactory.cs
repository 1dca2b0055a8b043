using System.Threading.Tasks;

namespace Slots.Common.Controllers
{
    /// <summary>
    /// Makes a flow's controllers (a bonus game's, as Slot455's main controller and its play worker ask for them): a
    /// controller of the type, given its parameters, is built (made and initialized) when asked.
    /// </summary>
    public interface IControllerFactory
    {
        IControllerBuilder<T> CreateEx<T>(object parameters) where T : class;
    }

    /// <summary>A controller asked of the factory, built when asked.</summary>
    public interface IControllerBuilder<T> where T : class
    {
        Task<T> BuildAsync();
    }
}
