/*
 * Describes the finish scene of a minigame: where the scene file lives, the names of its texts,
 * buttons and checkbox, and the state container with its win and lose states. The constructor
 * fills in defaults, so a config without a FinishScene element still yields usable names.
 * ParseConfig then overrides the defaults from the element's attributes and its named child items.
 */
using System;
using Evtero.Xml;

namespace ZALVETIA.Machines.Minigame.SmartMiniGameV2
{
    public class FinishSceneDescr
    {
        public string FormulaWinText { get; private set; }
        public string FormulaLoseText { get; private set;}
        public string WinText { get; private set; }
        public string LoseText { get; private set; }
        public string CheckBox { get; private set; }
        public string BackButtonWin { get; private set; }
        public string BackButtonLose { get; private set; }

        public string FinishStateContainer { get; private set; }
        public string WinState { get; private set;}
        public string LoseState { get; private set; }

        public string ScenePath { get; private set; }
        public string SceneFile { get; private set; }
        /// <summary>
        /// Not set in the constructor, so it is false unless a config item turns it on.
        /// </summary>
        public bool IsBgMusicAvaible { get; private set; }

        /// <summary>
        /// These defaults apply when there is no FinishScene element, or when a named item is
        /// absent from it.
        /// </summary>
        public FinishSceneDescr()
        {
            FormulaWinText = "formula.text";
            FormulaLoseText = "formula.text";
            WinText = "totalwin.text";
            LoseText = "totalwin.text";
            CheckBox = "share.checkbox";
            BackButtonWin = "back.button";
            BackButtonLose = "back.button";
            FinishStateContainer = "elements";
            WinState = "win";
            LoseState = "lose";
            ScenePath = "bonus/win/";
            SceneFile = "scene.object";
        }

        public void ParseConfig(XmlNode effect)
        {
            // These three attributes replace their defaults whenever a FinishScene element is
            // parsed, even if the attribute is missing. The named items below change only what
            // they list.
            FinishStateContainer = effect.Attribute("stateContainer");
            WinState = effect.Attribute("winState");
            LoseState = effect.Attribute("loseState");

            foreach (var element in effect.Elements())
            {
                var key = element.Attribute("name");

                // Unknown names are ignored. If a name repeats, the later item wins.
                switch (key)
                {
                    case "formulaWin":
                        FormulaWinText = element.Attribute("value");
                        break;
                    case "formulaLose":
                        FormulaLoseText = element.Attribute("value");
                        break;
                    case "winText":
                        WinText = element.Attribute("value");
                        break;
                    case "loseText":
                        LoseText = element.Attribute("value");
                        break;
                    case "checkBox":
                        CheckBox = element.Attribute("value");
                        break;
                    case "backButtonWin":
                        BackButtonWin = element.Attribute("value");
                        break;
                    case "backButtonLose":
                        BackButtonLose = element.Attribute("value");
                        break;
                    case "ScenePath":
                        ScenePath = element.Attribute("value");
                        break;
                    case "SceneFile":
                        SceneFile = element.Attribute("value");
                        break;
                    case "IsBgMusicAvaible":
                        // Convert.ToBoolean gives false for null, accepts "true" or "false" in any
                        // case, and throws FormatException on other text.
                        IsBgMusicAvaible =  Convert.ToBoolean(element.Attribute("value"));
                        break;
                }

            }
        }
    }
}
