/*
 * Reads one minigame round's XML config into patterns, state lists and data objects for the round
 * type. The constructor creates the lists and scene descriptions, then Init walks the root's child
 * elements once. Each "item" either sets a named setting or goes to ProcessConfigItem, which fills
 * the data object that ConfigReaderType selects. The win, lose, default and paytable elements
 * become RoundItemState lists through ReadState, and win states also get nested before/after
 * lists. IntroScene, FinishScene and ExecutorParameters elements pass to their own parsers. The
 * first win and first lose state keys are also stored in DataLobbyRound, and lobby readers send
 * other elements there too.
 */
using System;
using System.Collections.Generic;
using Evtero.Xml;
using System.Linq;

namespace ZALVETIA.Machines.Minigame.SmartMiniGameV2
{
    /// <summary>
    /// A named state pair collected from the children of a GlobalStates element.
    /// </summary>
    public class GlobalState
    {
        public string StateName { get; set; }
        public string StateValue { get; set; }

        public GlobalState(string name, string state)
        {
            StateName = name;
            StateValue = state;
        }
    }

    /// <summary>
    /// Holds everything parsed from a round config node. All values are set once by the
    /// constructor.
    /// </summary>
    public class ConfigReader
    {
        /// <summary>
        /// Decides which of the type-specific data objects ProcessConfigItem creates, and whether
        /// leftover elements reach DataLobbyRounds.
        /// </summary>
        private readonly ConfigReaderType ConfigReaderType;
        public int ItemsCount { get; set; }
        public string ItemPattern { get; private set; }
        public string DimPattern { get; private set; }
        public string WinPattern { get; private set; }
        public string Picks { get; private set; }
        public string PrizeTextPattern { get; private set; }
        public string PrizePattern { get; private set; }
        /// <summary>
        /// Holds the root's "state" attribute, or an empty string when that attribute is absent.
        /// </summary>
        public string GlobalState { get; private set; }
        public bool IgnoreUserSelection { get; private set; }
        public string ServerState { get; private set; }
        public int PicksAvailable { get; private set; }
        public bool IsNeedCenterRound { get; private set; }

        /// <summary>
        /// These lists keep document order. A second element of the same kind appends to the list
        /// instead of replacing it.
        /// </summary>
        public List<RoundItemState> WinStates { get; private set; }
        public List<RoundItemState> LoseStates { get; private set; }
        public List<RoundItemState> PaytableStates { get; private set; }
        public List<RoundItemState> DefaultStates { get; private set; }
        public List<GlobalState> GlobalStates { get; private set; }

        /// <summary>
        /// Taken from the paytable element's attributes. They stay unset if there is no paytable
        /// element.
        /// </summary>
        public string m_paytableContainer { get; private set; }
        public string m_paytableTextContainerPattern { get; private set; }
        public string GlobalStatesContainer { get; private set; }

        /// <summary>
        /// Holds one context per ExecutorParameters element, in document order.
        /// </summary>
        public List<ExecutorContext> executorContexts { get; private set; }

        public FinishSceneDescr FinishSceneDescription { get; private set; }
        public IntroSceneDescr IntroSceneDescription { get; private set; }

        //=============================Data Part=======================

        public DataWithFail DataWithFails { get; private set; }
        /// <summary>
        /// These stay null until an item with an unlisted name arrives for a reader type that
        /// creates them. Default and RoundLobby readers never create them.
        /// </summary>
        public DataWithNChoice DataWithNChoices { get; private set; }
        public DataWithoutUserSelection DataWithoutUserSelections { get; private set; }
        /// <summary>
        /// Unlike the other data objects, this one is created in the constructor for every reader
        /// type.
        /// </summary>
        public DataLobbyRound DataLobbyRounds { get; private set; }

        //=============================================================


