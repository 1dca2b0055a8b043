/*
 * Abstracts sending a spin request that asynchronously returns a SpinResponse or subtype.
 */
using System.Threading.Tasks;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ReelsEngine.BaseGame.GameStateMachine {
    public interface ISpinRequestor<TResponse> where TResponse: SpinResponse {
        Task<TResponse> DoRequest();
    }
}
