/*
 * Before the base begins, StartValue is drawn between Min and Max by a random source shared per T,
 * and it is left unchanged when no such source exists.
 */
using Evtero.Utils;

namespace Evtero.Actions.Interval;

public class DiscreteRandomProperty<T> : DiscreteProperty<T> {
    public T Min;
    public T Max;

    public override void Begin() {
        if (RandomValue != null) {
            RandomValue.Get(Min, Max, out StartValue);
        }

        base.Begin();
    }


    private static readonly IRandomValue<T> RandomValue = RandomValueFactory.DefaultFactory.GetRandomValue<T>();
}
