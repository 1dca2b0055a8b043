/*
 * Stores aliases that may each be defined on one or more named areas, and resolves them back to
 * values and areas. On(...) hands out a writer that shares this object's dictionary, so every The
 * call made through it lands in the same table. An alias keeps one value across all its areas, and
 * the writer only ever adds areas to it. Readers then use Eval for the value, AreasFor or AreaFor
 * for where it lives, and Areas for every area used by any alias.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Machines.Minigame.Fluent.Core.Definition
{
    public class OnAreasDefiner : IOnSingleAreaDefiner, IOnAreasDefiner
    {
        private readonly Dictionary<string, Definition> nameToDifinition = new Dictionary<string, Definition>();

        public IEnumerable<string> Areas
        {
            get
            {
                // Union of every alias's areas with duplicates removed, copied to an array so
                // later definitions don't change a set already returned.
                return nameToDifinition.Values.SelectMany(x => x.Areas).Distinct().ToArray();
            }
        }

        public IEnumerable<string> AreasFor(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }
            if (!nameToDifinition.ContainsKey(name))
            {
                throw new ArgumentException(string.Format("The alias \"{0}\" was not defined", name), "name");
            }

            return nameToDifinition[name].Areas;
        }

        /// <summary>
        /// The alias must be defined, since an unknown name throws from the dictionary indexer, and
        /// it must sit on exactly one area; an alias defined on both main and bonus throws here.
        /// </summary>
        public string AreaFor(string name)
        {
            var areas = nameToDifinition[name].Areas;
            if (areas.Count > 1)
            {
                throw new ArgumentException(string.Format("The alias \"{0}\" was defined on multiply areas", name), "name");
            }
            return areas.First();
        }

        public string Eval(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }
            return nameToDifinition.ContainsKey(name) ? (nameToDifinition[name].Value) : name;
        }

        public IDefiner On(string area)
        {
            return new DefinitionOnAreas(nameToDifinition, area);
        }

        public IDefiner On(params string[] areas)
        {
            return new DefinitionOnAreas(nameToDifinition,areas);
        }

        /// <summary>
        /// One alias entry: its value and the areas it is defined on, kept in definition order.
        /// </summary>
        private class Definition
        {
            public readonly List<string> Areas = new List<string>();
            public string Value { get; set; }
            public bool IsSingleAreaDefinition { get; set; }
        }

        private class DefinitionOnAreas : IDefiner
        {
            private readonly Dictionary<string, Definition> nameToDifinition;
            private readonly string[] areas;

            public DefinitionOnAreas(Dictionary<string, Definition> nameToDifinition, params string[] areas)
            {
                if (nameToDifinition == null) throw new ArgumentNullException("nameToDifinition");
                if (areas == null) throw new ArgumentNullException("areas");

                this.nameToDifinition = nameToDifinition;
                this.areas = areas;
            }

            /// <summary>
            /// The first call for a name creates the entry with this value; later calls must pass
            /// an equal value and only areas not yet listed. Example:
            /// On("main","bonus").The("btn","b{0}") gives the areas main and bonus. A later
            /// On("extra") with the same value appends extra. On("main").The("btn","x") throws
            /// because the value differs, and On("main").The("btn","b{0}") throws because main is
            /// already taken.
            /// </summary>
            public IDefiner The(string name, string value)
            {
                if (!nameToDifinition.ContainsKey(name))
                {
                    nameToDifinition.Add(name, new Definition { Value = value });
                }
                var definition = nameToDifinition[name];

                if (definition.Value != value)
                {
                    throw new ArgumentException(string.Format("The alias \"{0}\" with different value was already defined", name), "value");
                }

                var intersectionArea = areas.Where(area => definition.Areas.Contains(area)).FirstOrDefault();
                if (intersectionArea != null)
                {
                    throw new ArgumentException(string.Format("The alias \"{0}\" was already defined on the area \"{1}\"", name, intersectionArea));
                }
                definition.Areas.AddRange(areas.Where(x => !definition.Areas.Contains(x)));
                return this;
            }
        }
    }
}
