/*
 * Fans one value out to each output in the array given at construction, in array order; an empty
 * array makes SetData do nothing.
 */
namespace Evtero.Scene.Outputs
{
    public class OutputGroup<T> : IOutput<T>
    {
        private readonly IOutput<T>[] _outputs;

        public OutputGroup(params IOutput<T>[] outputs)
        {
            _outputs = outputs;
        }
        public void SetData(T data)
        {
            for (int i = 0; i < _outputs.Length; i++)
            {
                _outputs[i].SetData(data);
            }
        }
    }
}
