/*
 * Flattens a list of execute containers into one list of once-executers, in list order. A
 * LinkedState container yields a single LinkedStateExecute built on a fresh copy of the machine,
 * with the container's action name and initial flag. Other containers supply their own executers
 * through GetExecuter, using the shared scene, parameters and dynamic actions.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;

namespace ZALVETIA.Machines.Minigame.SmartMiniGameV2
{
    public class ExecuteContainerList : List<ExecuteContainer>
    {
        public List<IOnceExecute> Executers(StateMachineExecute machine, GameComponent scene
            , object[] parameters, Dictionary<string, AbstractAction> dynamicActions)
        {
            return this.SelectMany<ExecuteContainer, IOnceExecute>(wrapper =>
            {
                if (wrapper.Type == ExecuteType.LinkedState)
                {
                    return new[]
                    {
                        new LinkedStateExecute(machine.Copy(false), scene, parameters, wrapper.ActionName, wrapper.IsInitial)
                    };
                }
                else
                {
                    return wrapper.GetExecuter(scene, parameters, dynamicActions);
                }
            }).ToList();
        }
    }
}