        public ConfigReader(XmlNode config, ConfigReaderType configReaderType)
        {
            // The lists and descriptions must exist before Init runs, because Init only appends to
            // them or calls ParseConfig on them. ParseConfig overrides the defaults that the
            // descriptions start with.
            ConfigReaderType = configReaderType;
            WinStates = new List<RoundItemState>();
            LoseStates = new List<RoundItemState>();
            PaytableStates = new List<RoundItemState>();
            DefaultStates = new List<RoundItemState>();
            DataLobbyRounds = new DataLobbyRound();
            GlobalStates = new List<GlobalState>();
            executorContexts = new List<ExecutorContext>();
            IntroSceneDescription = new IntroSceneDescr();
            FinishSceneDescription = new FinishSceneDescr();

            Init(config);
        }

        private void Init(XmlNode config)
        {
            GlobalState = config.Attribute("state") != null ? config.Attribute("state") : string.Empty;
            foreach (XmlNode element in config.Elements())
            {
                if (element.Name == "item")
                {
                    var key = element.Attribute("name");

                    switch (key)
                    {
                        case "CenterRound":
                            {
                                bool isNeedCenter;
                                // TryParse leaves the flag false when the value is missing or is
                                // not "true" or "false".
                                bool.TryParse(element.Attribute("value"), out isNeedCenter);
                                IsNeedCenterRound = isNeedCenter;
                                break;
                            }
                        case "ItemsCount":
                            // int.Parse throws on a missing or non-numeric value, and so does
                            // PicksAvailable below. bool.Parse for IgnoreUserSelection throws on
                            // anything other than "true" or "false".
                            ItemsCount = int.Parse(element.Attribute("value"));
                            break;
                        case "ItemPattern":
                            ItemPattern = element.Attribute("value");
                            break;
                        case "WinPattern":
                            WinPattern = element.Attribute("value");
                            break;
                        case "PrizeTextPattern":
                            PrizeTextPattern = element.Attribute("value");
                            break;
                        case "PrizePattern":
                            PrizePattern = element.Attribute("value");
                            break;
                        case "DimStatePattern":
                            DimPattern = element.Attribute("value");
                            break;
                        case "IgnoreUserSelection":
                            IgnoreUserSelection = bool.Parse(element.Attribute("value"));
                            break;
                        case "server":
                            ServerState = element.Attribute("value");
                            break;
                        case "PicksAvailable":
                            PicksAvailable = int.Parse(element.Attribute("value"));
                            break;
                        case "Picks":
                            Picks = element.Attribute("value");
                            break;
                        default:
                            // Names not listed here go to the type-specific data objects. Each of
                            // them ignores names it does not know (a lobby's, its ItemSelectionPattern).
                            ProcessConfigItem(element.Attribute("name"), element.Attribute("value"));
                            if (ConfigReaderType == ConfigReaderType.RoundLobby)
                                DataLobbyRounds.InitParametor(element);
                            break;
                    }
                }
                else if (element.Name == "win")
                {
                    foreach (var state in element.Elements())
                    {
                        // Only win states read nested before/after lists. Lose, default and
                        // paytable states are flat.
                        var roundItemState = ReadState(state);
                        ParseRelativeStates(state, roundItemState);

                        WinStates.Add(roundItemState);
                    }
                    // The first win state's key becomes the lobby's WinSelectState for every
                    // reader type. This indexes the whole list, so a second win element still uses
                    // the first element's key. A win element with no children makes the index
                    // throw.
                    DataLobbyRounds.SetWinValues(WinStates[0].StateKey, true);
                }
                else if (element.Name == "lose")
                {
                    foreach (var state in element.Elements())
                    {
                        var roundItemState = ReadState(state);
                        LoseStates.Add(roundItemState);
                    }
                    // The first lose state's key is stored as WinNotSelectState, following the
                    // same first-entry rule as for wins.
                    DataLobbyRounds.SetWinValues(LoseStates[0].StateKey, false);
                }
                else if (element.Name == "default")
                {
                    foreach (var state in element.Elements())
                    {
                        var roundItemState = ReadState(state);
                        DefaultStates.Add(roundItemState);
                    }
                }
                else if (element.Name == "paytable")
                {
                    m_paytableContainer = element.Attribute("stateContainer");
                    m_paytableTextContainerPattern = element.Attribute("textContainer");

                    foreach (var state in element.Elements())
                    {
                        var roundItemState = ReadState(state);
                        PaytableStates.Add(roundItemState);
                    }

                }
                else if (element.Name == "GlobalStates")
                {
                    GlobalStatesContainer = element.Attribute("stateContainer");

                    foreach (var state in element.Elements())
                    {
                        var key = state.Attribute("state");
                        var value = state.Attribute("state");

                        GlobalStates.Add(new GlobalState(key, value));
                    }
                }
                else if (element.Name == "IntroScene")
                {
                    IntroSceneDescription.ParseConfig(element);
                }
                else if (element.Name == "FinishScene")
                {
                    FinishSceneDescription.ParseConfig(element);
                }
                else if (element.Name == "ExecutorParameters")
                {
                    // Each ExecutorParameters element becomes its own context, so one config can
                    // describe several.
                    var element1 = new ExecutorContext();
                    element1.ParseParameters(element);
                    executorContexts.Add(element1);
                }

                else if (ConfigReaderType == ConfigReaderType.RoundLobby)
                {
                    DataLobbyRounds.InitParametor(element);
                }
            }
        }

