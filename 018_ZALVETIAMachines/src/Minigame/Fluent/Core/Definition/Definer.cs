/*
 * A plain alias table mapping names to values, where each name may be set only once and a repeat
 * throws.
 */
using System;
using System.Collections.Generic;


namespace ZALVETIA.Machines.Minigame.Fluent.Core.Definition
{
    public class Definer : IDefiner
    {
        private readonly Dictionary<string,string> nameToVal =new Dictionary<string, string>();

        public IDefiner The(string name, string value)
        {
            if(nameToVal.ContainsKey(name)) throw new ArgumentException("The alias was already setted");
            nameToVal.Add(name, value);
            return this;
        }

        /// <summary>
        /// Unknown names resolve to themselves, so callers can pass either an alias or a literal
        /// value.
        /// </summary>
        public string Eval(string name)
        {
            return nameToVal.ContainsKey(name) ? nameToVal[name] : name;
        }
    }
}
