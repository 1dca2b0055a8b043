/*
 * Reads slot/map.xml from package storage into five name-to-value maps and answers lookups by
 * section type. The constructor opens the file, and LoadMap replaces each map with the entries
 * under its element: machine, scatter, freespins, paytable and bonus. GetValue folds many section
 * types onto one map, so those sections share a single key space. When reading throws, the
 * exception is swallowed and any map not yet filled stays empty, so its lookups return null.
 */
using ZALVETIA.Common.UI;
using Evtero;
using Evtero.Content;
using Evtero.Storage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Slots.Common;
using Slots.Common.DeviceInfo;
using Slots.Common.Machines;
using System.Collections.Generic;
using System.IO;
using Evtero.Xml;

namespace ZALVETIA.Machines
{
    public class PluginConfiguration
    {
        /// <summary>
        /// Each map starts empty, so lookups work even when no map file loads.
        /// </summary>
        private Dictionary<string, string> m_machineMap = new Dictionary<string, string>();
        private Dictionary<string, string> m_scatterMap = new Dictionary<string, string>();
        private Dictionary<string, string> m_freespinMap = new Dictionary<string, string>();
        private Dictionary<string, string> m_paytableMap = new Dictionary<string, string>();
        private Dictionary<string, string> m_bonusConfiguration = new Dictionary<string, string>();

        public PluginConfiguration(IStorage storage)
        {
            try
            {
                // OpenStream may return null; the check below then skips loading, and using
                // accepts a null resource.
                using (Stream mapFileStream = storage.OpenStream("slot/map.xml"))
                {
                    if (mapFileStream != null)
                    {
                        LoadMap(mapFileStream);
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        private void LoadMap(Stream packageStream)
        {
            // The Xml is disposed only after all five sections have been read.
            using (Xml xml = Xml.Load(packageStream))
            {
                var root = xml.Root;
                m_machineMap = FillMap(root, "machine");
                m_scatterMap = FillMap(root, "scatter");
                m_freespinMap = FillMap(root, "freespins");
                m_paytableMap = FillMap(root, "paytable");
                m_bonusConfiguration = FillMap(root, "bonus");
            }
        }

        /// <summary>
        /// Collects name and value attribute pairs from the direct children of the element called
        /// name. A missing section gives an empty map, and a child missing either attribute is
        /// skipped. For example, a machine child with name "reels" and value "5" maps reels to 5.
        /// Two children with the same name make Add throw, which the constructor's catch swallows,
        /// ending the load.
        /// </summary>
        private static Dictionary<string, string> FillMap(XmlNode root, string name)
        {
            var result = new Dictionary<string, string>();
            var node = root.Element(name);
            if (node != null)
            {
                foreach (var element in node.Elements())
                {
                    var key = element.Attribute("name");
                    var value = element.Attribute("value");
                    if (key != null && value != null)
                    {
                        result.Add(key, value);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns null when the key is absent. Types without a case throw ArgumentOutOfRangeException;
        /// the bonus section's values are also read through BonusConfiguration.
        /// </summary>
        public string GetValue(ConfigurationSectionType type, string key)
        {
            // Every case sets keyNum through TryGetValue's out parameter, so it needs no
            // initializer.
            string keyNum;
            switch (type)
            {
                // All of these section types read the machine map, so a key resolves to the same
                // entry under any of them.
                case ConfigurationSectionType.MachineMap:
                // The older video slot reads the machine's settings under the names of its sections.
                case ConfigurationSectionType.Glb:
                case ConfigurationSectionType.BaseConfiguration:
                case ConfigurationSectionType.Machine:
                case ConfigurationSectionType.Scene:
                case ConfigurationSectionType.Slot:
                case ConfigurationSectionType.VideoSlots:
                case ConfigurationSectionType.video:
                case ConfigurationSectionType.None:
                case ConfigurationSectionType.Font:
                case ConfigurationSectionType.Resource:
                case ConfigurationSectionType.Mechanics:
                case ConfigurationSectionType.CommonGame:
                case ConfigurationSectionType.MachineSpecific:
                // 9's thimbles read their cups' count under the name of their own section.
                case ConfigurationSectionType.ThimbleGameValues:
                    {
                        m_machineMap.TryGetValue(key, out keyNum);
                        break;
                    }
                // Scatter and ScatterMap share the scatter map.
                case ConfigurationSectionType.ScatterMap:
                case ConfigurationSectionType.Scatter:
                    {
                        m_scatterMap.TryGetValue(key, out keyNum);
                        break;
                    }
                // Only FreespeenMap reads the freespins section.
                case ConfigurationSectionType.FreespeenMap:
                    {
                        m_freespinMap.TryGetValue(key, out keyNum);
                        break;
                    }
                case ConfigurationSectionType.PaytableMap:
                // The video slot's paytable reads its buttons' names under the name of its section.
                case ConfigurationSectionType.IconsPaytable:
                    {
                        m_paytableMap.TryGetValue(key, out keyNum);
                        break;
                    }
                case ConfigurationSectionType.Bonus:
                    {
                        m_bonusConfiguration.TryGetValue(key, out keyNum);
                        break;
                    }
                // Any other enum value throws instead of returning null, so a new section type
                // needs a case here before it can be looked up.
                default: throw new System.ArgumentOutOfRangeException("type");
            }
            return keyNum;
        }

        /// <summary>
        /// Returns the field itself, so changes made through it show up in GetValue.
        /// </summary>
        public Dictionary<string, string> PaytableConfiguration
        {
            get { return m_paytableMap; }
        }

        public Dictionary<string, string> BonusConfiguration
        {
            get { return m_bonusConfiguration; }
        }
    }
}
