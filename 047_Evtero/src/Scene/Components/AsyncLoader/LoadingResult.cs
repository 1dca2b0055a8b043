/*
 * Pairs a load's result with its status; the component passes default as Result for every status
 * but Loaded.
 */
namespace Evtero.Scene.Components.AsyncLoader
{
    public struct LoadingResult<TResult>
    {
        public TResult Result;
        public LoadingResultStatus LoadingStatus;

        public LoadingResult(TResult result, LoadingResultStatus loadingStatus)
        {
            Result = result;
            LoadingStatus = loadingStatus;
        }
    }
}
