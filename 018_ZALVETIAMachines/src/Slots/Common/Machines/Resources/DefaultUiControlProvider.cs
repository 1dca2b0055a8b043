using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Slots.Common.Screen;

namespace Slots.Common.Machines.Resources
{
    /// <summary>
    /// Makes a slot's control through the slot's control factory (the names fill its resource's placeholders) and puts it
    /// at the place given; 442's feature controllers add it to their holders.
    /// </summary>
    public class DefaultUiControlProvider<T> where T : UiControl
    {
        private readonly ISlotUiControlFactory _controlFactory;

        public DefaultUiControlProvider(ISlotUiControlFactory controlFactory)
        {
            _controlFactory = controlFactory;
        }

        public async Task<T> CreateUiControlAsync(Vector2D position, CancellationToken token, params string[] names)
        {
            var control = await _controlFactory.CreateAndInitializeAsync<T>(names.Cast<object>().Prepend(token).ToArray());
            control.TransformModel.Position = position;
            return control;
        }
    }
}
