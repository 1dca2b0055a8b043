/*
 * Loads dragon scene objects through the resource factory. StartLoadAsync picks a path pattern by
 * dragon type, fills in the index and loads on the thread pool under the shared cancellation
 * token. StartLoad loads one of two icon scenes synchronously.
 */
using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Evtero.Scene.V3;
using Slots.Common.Machines;

namespace ZALVETIA.Machines.Slot.Slot.Slot81
{
    internal class DragonChaseSceneLoader
    {
        private readonly Game _game;
        private readonly IResourceFactory _resourceFactory;
        private readonly CancellationTokenSource _cancellationTokenSource;

        private const string BLUE_DRAGON_PATH = @"slot/dragon/blue/way{0}.object";
        private const string RED_DRAGON_PATH = @"slot/dragon/red/way{0}.object";

        private const string START_DRAGONS_PATH = @"slot/dragon/start/dragon_{0}.object";

        private const string ANIMATION_BLUE_DRAGON_PATH = @"slot/dragon/blue_icon/scene.object";
        private const string ANIMATION_RED_DRAGON_PATH = @"slot/dragon/red_icon/scene.object";

        private const string FINISH_BLUE_DRAGON_PATH = @"slot/dragon/finish/dragon_{0}.object";

        public DragonChaseSceneLoader(Game game, IResourceFactory resourceFactory, CancellationTokenSource cancellationTokenSource)
        {
            _game = game;
            _resourceFactory = resourceFactory;
            _cancellationTokenSource = cancellationTokenSource;
        }

        public async Task<AbstractNode> StartLoadAsync(DragonsType dragonsType, int index)
        {
            try
            {
                var path = GetPathPattern(dragonsType);

                // For example, Blue with index 3 loads slot/dragon/blue/way3.object. The token
                // only stops a load that has not started yet, because Task.Run does not interrupt
                // a delegate that is already running.
                return await Task.Run(() => _resourceFactory.Load<AbstractNode>(string.Format(path, index)), _cancellationTokenSource.Token);
            }
            catch (TaskCanceledException)
            {
                // A cancelled token and an unlisted type from GetPathPattern both reach callers as
                // OperationCanceledException.
                throw new System.OperationCanceledException();
            }
        }

        public AbstractNode StartLoad(DragonsType dragonsType)
        {
            // Only Blue selects the blue icon; every other type, including StartFreeSpins and
            // FinishDragon, gets the red one.
            var path = dragonsType == DragonsType.Blue ? ANIMATION_BLUE_DRAGON_PATH : ANIMATION_RED_DRAGON_PATH;

            return _resourceFactory.Load<AbstractNode>(path);
        }

        private string GetPathPattern(DragonsType dragonsType)
        {
            switch (dragonsType)
            {
                case DragonsType.Blue:
                    return BLUE_DRAGON_PATH;
                case DragonsType.Red:
                    return RED_DRAGON_PATH;
                case DragonsType.StartFreeSpins:
                    return START_DRAGONS_PATH;
                case DragonsType.FinishDragon:
                    return FINISH_BLUE_DRAGON_PATH;
                default:
                    // This is thrown inside StartLoadAsync's try block, so an unlisted type is
                    // reported as a cancellation rather than as an argument error.
                    throw new TaskCanceledException();
            }
        }
    }
}
