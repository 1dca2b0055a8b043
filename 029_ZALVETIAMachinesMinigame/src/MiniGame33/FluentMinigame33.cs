/*
 * Scripts a bonus game on an IFluentEngine: a hero choice, then four jewel stages, then a final
 * totem pick, built from name-to-asset tables and response handlers. DefineBehaviour wires the
 * flow. The hero response sets the Hero and HeroSound fields that every later handler reads. Each
 * jewel response goes through ProcessCurrentLevel with its Levels entry, where a nonzero pick
 * activates the next choice and a zero pick ends the game. ParseJewelItems turns the server's
 * value list into per-item states and texts, which the handlers reveal in two animated passes with
 * the picked item first. The totem response always finishes as a win after a rain animation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Minigame.Fluent;
using ZALVETIA.Machines.Minigame.Fluent.Core;
using ZALVETIA.Machines.Minigame.Fluent.Core.Data;
using ZALVETIA.Machines.Minigame.Fluent.Core.Definition;
using ZALVETIA.Machines.Minigame.Fluent.Core.Engine;
using Evtero.Ext;
using Evtero.Utils;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Minigame.MiniGame33
{
    public class FluentMiniGame33 : IFluentMiniGame
    {
        private const string LevelMessageFirstLine = "Choose a jewel!";

        private const string LevelMessage = "A fake will release the {0}!";

        private const string LastLevelMessageFirstLine = "You made it!";

        private const string LastLevelMessage = "Choose a golden idol!";

        private const string ChoseAHero = "ChoseAHero";

        private const string Underworld = "Underworld";

        private const string RainScene = "RainScene";

        private const string HeroSkin = "HeroSkin";

        private const string TotalWin = "TotalWin";

        private const string LevelInfoFirstLine = "LevelInfoFirstLine";

        private const string LevelInfoSecondLine = "LevelInfoSecondLine";

        private const string Rain = "Rain";

        private const string RunRain = "RunRain";

        private const string Boy = "Boy";

        private const string Girl = "Girl";

        private const string Tiger = "Tiger";

        private const string Snake = "Snake";

        private const string Gorilla = "Gorilla";

        private const string Spider = "Spider";

        private const string TigerGate = "TigerGate";

        private const string SnakeGate = "SnakeGate";

        private const string SpiderGate = "SpiderGate";

        private const string GorillaGate = "GorillaGate";

        private const string ItemsAnimation = "ItemsAnimation";

        private const string ItemsAnimationRun = "ItemsAnimationRun";

        private const string ItemsAnimationReset = "ItemsAnimationReset";

        private const string HeroItems = "HeroItems";

        private const string GreenItemsPlace = "GreenItemsPlace";

        private const string BlueItemsPlace = "BlueItemsPlace";

        private const string PurpureItemsPlace = "PurpureItemsPlace";

        private const string RedItemsPlace = "RedItemsPlace";

        private const string GreenItems = "GreenItems";

        private const string BlueItems = "BlueItems";

        private const string PurpureItems = "PurpureItems";

        private const string RedItems = "RedItems";

        private const string TotemItems = "TotemItems";

        private const string RunToBlueItems = "RunToBlueItems";

        private const string RunToPurpureItems = "RunToPurpureItems";

        private const string RunToRedItems = "RunToRedItems";

        private const string RunToTotemItems = "RunToTotemItems";

        private const string RunFromBlueItems = "RunFromBlueItems";

        private const string RunFromPurpureItems = "RunFromPurpureItems";

        private const string RunFromRedItems = "RunFromRedItems";

        private const string HideShadow = "HideShadow";

        private const string Attack = "Attack";

        private const string Hide = "Hide";

        private const string ShadowOnBlueItems = "ShadowOnBlueItems";

        private const string ShadowOnPurpureItems = "ShadowOnPurpureItems";

        private const string ShadowOnRedItems = "ShadowOnRedItems";

        private const string ShadowOnTotemItems = "ShadowOnTotemItems";

        private const string SelectACharachter = "SelectACharachter";

        private const string Rainning = "Rainning";

        private const string Congratulations = "Congratulations";

        private const string Background = "Background";

        private const string TotemBackground = "TotemBackground";

        private const string CongratulationsOnLoose = "CongratulationsOnLoose";

        private const string ChooseAHeroBackground = "ChooseAHeroBackground";

        private const string GorillaAttack = "GorillaAttack";

        private const string Loose = "Loose";

        private const string Win = "Win";

        private const string JackPotWin = "JackPotWin";

        private const string Wheep = "Wheep";

        private const string MovingDoor = "MovingDoor";

        private const string SnakeAttack = "SnakeAttack";

        private const string SnakeGoBack = "SnakeGoBack";

        private const string TigerGoBack = "TigerGoBack";

        /// <summary>
        /// Key of the hero scene object, "Boy" or "Girl", set by ProcessChooseAHero. It stays null
        /// until the hero response is handled, and every later stage animates it.
        /// </summary>
        private string Hero;

        /// <summary>
        /// Looping sound tied to the hero: "Wheep" for the boy, an empty string for the girl. Level
        /// handlers stop it while the hero moves and start it again before the next pick.
        /// </summary>
        private string HeroSound;

        public void DefineBehaviour(IFluentEngine engine)
        {
            // Preloads the same file that DefineScenes registers as "Underworld", the scene used
            // for all jewel and totem stages.
            engine.Preload("bonus/round1/scene.object");
            // The handlers below are only registered here; nothing runs until the engine raises
            // OnStart or delivers a response for a choice key.
            engine.OnStart += delegate
            {
                engine.ChangeScene("ChoseAHero");
                engine.PlaySound("ChooseAHeroBackground", loop: true);
                // Allows one pick among the hero items; its server response is routed to the
                // HeroItems handler registered below.
                engine.ActivateSingleChoice("HeroItems");
            };
            engine.OnChoice("HeroItems", delegate
            {
                engine.PlaySound("SelectACharachter");
            });
            engine.OnResponseFor("HeroItems", delegate(ServerResponse response)
            {
                ProcessChooseAHero(response.ServerMessage, engine);
            });
            // Each jewel stage looks up its Level under the same key it is registered with. Only
            // the red stage passes isLastButOneRound, because the totem stage follows it.
            engine.OnResponseFor("GreenItems", delegate(ServerResponse response)
            {
                ProcessCurrentLevel(response.ServerMessage, engine, Levels["GreenItems"]);
            });
            engine.OnResponseFor("BlueItems", delegate(ServerResponse response)
            {
                ProcessCurrentLevel(response.ServerMessage, engine, Levels["BlueItems"]);
            });
            engine.OnResponseFor("PurpureItems", delegate(ServerResponse response)
            {
                ProcessCurrentLevel(response.ServerMessage, engine, Levels["PurpureItems"]);
            });
            engine.OnResponseFor("RedItems", delegate(ServerResponse response)
            {
                ProcessCurrentLevel(response.ServerMessage, engine, Levels["RedItems"], isLastButOneRound: true);
            });
            engine.OnResponseFor("TotemItems", delegate(ServerResponse response)
            {
                // Totem stage: the same reveal as ProcessCurrentLevel but with no losing branch
                // and no place objects. ParseJewelItems never gives a totem the gold state.
                string[] itemStates = ParseJewelItems("TotemItems", "TotemItems", response.ServerMessage, engine);
                // notSelectedStates keeps every state except those ending in _selected, which
                // become empty strings; selectedStates is the reverse, so each slot carries its
                // state in exactly one of the two arrays.
                string[] notSelectedStates = (from x in itemStates
                    select x.EndsWith("_selected") ? string.Empty : x).ToArray();
                string[] selectedStates = (from x in itemStates
                    select x.EndsWith("_selected") ? x : string.Empty).ToArray();
                engine.ChangeState("TotemItems", selectedStates);
                // Three chained animation runs: the first with the picked totem revealed, the
                // second with the others, and a third run before the rain object is added and
                // played.
                engine.ChangeState("ItemsAnimation", "ItemsAnimationRun").Then(delegate
                {
                    engine.ChangeState("ItemsAnimation", "ItemsAnimationReset");
                    engine.ChangeState("TotemItems", notSelectedStates);
                    engine.ChangeState("ItemsAnimation", "ItemsAnimationRun").Then(delegate
                    {
                        engine.ChangeState("ItemsAnimation", "ItemsAnimationReset");
                        engine.ChangeState("ItemsAnimation", "ItemsAnimationRun").Then(delegate
                        {
                            engine.AddToCurrentScene("Rain");
                            engine.ChangeState("Rain", "RunRain");
                            engine.PlaySound("Rainning").Then(delegate
                            {
                                engine.ChangeState("Rain", "default");
                                engine.StopSounds();
                                // Runs once the rain sound ends, finishing as winning with the
                                // server's totalWin and totalbet; the losing finish also sets
                                // neverLoose.
                                engine.Finish(new FinishResult(response.ServerMessage.totalWin, response.ServerMessage.totalbet, isWinning: true, neverLoose: true));
                            });
                        });
                    });
                });
            });
        }

        private void ProcessChooseAHero(BonusLevelResponse response, IFluentEngine engine)
        {
            // A userSelection of 1 picks the boy. Any other value picks the girl, including a
            // restored ITEM_COLOR other than 1.
            bool isBoy = response.userSelection == 1;
            Hero = (isBoy ? "Boy" : "Girl");
            HeroSound = (isBoy ? "Wheep" : string.Empty);
            // Replaces the hero-choice music with the looping level music and starts the hero's
            // loop on top of it.
            engine.StopSound("ChooseAHeroBackground");
            engine.PlaySound("Background", loop: true);
            engine.PlaySound(HeroSound, loop: true);
            engine.ChangeScene("Underworld");
            // Sets up the first (green) stage: the total shows 0 and the message names the tiger,
            // which guards that stage's gate in Levels.
            engine.ChangeText("TotalWin", "0");
            engine.ChangeText("LevelInfoFirstLine", "Choose a jewel!");
            engine.ChangeText("LevelInfoSecondLine", string.Format("A fake will release the {0}!", "tiger"));
            // Added after ChangeScene, so the hero object goes into the Underworld scene.
            engine.AddToCurrentScene(Hero);
            // Resets the shared item animation so the green stage's first ItemsAnimationRun starts
            // from the default state.
            engine.ChangeState("ItemsAnimation", "ItemsAnimationReset");
            engine.ActivateSingleChoice("GreenItems");
        }

        private void ProcessCurrentLevel(BonusLevelResponse response, IFluentEngine engine, Level level, bool isLastButOneRound = false)
        {
            // Win is computed from the picked value that ParseJewelItems also reads: any nonzero
            // value at userSelection lets the hero advance.
            bool isWin = IsWin(response);
            string[] itemStates = ParseJewelItems(level.CurrentItems, level.CurrentItems, response, engine);
            string[] notSelectedStates = (from x in itemStates
                select x.EndsWith("_selected") ? string.Empty : x).ToArray();
            string[] selectedStates = (from x in itemStates
                select x.EndsWith("_selected") ? x : string.Empty).ToArray();
            // First pass: the place and item objects receive only the picked item's state, then
            // the shared item animation runs.
            engine.ChangeState(level.CurrentItemsPlaces, selectedStates);
            engine.ChangeState(level.CurrentItems, selectedStates);
            engine.ChangeState("ItemsAnimation", "ItemsAnimationRun").Then(delegate
            {
                engine.ChangeState("ItemsAnimation", "ItemsAnimationReset");
                // Second pass, after the animation: the remaining items are revealed on places and
                // items. The win or loss branch waits for this change to complete.
                engine.ChangeState(level.CurrentItemsPlaces, notSelectedStates);
                engine.ChangeState(level.CurrentItems, notSelectedStates).Then(delegate
                {
                    if (isWin)
                    {
                        // Win branch: the beast hides, and the gate hides with the door sound.
                        // After that the hero runs to the next stage and the shadow over it opens.
                        engine.ChangeState(level.Beast, "Hide");
                        engine.PlaySound(level.BeastHideSound);
                        engine.PlaySound("MovingDoor");
                        engine.ChangeState(level.Gate, "Hide").Then(delegate
                        {
                            engine.StopSound(HeroSound);
                            engine.ChangeState(Hero, level.HeroRunTo);
                            engine.ChangeState(level.Shadow, "HideShadow").Then(delegate
                            {
                                // Texts for the next stage come from the current level's entry;
                                // for example, the green entry announces the snake for the blue
                                // stage.
                                engine.ChangeText("LevelInfoFirstLine", level.LevelMessageFirstLine);
                                engine.ChangeText("LevelInfoSecondLine", level.LevelMessageSecondLine);
                                // Only the red stage switches to the totem music, just before the
                                // totem choice becomes active.
                                if (isLastButOneRound)
                                {
                                    engine.StopSound("Background");
                                    engine.PlaySound("TotemBackground", loop: true);
                                }
                                engine.PlaySound(HeroSound, loop: true);
                                // Activating the next choice lets the next pick happen; its
                                // response reaches the handler registered for NextItems in
                                // DefineBehaviour.
                                engine.ActivateSingleChoice(level.NextItems);
                            });
                        });
                        // Returning here makes the loss steps below run only for a zero pick.
                        return;
                    }

                    // Loss branch: the gate plays its attack state, the beast attacks and the hero
                    // runs back. When that run ends, every sound stops and the game finishes as
                    // not winning.
                    engine.PlaySound("MovingDoor");
                    engine.ChangeState(level.Gate, "Attack").Then(delegate
                    {
                        engine.StopSound(HeroSound);
                        engine.PlaySound(level.BeastAttackSound);
                        engine.ChangeState(level.Beast, "Attack");
                        engine.ChangeState(Hero, level.HeroRunFrom).Then(delegate
                        {
                            engine.StopSounds();
                            engine.Finish(new FinishResult(response.totalWin, response.totalbet, isWinning: false, neverLoose: true));
                        });
                    });
                });
            });
        }

        /// <summary>
        /// Requires userSelection to be a valid index into values. A zero value is the fake: with
        /// values [0, 30, 100], selection 0 loses and selection 1 or 2 wins.
        /// </summary>
        private static bool IsWin(BonusLevelResponse response)
        {
            return response.values[response.userSelection] != 0;
        }

        /// <summary>
        /// Shows the running total and every item's value, plays the pick sound and returns one
        /// state name per item. items controls the totem handling and itemsText names the objects
        /// that receive the texts; every caller passes the same key for both.
        /// </summary>
        private static string[] ParseJewelItems(string items, string itemsText, BonusLevelResponse response, IFluentEngine engine)
        {
            engine.ChangeText("TotalWin", response.amount.ToCommaSeparatedString());
            //Is winning
            bool isWin = IsWin(response);
            bool isTotemItems = items == TotemItems;
            bool isJackpot = response.values[response.userSelection] == response.jackpot;
            // When the picked value equals jackpot on a jewel stage, every nonzero, non-jackpot
            // item gets val_selected instead of val. Those items then also fall into the callers'
            // selectedStates and are revealed in the first pass.
            string defaultState = isJackpot && !isTotemItems ? "val_selected" : "val";
            // Per item: zero gives collect, the jackpot value gives gold outside the totem stage,
            // and anything else gets the default. Example: values [0, 30, 100] with jackpot 100
            // and selection 1 give collect, val_selected, gold; selection 2 gives collect,
            // val_selected, gold_selected.
            string[] states = (from x in response.values.Cast<int>()
                select (x == 0) ? "collect" : ((x == response.jackpot && !isTotemItems) ? "gold" : defaultState)).ToArray();
            string[] texts = (from x in response.values
                select x.ToCommaSeparatedString()).ToArray();
            // The picked item's state always gets the _selected suffix, which is how callers split
            // it from the rest; a zero pick becomes collect_selected.
            states[response.userSelection] += "_selected";
            // Plays JackPotWin for a winning jackpot pick or any winning totem pick, Win for other
            // nonzero picks, and Loose for a zero pick.
            engine.PlaySound((isWin ? (isJackpot | isTotemItems) : false) ? "JackPotWin" : (isWin ? "Win" : "Loose"));
            // One text per item, each value formatted with ToCommaSeparatedString, zeros included.
            engine.ChangeText(itemsText, texts);
            return states;
        }

        public void DefineSounds(IDefiner define)
        {
            // Maps each sound key used with PlaySound and StopSound to an .ogg path under bonus/.
            // The empty strings used by some Level entries and by the girl's HeroSound are not
            // among these keys.
            define.The("SelectACharachter", As("bonus/select a charachter.ogg")).The("Rainning", As("bonus/item_big_win_01.ogg")).The("Congratulations", As("bonus/bonus_congrats_pop_up.ogg")).The("Background", As("bonus/bonus_game_music_loop_1.ogg")).The("TotemBackground", As("bonus/bonus_game_music_loop_final_stage.ogg")).The("CongratulationsOnLoose", As("bonus/bonus_game_over_pop_up_loop_sound.ogg")).The("ChooseAHeroBackground", As("bonus/bonus_game_welcome.ogg"))
                .The("GorillaAttack", As("bonus/bonus_gorilla_attacking.ogg"))
                .The("Loose", As("bonus/bonus_item_lose.ogg"))
                .The("Win", As("bonus/bonus_item_win_2.ogg"))
                .The("JackPotWin", As("bonus/special-item win.ogg"))
                .The("Wheep", As("bonus/bonus_man_with_wheep.ogg"))
                .The("MovingDoor", As("bonus/bonus_moving_door.ogg"))
                .The("SnakeAttack", As("bonus/bonus_snake_attack.ogg"))
                .The("SnakeGoBack", As("bonus/bonus_snakego_back.ogg"))
                .The("TigerGoBack", As("bonus/bonus_tiger_go_back.ogg"));
        }

        public void DefineScenes(IDefiner define)
        {
            // Registers two full scenes, the hero choice and Underworld, plus the HeroSkin and
            // RainScene areas from which DefineSceneObjects takes the hero and rain objects.
            define.The("ChoseAHero", As("bonus/round0/scene.object")).The("Underworld", As("bonus/round1/scene.object")).The("HeroSkin", As("bonus/round1/heros")).The("RainScene", As("bonus/round1/rain"));
        }


        public void DefineSceneObjects(IOnSingleAreaDefiner define)
        {
            // Boy and Girl are defined in the HeroSkin area; ProcessChooseAHero adds the chosen
            // one to the current scene by this key.
            define.On("HeroSkin").The("Boy", As("man_main")).The("Girl", As("girl_main"));
            define.On("RainScene").The("Rain", As("rain"));
            // Names containing {0} are patterns for numbered objects, one per item, and receive
            // the per-item arrays passed to ChangeState. Gates 0 to 3 belong to the tiger, snake,
            // spider and gorilla in stage order, and shadows 1 to 4 cover the blue, purple, red
            // and totem stages.
            define.On("Underworld").The("TotalWin", As("total_win")).The("LevelInfoFirstLine", As("level_info_1")).The("LevelInfoSecondLine", As("level_info_2")).The("ItemsAnimation", As("item_anim")).The("Tiger", As("tiger"))
                .The("Snake", As("snake"))
                .The("Spider", As("spider"))
                .The("Gorilla", As("gorilla"))
                .The("GreenItemsPlace", As("Item_green_place_{0}"))
                .The("BlueItemsPlace", As("Item_blue_place_{0}"))
                .The("PurpureItemsPlace", As("Item_purple_place_{0}"))
                .The("RedItemsPlace", As("Item_red_place_{0}"))
                .The("TigerGate", As("gate_0"))
                .The("SnakeGate", As("gate_1"))
                .The("SpiderGate", As("gate_2"))
                .The("GorillaGate", As("gate_3"))
                .The("ShadowOnBlueItems", As("shadow_1"))
                .The("ShadowOnPurpureItems", As("shadow_2"))
                .The("ShadowOnRedItems", As("shadow_3"))
                .The("ShadowOnTotemItems", As("shadow_4"));
        }

        public void DefineChoices(IOnSingleAreaDefiner define)
        {
            // Each choice key maps to a numbered object pattern, and its server response is routed
            // by this key to the matching OnResponseFor handler.
            define.On("ChoseAHero").The("HeroItems", As("item_{0}"));
            define.On("Underworld").The("GreenItems", As("Item_green_{0}")).The("BlueItems", As("Item_blue_{0}")).The("PurpureItems", As("Item_purple_{0}")).The("RedItems", As("Item_red_{0}"))
                .The("TotemItems", As("totem_{0}"));
        }

        public void DefineStates(IOnAreasDefiner define)
        {
            // Boy and Girl share the run states. The animation numbers are offset by stage:
            // running to blue uses round1_run_in, while running away at blue uses round2_run_out.
            define.On("Boy", "Girl").The("RunFromBlueItems", As("round2_run_out")).The("RunFromPurpureItems", As("round3_run_out")).The("RunFromRedItems", As("round4_run_out")).The("RunToBlueItems", As("round1_run_in"))
                .The("RunToPurpureItems", As("round2_run_in"))
                .The("RunToRedItems", As("round3_run_in"))
                .The("RunToTotemItems", As("round4_run_in"));
            define.On("Rain").The("RunRain", As("win"));
            // HideShadow plays a shadow's open animation, lifting it when the hero moves to the
            // stage it covers.
            define.On("ShadowOnBlueItems", "ShadowOnPurpureItems", "ShadowOnRedItems", "ShadowOnTotemItems").The("HideShadow", As("open"));
            // Passes the raw names without As, which has the same effect because As returns its
            // input.
            define.On("ItemsAnimation").The("ItemsAnimationRun", "run").The("ItemsAnimationReset", "default");
            // Beasts and gates share the Attack and Hide states, so a Level's Beast or Gate can
            // name any of these keys.
            define.On("Tiger", "Snake", "Gorilla", "Spider", "TigerGate", "SnakeGate", "GorillaGate", "SpiderGate").The("Attack", As("attack")).The("Hide", As("hide"));
        }

        /// <summary>
        /// Identity function: As(x) returns x unchanged, so each definition reads as a key paired
        /// with an asset name.
        /// </summary>
        private static readonly Func<string, string> As = delegate (string x)
        {
            return x;
        };

        /// <summary>
        /// One entry per jewel stage, keyed by that stage's choice name. The totem stage has no
        /// entry because its handler finishes the game directly.
        /// </summary>
        private readonly Dictionary<string, Level> Levels = new Dictionary<string, Level>
        {
            {
                "GreenItems",
                new Level
                {
                    HeroRunTo = "RunToBlueItems",
                    Beast = "Tiger",
                    BeastHideSound = "TigerGoBack",
                    BeastAttackSound = "TigerGoBack",
                    CurrentItems = "GreenItems",
                    CurrentItemsPlaces = "GreenItemsPlace",
                    NextItems = "BlueItems",
                    Gate = "TigerGate",
                    Shadow = "ShadowOnBlueItems",
                    LevelMessageFirstLine = "Choose a jewel!",
                    LevelMessageSecondLine = string.Format("A fake will release the {0}!", "snake")
                }
            },
            {
                "BlueItems",
                new Level
                {
                    HeroRunTo = "RunToPurpureItems",
                    HeroRunFrom = "RunFromBlueItems",
                    Beast = "Snake",
                    BeastHideSound = "SnakeGoBack",
                    BeastAttackSound = "SnakeAttack",
                    CurrentItems = "BlueItems",
                    CurrentItemsPlaces = "BlueItemsPlace",
                    NextItems = "PurpureItems",
                    Gate = "SnakeGate",
                    Shadow = "ShadowOnPurpureItems",
                    LevelMessageFirstLine = "Choose a jewel!",
                    LevelMessageSecondLine = string.Format("A fake will release the {0}!", "spider")
                }
            },
            {
                "PurpureItems",
                new Level
                {
                    HeroRunTo = "RunToRedItems",
                    HeroRunFrom = "RunFromPurpureItems",
                    Beast = "Spider",
                    BeastHideSound = string.Empty,
                    BeastAttackSound = string.Empty,
                    CurrentItems = "PurpureItems",
                    CurrentItemsPlaces = "PurpureItemsPlace",
                    NextItems = "RedItems",
                    Gate = "SpiderGate",
                    Shadow = "ShadowOnRedItems",
                    LevelMessageFirstLine = "Choose a jewel!",
                    LevelMessageSecondLine = string.Format("A fake will release the {0}!", "gorilla")
                }
            },
            {
                "RedItems",
                new Level
                {
                    HeroRunTo = "RunToTotemItems",
                    HeroRunFrom = "RunFromRedItems",
                    Beast = "Gorilla",
                    BeastHideSound = string.Empty,
                    BeastAttackSound = "GorillaAttack",
                    CurrentItems = "RedItems",
                    CurrentItemsPlaces = "RedItemsPlace",
                    NextItems = "TotemItems",
                    Gate = "GorillaGate",
                    Shadow = "ShadowOnTotemItems",
                    LevelMessageFirstLine = "You made it!",
                    LevelMessageSecondLine = "Choose a golden idol!"
                }
            }
        };

        /// <summary>
        /// Describes one jewel stage: which beast and gate react to the pick, where the hero runs
        /// on a win or a loss, which choice comes next, and which texts and sounds go with the
        /// move.
        /// </summary>
        private struct Level
        {
            public string Beast { get; set; }

            /// <summary>
            /// Shadow over the next stage, opened on a win.
            /// </summary>
            public string Shadow { get; set; }

            /// <summary>
            /// Hero state played on a win, moving to the next stage.
            /// </summary>
            public string HeroRunTo { get; set; }

            /// <summary>
            /// Hero state played on a loss, before the game finishes.
            /// </summary>
            public string HeroRunFrom { get; set; }

            public string CurrentItems { get; set; }

            /// <summary>
            /// Place objects that receive the same two-pass states as the items.
            /// </summary>
            public string CurrentItemsPlaces { get; set; }

            public string NextItems { get; set; }

            public string Gate { get; set; }

            /// <summary>
            /// Texts shown for the next stage once the hero has moved there.
            /// </summary>
            public string LevelMessageFirstLine { get; set; }

            public string LevelMessageSecondLine { get; set; }

            public string BeastHideSound { get; set; }

            public string BeastAttackSound { get; set; }
        }
    }
}