        /// <summary>
        /// Initializing Item Behaviors parametors
        /// </summary>
        /// /// <param name="key">Key to be checked to which pattern belonggggs</param>
        /// /// <param name="value">Pattern value</param>
        private void ProcessConfigItem(string key, string value)
        {
            // Default and RoundLobby readers create no data object here, so their extra item keys
            // are dropped here (a lobby's reach its lobby data in Init).
            switch (ConfigReaderType)
            {
                case ConfigReaderType.RoundWithFail:
                    if (DataWithFails == null) DataWithFails = new DataWithFail();
                    DataWithFails.InitParametor(key, value);
                    break;
                case ConfigReaderType.RoundWithNChoices:
                    if (DataWithNChoices == null) DataWithNChoices = new DataWithNChoice();
                    DataWithNChoices.InitParametor(key, value);
                    break;
                case ConfigReaderType.RoundWithoutUserSelections:
                    if (DataWithoutUserSelections == null) DataWithoutUserSelections = new DataWithoutUserSelection();
                    DataWithoutUserSelections.InitParametor(key, value);
                    break;
                // This combined type creates both objects and passes every key to both. Each one
                // keeps only the keys it knows, so "ServerItemCount" sets only
                // DataWithoutUserSelection.
                case ConfigReaderType.RoundWithNCoiseWithoutUserSelection:
                    if (DataWithNChoices == null) DataWithNChoices = new DataWithNChoice();
                    if (DataWithoutUserSelections == null) DataWithoutUserSelections = new DataWithoutUserSelection();

                    DataWithNChoices.InitParametor(key, value);
                    DataWithoutUserSelections.InitParametor(key, value);
                    break;
            }
        }


        /// <summary>
        /// Parsing States to be dimmed or undimmed
        /// </summary>
        /// /// <param name="root">Root node to be parsed</param>
        /// /// <param name="state">State to be set relative to</param>
        private static void ParseRelativeStates(XmlNode root, RoundItemState state)
        {
            // Only direct children named before or after are read. Each list is created the first
            // time its tag appears, so a state without that tag keeps a null list. Repeated tags
            // append to the same list.
            foreach (var ns in root.Elements())
            {
                if (ns.Name == "before")
                {
                    if (state.BeforeStates == null)
                        state.BeforeStates = new List<RoundItemState>();
                    foreach (var element in ns.Elements())
                    {
                        var roundItemState = ReadState(element);
                        state.BeforeStates.Add(roundItemState);
                    }
                }
                else if (ns.Name == "after")
                {
                    if (state.AfterStates == null)
                        state.AfterStates = new List<RoundItemState>();
                    foreach (var element in ns.Elements())
                    {
                        var roundItemState = ReadState(element);
                        state.AfterStates.Add(roundItemState);
                    }
                }
            }
        }

