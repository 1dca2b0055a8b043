/*
 * Describes the intro scene of a minigame: the scene file location, the play button name, the
 * state container with its intro animation, and two flags. The constructor sets defaults.
 * ParseConfig overrides them from an IntroScene element's attributes and named child items, in the
 * same way as the finish scene description.
 */
using System;
using Evtero.Xml;

namespace ZALVETIA.Machines.Minigame.SmartMiniGameV2
{
    public class IntroSceneDescr
    {
        public string ScenePath { get; private set; }
        public string SceneFile { get; private set; }
        public string PlayButton { get; private set; }

        public string IntroStateContainer { get; private set; }
        public string IntroAnimation { get; private set; }
        /// <summary>
        /// Background music defaults to false, while dimming defaults to true from the constructor.
        /// Both setters are public, so callers can change them after parsing.
        /// </summary>
        public bool IsBgMusicAvaible { get; set; }
        public bool DimIntroScene { get; set; }

        public IntroSceneDescr()
        {
            ScenePath = "bonus/intro/";
            SceneFile = "scene.object";
            PlayButton = "playBtn";
            IntroStateContainer = "popup";
            IntroAnimation = "anim";
            DimIntroScene = true;
        }

        public void ParseConfig(XmlNode effect)
        {
            // These two attributes replace their defaults on every parse, even when the attribute
            // is missing.
            IntroStateContainer = effect.Attribute("stateContainer");
            IntroAnimation = effect.Attribute("introAnimation");

            foreach (var element in effect.Elements())
            {
                var key = element.Attribute("name");

                switch (key)
                {
                    case "ScenePath":
                        ScenePath = element.Attribute("value");
                        break;
                    case "SceneFile":
                        SceneFile = element.Attribute("value");
                        break;
                    case "PlayButton":
                        PlayButton = element.Attribute("value");
                        break;
                    case "IsBgMusicAvaible":
                        bool isBgMusicAvailable;
                        // TryParse keeps the previous value when the text is not a boolean, unlike
                        // FinishSceneDescr, which throws on such text.
                        if(bool.TryParse(element.Attribute("value"), out isBgMusicAvailable))
                        IsBgMusicAvaible = isBgMusicAvailable;
                        break;
                    case "DimIntroScene":
                        bool dimIntroScene;
                        if (bool.TryParse(element.Attribute("value"), out dimIntroScene))
                            DimIntroScene = dimIntroScene;
                        break;
                }
            }
        }
    }
}
