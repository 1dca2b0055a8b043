/*
 * Parses an ExecutorParameters XML element into a method name and a list of state parameters, and
 * turns them into arguments for one round result. ParseParameters stores the element's
 * stateContainer as MethodName and adds one StateFieldDescription per child, with empty strings
 * for missing attributes. GetParameters picks each parameter's Win or Lose format string depending
 * on whether the amount is positive, and fills in the selection. RuntimeActions is a
 * name-to-action map that this class exposes for callers to fill.
 */
using System.Collections.Generic;
using Evtero.Actions;
using Evtero.Xml;
using Slots.Common.API.Model.Machine;
using System.Linq;

namespace ZALVETIA.Machines.Minigame.SmartMiniGameV2
{
    public class ExecutorContext
    {
        private readonly List<StateFieldDescription> m_parameters = new List<StateFieldDescription>();
        private readonly Dictionary<string, AbstractAction> m_runtimeActions = new Dictionary<string, AbstractAction>();

        public string MethodName { get; set; }

        public virtual object[] GetParameters(BonusLevelResponse response)
        {
            // An amount above 0 selects Win, and zero or less selects Lose. With Win "item{0}_win"
            // and selection 3, the argument becomes "item3_win".
            return m_parameters.Select(param => response.amount > 0 ? string.Format(param.Win, response.userSelection) : string.Format(param.Lose, response.userSelection)).Cast<object>().ToArray();
        }

        public virtual object[] GetParameters(int selection, double amount)
        {
            // Applies the same rule as the response overload, for callers that already have the
            // selection and amount.
            return m_parameters.Select(param => amount > 0 ? string.Format(param.Win, selection) : string.Format(param.Lose, selection)).Cast<object>().ToArray();
        }

        public Dictionary<string, AbstractAction> RuntimeActions
        {
            get { return m_runtimeActions; }
        }

        public StateFieldDescription this[int index]
        {
            // Throws when index is outside 0 to Count-1.
            get { return m_parameters[index]; }
        }

        public int Count
        {
            get { return m_parameters.Count; }
        }

        /// <summary>
        /// Repeated calls append to the existing parameters and overwrite MethodName.
        /// </summary>
        public void ParseParameters(XmlNode element)
        {
            MethodName = element.Attribute("stateContainer");

            foreach (var state in element.Elements())
            {
                var parameter = new StateFieldDescription
                {
                    Win = ParseProperty(state, "win"),
                    Lose = ParseProperty(state, "lose"),
                    Value =  ParseProperty(state, "value"),
                    Key = ParseProperty(state, "name"),
                    ExtraWin = ParseProperty(state, "extraWin"),
                    ExtraLose = ParseProperty(state, "extraLose"),
                    Undefined = ParseProperty(state, "undefined"),
                    WinDim = ParseProperty(state, "winDim"),
                    LoseDim = ParseProperty(state, "loseDim"),
                    Selection = ParseProperty(state, "selection")
                };

                m_parameters.Add(parameter);
            }
        }

        private static string ParseProperty(XmlNode e, string key)
        {
            string attr = e.Attribute(key);
            // Missing attributes become empty strings, so string.Format in GetParameters gets an
            // empty format and returns an empty string instead of throwing.
            return attr != null ? attr : string.Empty;
        }
    }

    public class StateFieldDescription
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public string Win { get; set; }
        public string Lose { get; set; }
        public string Undefined { get; set; }
        public string ExtraWin { get; set; }
        public string ExtraLose { get; set; }
        public string WinDim { get; set; }
        public string LoseDim { get; set; }
        public string Selection { get; set; }
    }
}