        /// <summary>
        /// Reading States
        /// </summary>
        /// /// <param name="stateNode">State node to be parsed</param>
        private static RoundItemState ReadState(XmlNode stateNode)
        {
            // The value is parsed as a long and throws if the attribute is missing or not a whole
            // number.
            var roundItemState = new RoundItemState
            {
                StateKey = stateNode.Attribute("state"),
                StateValue = long.Parse(stateNode.Attribute("value"))
            };
            string sound = stateNode.Attribute("sound");
            // Sound is assigned only when the attribute exists, so the initializer's value is kept
            // otherwise.
            if (sound != null)
                roundItemState.Sound = sound;
            return roundItemState;
        }


        #region ConfigClasses

        /// <summary>
        /// Settings for rounds with fail limits. It is filled only by the RoundWithFail reader
        /// type.
        /// </summary>
        public class DataWithFail
        {
            public int MaxFailCount { get; private set; }
            public string FailPattern { get; private set; }
            public string FailStatePattern { get; private set; }

            public void InitParametor(string key, string value)
            {
                switch (key)
                {
                    case "MaxFailCount":
                        // int.Parse throws on a non-numeric MaxFailCount value.
                        MaxFailCount = int.Parse(value);
                        break;
                    case "FailPattern":
                        FailPattern = value;
                        break;
                    case "FailStatePattern":
                        FailStatePattern = value;
                        break;
                }
            }
        }

        /// <summary>
        /// Settings for multiple-choice rounds. It is filled by the RoundWithNChoices and
        /// RoundWithNCoiseWithoutUserSelection reader types.
        /// </summary>
        public class DataWithNChoice
        {
            public string LeftObjectContainerPattern { get;private set; }
            public string LeftObjectPattern { get;private set; }
            public string ItemSelectedAnimationPattern { get; private set; }

            public void InitParametor(string key, string value)
            {
                switch (key)
                {
                    case "LeftObjectContainerPattern":
                        LeftObjectContainerPattern = value;
                        break;
                    case "LeftObjectPattern":
                        LeftObjectPattern = value;
                        break;
                    case "ItemSelectedAnimationPattern":
                        ItemSelectedAnimationPattern = value;
                        break;
                }
            }
        }

        /// <summary>
        /// Settings for rounds where the server picks the items.
        /// </summary>
        public class DataWithoutUserSelection
        {
            public string ItemStateToServer { get; private set; }
            public string ServerItemPattern { get; private set; }
            public int ServerItemCount { get; private set; }

            public void InitParametor(string key, string value)
            {
                switch (key)
                {
                    // The "ServerState" key fills ItemStateToServer here. It is separate from the
                    // reader's own "server" item, which ConfigReader stores in ServerState and
                    // which never reaches this object.
                    case "ServerState":
                        ItemStateToServer = value;
                        break;
                    case "ServerItemPattern":
                        ServerItemPattern =  value;
                        break;
                    case "ServerItemCount":
                        // int.Parse throws on a non-numeric count.
                        ServerItemCount = int.Parse(value);
                        break;
                }
            }
        }

        /// <summary>
        /// Holds the state names a lobby round uses for selected and unselected items after a win
        /// or a loss.
        /// </summary>
        public class DataLobbyRound
        {
            public string WinSelectState { get; private set; }
            public string WinNotSelectState { get; private set; }
            public string LoseSelectedState { get; private set; }
            public string LoseNotSelectedState { get; private set; }
            public string ItemSelectionPattern { get; private set; }

            public void InitParametor(XmlNode effect)
            {
                // The state comes from the first child element, and First() throws if there are
                // none.
                if (effect.Name == "loseSelected")
                {
                    LoseSelectedState = effect.Elements().First().Attribute("state");
                }
                else if (effect.Name == "loseNotSelected")
                {
                    LoseNotSelectedState = effect.Elements().First().Attribute("state");
                }

                // This is a separate check, not an else branch, so the same method also handles
                // the "item" elements that Init forwards.
                if (effect.Name == "item" && effect.Attribute("name") == "ItemSelectionPattern")
                {
                    ItemSelectionPattern = effect.Attribute("value");
                }
            }

            /// <summary>
            /// Init calls this with true for the first win state and false for the first lose
            /// state.
            /// </summary>
            internal void SetWinValues(string value, bool isSelected)
            {
                if (isSelected)
                    WinSelectState = value;
                else
                    WinNotSelectState = value;
            }
        }

        #endregion
    }
}
