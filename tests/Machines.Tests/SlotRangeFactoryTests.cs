using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Evtero;
using Evtero.Events;
using Evtero.Input;
using Evtero.Media;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using Evtero.Scene.V3;
using Slots.Common;
using Slots.Common.API.Model.LobbyService.Games;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using Slots.Common.Screen;
using Slots.Common.UpgradeButton;
using StandIns;
using ZALVETIA.Machines;
using ZALVETIA.Machines.Shared.BootstrapperModules;
using ZALVETIA.Machines.Shared.ServiceFacade;
using ZALVETIA.Machines.Slot;
using ZALVETIA.Machines.Slot.Factory;
using ZALVETIA.Machines.Slot.Factory.Components;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.ReelEngineExtentions;

namespace Machines.Tests
{
    /// <summary>
    /// The machines 4 to 399 whose builders compile, each built by its builder through the slot game
    /// factory (as the factory job test builds one), started and spun against the stand-in game server.
    /// </summary>
    public class SlotRangeFactoryTests
    {
        /// <summary>The compiled builders of the range, by machine.</summary>
        private static readonly Dictionary<int, Type> Builders = new Dictionary<int, Type>
        {
            [4] = typeof(Slot4Builder),
            [189] = typeof(Slot189Builder),
            [167] = typeof(Slot167Builder),
            [179] = typeof(Slot179Builder),
            [203] = typeof(Slot203Builder),
            [42] = typeof(Slot42Builder),
            [45] = typeof(Slot45Builder),
            [49] = typeof(Slot49Builder),
            [50] = typeof(Slot50Builder),
            [51] = typeof(Slot51Builder),
            [52] = typeof(Slot52Builder),
            [53] = typeof(Slot53Builder),
            [54] = typeof(Slot54Builder),
            [55] = typeof(Slot55Builder),
            [58] = typeof(Slot58Builder),
            [60] = typeof(Slot60Builder),
            [62] = typeof(Slot62Builder),
            [73] = typeof(Slot73Builder),
            [74] = typeof(Slot74Builder),
            [79] = typeof(Slot79Builder),
            [83] = typeof(Slot83Builder),
            [90] = typeof(Slot90Builder),
            [91] = typeof(Slot91Builder),
            [99] = typeof(Slot99Builder),
            [97] = typeof(OlderScenesSlot97Builder),
            [92] = typeof(OlderScenesSlot92Builder),
            [95] = typeof(Slot95Builder),
            [98] = typeof(Slot98Builder),
            [93] = typeof(Slot93Builder),
            [94] = typeof(NewerScenesSlot94Builder),
            [96] = typeof(NewerScenesSlot96Builder),
            [123] = typeof(Slot123Builder),
            [100] = typeof(Slot100Builder),
            [102] = typeof(Slot102Builder),
            [120] = typeof(OlderScenesSlot120Builder),
            [147] = typeof(Slot147Builder),
            [137] = typeof(Slot137Builder),
            [178] = typeof(Slot178Builder),
            [184] = typeof(Slot184Builder),
            [204] = typeof(Slot204Builder),
            [190] = typeof(Slot190Builder),
            [118] = typeof(Slot118Builder),
            [125] = typeof(Slot125Builder),
            [224] = typeof(Slot224Builder),
            [101] = typeof(Slot101Builder),
            [112] = typeof(Slot112Builder),
            [103] = typeof(Slot103Builder),
            [104] = typeof(Slot104Builder),
            [106] = typeof(Slot106Builder),
            [110] = typeof(OlderScenesSlot110Builder),
            [111] = typeof(Slot111Builder),
            [113] = typeof(OlderScenesSlot113Builder),
            [114] = typeof(Slot114Builder),
            [117] = typeof(Slot117Builder),
            [131] = typeof(Slot131Builder),
            [124] = typeof(Slot124Builder),
            [135] = typeof(Slot135Builder),
            [156] = typeof(OlderScenesSlot156Builder),
            [151] = typeof(OlderScenesSlot151Builder),
            [146] = typeof(OlderScenesSlot146Builder),
            [177] = typeof(OlderScenesSlot177Builder),
            [134] = typeof(Slot134Builder),
            [165] = typeof(Slot165Builder),
            [182] = typeof(OlderScenesSlot182Builder),
            [210] = typeof(Slot210Builder),
            [211] = typeof(Slot211Builder),
            [221] = typeof(Slot221Builder),
            [223] = typeof(Slot223Builder),
            [235] = typeof(Slot235Builder),
            [236] = typeof(Slot236Builder),
            [237] = typeof(Slot237Builder),
            [240] = typeof(Slot240Builder),
            [243] = typeof(Slot243Builder),
            [122] = typeof(Slot122Builder),
            [142] = typeof(Slot142Builder),
            [158] = typeof(OlderScenesSlot158Builder),
            [197] = typeof(OlderScenesSlot197Builder),
            [144] = typeof(Slot144Builder),
            [201] = typeof(Slot201Builder),
            [205] = typeof(Slot205Builder),
            [214] = typeof(Slot214Builder),
            [231] = typeof(Slot231Builder),
            [163] = typeof(Slot163Builder),
            [162] = typeof(OlderScenesSlot162Builder),
            [153] = typeof(OlderScenesSlot153Builder),
            [164] = typeof(OlderScenesSlot164Builder),
            [107] = typeof(OlderScenesSlot107Builder),
            [115] = typeof(Slot115Builder),
            [128] = typeof(Slot128Builder),
            [200] = typeof(Slot200Builder),
            [174] = typeof(NewerScenesSlot174Builder),
            [213] = typeof(Slot213Builder),
            [222] = typeof(Slot222Builder),
            [212] = typeof(Slot212Builder),
            [141] = typeof(Slot141Builder),
            [143] = typeof(Slot143Builder),
            [175] = typeof(Slot175Builder),
            [105] = typeof(Slot105Builder),
            [290] = typeof(Slot290Builder),
            [340] = typeof(Slot340Builder),
        };

        /// <summary>The machines whose folder holds their own slot game, which the factory makes for them.</summary>
        private static readonly Dictionary<int, Type> OwnGames = new Dictionary<int, Type>
        {
            [49] = typeof(ZALVETIA.Machines.Slot.Slot.Slot49.MultiplierSlotGame<ReelsEngine.BaseGame.BaseReelsGame>),
            [111] = typeof(ZALVETIA.Machines.Slot.Slot.Slot111.Slot111SlotGame<ReelsEngine.BaseGame.BaseReelsGame>),
            [182] = typeof(ZALVETIA.Machines.Slot.Slot.Slot182.Slot182GraphicsSlotGame<ReelsEngine.BaseGame.BaseReelsGame>),
            [128] = typeof(ZALVETIA.Machines.Slot.Slot.Slot128.Slot128SlotGame<ReelsEngine.BaseGame.BaseReelsGame>),
        };

        /// <summary>The files a machine loads beside those all the machines load, by machine.</summary>
        private static readonly Dictionary<int, Dictionary<string, string>> OwnFiles = new Dictionary<int, Dictionary<string, string>>
        {
            // Its reels' anticipation frames and their videos.
            [51] = new Dictionary<string, string>
            {
                ["slot/scene.object"] = "node icons_holder 500x300\n" + string.Join("\n", Enumerable.Range(0, 5)
                    .Select(reel => $"control reel_{reel}_anticipation_0 start stop\ncontrol reel_{reel}_anticipation_0_video start stop")),
            },
            // Its engine's holder (its touch area's cheat place), its lines and its reels' stop sound.
            [189] = new Dictionary<string, string>
            {
                ["slot/scene.object"] = "node icons_holder_0 500x300",
                ["slot/frame_lines_0.polyline"] = Lines(30),
                ["slot/sounds.object"] = "sound stop_reel",
            },
            // Their jackpot button and its tooltip.
            [167] = new Dictionary<string, string> { ["slot/scene.object"] = "node icons_holder 500x300\nbutton btn_jackpot\ncontrol tooltip show hide" },
            // (179's, and its chest bonus's holder.)
            [179] = new Dictionary<string, string> { ["slot/scene.object"] = "node icons_holder 500x300\nbutton btn_jackpot\ncontrol tooltip show hide\nnode bonus_holder" },
            // Its engine's holder and lines, its jackpot tooltip's button and its reels' stop sound.
            [203] = new Dictionary<string, string>
            {
                ["slot/scene.object"] = "node icons_holder_0 500x300\nbutton btn_jackpot_tooltip\ncontrol jackpot_tooltip show hide",
                ["slot/frame_lines_0.polyline"] = Lines(30),
                ["slot/sounds.object"] = "sound stop_reel",
            },
            // The magnifier that flies over the substituted icons (an older scene: its root's states).
            [53] = new Dictionary<string, string> { ["slot/lupa.object"] = "control root default show hide" },
            // 93's fall sound (a player in its node) and its wins' sound (its falls' plans wait for it).
            [93] = new Dictionary<string, string> { ["slot/sounds.object"] = "control collapsing\nsound collapsing_player @collapsing\nsound win" },
            // 99's wins' sound (its falls' plans wait for it) and icon 5's explosion (its icon model's 6th, "_1").
            [99] = new Dictionary<string, string> { ["slot/sounds.object"] = "sound win\ncontrol sound_6_1\nsound sound_6_1_player @sound_6_1" },
            // 94's dancers' holders on its reels, their scenes (the ordinary one, 1, and the free spins', 2, with its show),
            // the last reel's wild anticipation, the girl's sounds (a player in each) and the reels' stop sound.
            [94] = new Dictionary<string, string>
            {
                ["slot/scene.object"] = "node icons_holder 500x300\n" + string.Join("\n", Enumerable.Range(0, 5).Select(reel => $"node wildHolder_reel{reel}"))
                    + "\ncontrol wild_anticipation_reel4 default\ncontrol girl_stop\nsound girl_stop_player @girl_stop\ncontrol girl_show\nsound girl_show_player @girl_show",
                ["slot/wild/wild1.object"] = "control wild walk static anim",
                ["slot/wild/wild2.object"] = "control wild walk static anim\ncontrol wild_show default",
                ["slot/sounds.object"] = "control girl_bg_anim\nsound girl_bg_anim_player @girl_bg_anim\ncontrol girl_dance\nsound girl_dance_player @girl_dance\nsound stop_reel",
            },
            // 96's doubles' blink, its info button and tooltip, and its reels' same-reel sounds.
            [96] = new Dictionary<string, string>
            {
                ["slot/scene.object"] = "node icons_holder 500x300\ncontrol blink\nbutton btn_info\ncontrol tooltip",
                ["slot/sounds.object"] = string.Join("\n", Enumerable.Range(0, 5).Select(reel => $"control sameReelsSound_{reel}\nsound sameReelsSound_{reel}_player @sameReelsSound_{reel}")),
            },
            // 92's icons up to its wilds (27), its bell, the animated icons' holder and top of the slot, and its wilds' sounds (a player in each).
            [92] = new Dictionary<string, string>
            {
                ["slot/scene.object"] = "node icons_holder 500x300\ncontrol bell dis default anim\nnode anim_icons_holder\ncontrol top_slot in out",
                ["slot/icons.object"] = string.Join("\n", Enumerable.Range(1, 30).Select(icon => $"node icon_{icon}\ncontrol icon_{icon}_anim win")),
                ["slot/sounds.object"] = "control ingrid\nsound ingrid_player ingrid\ncontrol helga\nsound helga_player helga\ncontrol special_feature\nsound special_feature_player special_feature",
            },
            // The phoenix over the last reel, which its wild's spin shows and each spin empties.
            [58] = new Dictionary<string, string> { ["slot/scene.object"] = "node icons_holder 500x300\ncontrol wild_phoenix empty anim" },
            // The mammoth over the game and the slot's sides that shake, on a spin that brings wilds.
            [55] = new Dictionary<string, string>
            {
                ["slot/mammoth.object"] = "control root default show anim",
                ["slot/scene.object"] = "node icons_holder 500x300\ncontrol slot_side_shake shake\ncontrol slot_bot_shake shake",
            },
            // The stacked wild's stop sound and the wilds' holder (101's parts, in 120 and 101), 120's big and mega win popups.
            [120] = new Dictionary<string, string>
            {
                ["slot/scene.object"] = "node icons_holder 500x300\ncontrol anim_icons_holder\nsound wild_stop",
                ["slot/popups/bigwin/scene.object"] = "control root show",
                ["slot/popups/megawin/scene.object"] = "control root show",
                // (its start popup, which each row starts with)
                ["slot/popups/start-slot/scene.object"] = "control root anim start default",
            },
            [101] = new Dictionary<string, string>
            {
                ["slot/scene.object"] = "node icons_holder 500x300\ncontrol anim_icons_holder\nsound wild_stop",
            },
            // Its five engines' holders and lines (137's engines).
            [112] = new Dictionary<string, string>
            {
                ["slot/scene.object"] = string.Join("\n", Enumerable.Range(0, 5).Select(engine => $"node icons_holder_{engine} 500x300")),
                ["slot/sounds.object"] = "sound anticipationStart\nsound stop_reel",
                // Its progress bonus's win popup (the prize's text and its back button).
                ["slot/popups/win/scene.object"] = "text totalwin_text\nbutton back_button",
            }
            .Concat(Enumerable.Range(0, 5).Select(engine => new KeyValuePair<string, string>($"slot/frame_lines_{engine}.polyline", Lines(30))))
            .ToDictionary(file => file.Key, file => file.Value),
            // The respins' info (its fade put beside it), free spins' background and growing sound its respins' parts look up.
            [100] = new Dictionary<string, string>
            {
                ["slot/scene.object"] = "node icons_holder 500x300\ncontrol wild_respins\ncontrol fs_bg\ncontrol growing_feature_sound",
            },
            // The scatter's "+1" that flies to the footer, its sound and the scatter's sound (a player in each), its big and mega
            // win popups.
            [102] = new Dictionary<string, string>
            {
                ["slot/scene.object"] = "node icons_holder 500x300\ncontrol plus_one anim fly particles default",
                ["slot/popups/bigwin/scene.object"] = "control root show",
                ["slot/popups/megawin/scene.object"] = "control root show",
                ["slot/sounds.object"] = "control plus_one_sound\nsound plus_one_sound_player plus_one_sound\ncontrol scatter_sound\nsound scatter_sound_player scatter_sound",
            },
            // The line splash's flame and splash, the respins' info and sounds (a player in each), the expanding wilds and their sounds.
            [104] = new Dictionary<string, string>
            {
                ["slot/scene.object"] = "node icons_holder 500x300\ncontrol lines_flame default\ncontrol splash default play\ncontrol wild_respins show\n"
                    + "control respin_bg_sound\nsound respin_bg_player respin_bg_sound\ncontrol reels_spin_1\nsound reels_spin_player reels_spin_1",
                ["slot/icons.object"] = string.Join("\n", Enumerable.Range(1, 20).Select(icon => $"node icon_{icon}\ncontrol icon_{icon}_anim win"))
                    + "\ncontrol icon_expanding\ncontrol loop_expanding\ncontrol icon_big_expanding\ncontrol loop_big_expanding\ncontrol anim_big_expanding",
                ["slot/sounds.object"] = "control expanding_sound\nsound expanding_player expanding_sound\ncontrol big_expanding_sound\nsound big_expanding_player big_expanding_sound",
                ["slot/popups/start-slot/scene.object"] = "control root anim",
                ["slot/popups/bigwin/scene.object"] = "control root show",
                ["slot/popups/megawin/scene.object"] = "control root show",
            },
            // The respins' sounds (a player in each), big video holder and info its respins' parts look up.
            [106] = new Dictionary<string, string>
            {
                ["slot/scene.object"] = "node icons_holder 500x300\ncontrol respins_stop\nsound respins_stop_player respins_stop\ncontrol respin_bg_sound\n"
                    + "sound respin_bg_player respin_bg_sound\ncontrol big_video_collapse\nsound big_video_collapse_player big_video_collapse\n"
                    + "node big_video_placeholder\ncontrol respin_feature respin_1 respin_2_idle hide_1 hide_2",
                ["popups/start_slot.object"] = "control root start",
            },
            // The reels' stop sound its regular stop plays on each reel, and its start popup.
            [110] = new Dictionary<string, string>
            {
                ["slot/sounds.object"] = "sound stop_reel",
                ["slot/popups/start-slot/scene.object"] = "control root start",
            },
            // The holders, door, five jackpots' counters and the features' objects its components look up, the jackpot
            // icons' anticipation sound on each reel and its features' sounds (a player in each).
            [113] = new Dictionary<string, string>
            {
                ["slot/scene.object"] = "node icons_holder 500x300\ncontrol sticky_holder\ncontrol sticky_holder_fs\ncontrol door\ncontrol jackpot\n"
                    + string.Join("\n", Enumerable.Range(0, 5).Select(jackpot => $"control any_jackpot_{jackpot} @jackpot\ntext digital_txt @any_jackpot_{jackpot}"))
                    + "\ncontrol jackpot_darkness fs empty\ncontrol random_multiplier *idle run shoot headboom\ncontrol multiplier_fly\ncontrol pink_panther\ncontrol fs_wild_reels\n"
                    + "control background\ncontrol fs_darkness",
                ["slot/sounds.object"] = string.Join("\n", Enumerable.Range(0, 5).Select(reel => $"control anticipationSound_13_{reel}\nsound player_{reel} anticipationSound_13_{reel}"))
                    + "\ncontrol crab_bg\nsound crab_bg_player crab_bg\ncontrol pulling_rope\nsound pulling_rope_player pulling_rope\ncontrol reels_spin_auto sound fade_out\nsound stop_reel",
                ["slot/popups/start-slot/scene.object"] = "control root start",
            },
            // The bugs over the cells (row by row), the first row's leaving bugs, the lighter's flying bugs and their nests;
            // the feature blast's panel and its holder; the bugs' change sound back to idle once played (each landing plays it).
            [182] = new Dictionary<string, string>
            {
                ["Slot/featureBlast.object"] = "control featureBlastContainer start active inactive\nbutton featureBlastButton up disable\n"
                    + "button featureBlastLogo\ncontrol featureBlastTooltip show hide",
                ["slot/scene.object"] = "node icons_holder 500x300\ncontrol featureBlastHolder\ncontrol bugs_holder\ncontrol bug_sound fly play^ @bugs_holder\n"
                    + "control lighter_start_point\n"
                    + string.Join("\n", Enumerable.Range(0, 20).Select(cell => $"control bug_{cell} default restore fly change explosion @bugs_holder\n"
                        + $"control fly_{cell} show hide\ncontrol nest_{cell}"))
                    + "\n" + string.Join("\n", Enumerable.Range(0, 5).Select(reel => $"control bug_off_{reel} fly @bugs_holder")),
            },
            // The base game's and free spins' step bars (steps, fuses, dynamites) in their holder, the ball that flies to them,
            // the last free spin's tooltip and its icons up to the free spins' exploding wild (28).
            [156] = new Dictionary<string, string>
            {
                ["slot/scene.object"] = "node icons_holder 500x300\nnode progress_bar_holder\ncontrol fly show\ncontrol last_fs_tooltip show",
                ["slot/icons.object"] = string.Join("\n", Enumerable.Range(1, 30).Select(icon => $"node icon_{icon}\ncontrol icon_{icon}_anim win")),
                ["slot/pb.object"] = "control progress_bar show hide\ncontrol step_0 on off explode appear @progress_bar\n"
                    + "control fuse_1 on off burn anim @progress_bar\ncontrol dinamit_0 on off @progress_bar",
                ["slot/pb_fs.object"] = "control progress_bar_fs show hide\ncontrol step_0 on off explode appear @progress_bar_fs\n"
                    + "control fuse_1 on off burn anim @progress_bar_fs\ncontrol dinamit_0 on off @progress_bar_fs",
            },
            // The wheel lady's lips and the progress stars' anchors in its super wilds (16, 17: the 17th and 18th), the holders, flying star and
            // transformation its substitute icons and progress panel look up, the progress panel's bar, prize and stars, and its wheel of fortune's wheel.
            [117] = new Dictionary<string, string>
            {
                ["slot/icons.object"] = string.Join("\n", Enumerable.Range(1, 20).Select(icon => $"node icon_{icon}\ncontrol icon_{icon}_anim win"))
                    + "\nnode lips_placeholder @icon_17_anim\nnode stars_placeholder @icon_18_anim",
                ["slot/popups/wheel/scene.object"] = "node wheel",
                ["slot/scene.object"] = "control icons_holder 500x300\ncontrol slot_start 100x100 @icons_holder\ncontrol fly_object_1\n"
                    + "control transform_explosion\ncontrol progress_bar_holder on off\ncontrol box_pb default win @progress_bar_holder\n"
                    + "control star_land default play @progress_bar_holder\ncontrol Coin anim @progress_bar_holder\ntext value_txt @progress_bar_holder\n"
                    + "text prizeCoins @progress_bar_holder\ncontrol star_progress default anim @progress_bar_holder\n"
                    + "control star_progress_win default anim @progress_bar_holder\n"
                    + string.Join("\n", Enumerable.Range(1, 10).Select(star => $"control star_{star} star_on star_off star_add")),
            },
            // The jackpot panel's five jackpots (counters and wins) and the free spins' multiplier panel in its slot scene, its
            // jackpot button and tooltip, and the feature blast's panel and its holder.
            [151] = new Dictionary<string, string>
            {
                ["Slot/featureBlast.object"] = "control featureBlastContainer start active inactive\nbutton featureBlastButton up disable\n"
                    + "button featureBlastLogo\ncontrol featureBlastTooltip show hide",
                ["slot/scene.object"] = "node icons_holder 500x300\ncontrol featureBlastHolder\ncontrol jackpot show hide\n"
                    + string.Join("\n", Enumerable.Range(1, 5).Select(jackpot => $"control jackpot_{jackpot} @jackpot\ntext text @jackpot_{jackpot}\n"
                        + $"control jackpot_{jackpot}_win default show @jackpot\ncontrol jackpot_{jackpot}_darkness default show @jackpot"))
                    + "\ncontrol freeSpinsPanel empty hide show hidden\ntext multiplierLabel\nbutton btn_jackpot\ncontrol tooltip show hide",
            },
            // The scene's two scalable parts, the reels' frames and top masks its expanding reels scale, and the flying
            // hippo and its holder.
            [146] = new Dictionary<string, string>
            {
                ["slot/scene.object"] = "node icons_holder 500x300\ncontrol ScalableScene_0\ncontrol ScalableScene_1\n"
                    + string.Join("\n", Enumerable.Range(1, 5).Select(reel => $"control reel_{reel}\ncontrol topMask{reel}"))
                    + "\ncontrol exp_fly_holder\ncontrol exp_fly default start @exp_fly_holder\ncontrol hippo @exp_fly",
            },
            // The reels' stop sound its regular stop plays on each reel.
            [111] = new Dictionary<string, string> { ["slot/sounds.object"] = "sound stop_reel" },
            // (62's bonus spin stops as its re-spins do, with its reels' stop sound.)
            [62] = new Dictionary<string, string> { ["slot/sounds.object"] = "sound stop_reel" },
            // The big princess over a reel of wilds and the respins' sound.
            [74] = new Dictionary<string, string>
            {
                ["slot/scene.object"] = "node icons_holder 500x300\ncontrol princess default anim",
                ["slot/sounds.object"] = "sound respin_sound",
            },
            // The magician's cloning: the cell its icons holder lays out, the flying copy's and the boom's skins (and their mirrored
            // variants), the glow, the start and praise scenes, its sounds and the magician's drop placeholder (icon 15, the 16th).
            [83] = new Dictionary<string, string>
            {
                ["slot/scene.object"] = "control icons_holder 500x300\ncontrol slot_start 100x100 @icons_holder\ncontrol glow_bg show default\n"
                    + "control start_animation_placeholder\ncontrol mag_icon_stop default on\ncontrol fly_object default "
                    + string.Join(" ", new[] { 0 }.Concat(Enumerable.Range(5, 11)).SelectMany(skin => new[] { $"fly_{skin}", $"fly_{skin}_flip" }))
                    + "\ncontrol final_boom default " + string.Join(" ", new[] { 0 }.Concat(Enumerable.Range(5, 11)).Select(skin => $"boom_{skin}")),
                ["slot/icons.object"] = string.Join("\n", Enumerable.Range(1, 20).Select(icon => $"node icon_{icon}\ncontrol icon_{icon}_anim win"))
                    + "\ncontrol drop_man_placeholder @icon_16_anim",
                ["slot/sounds.object"] = "control mgsh_bg_sound default on\ncontrol throw_icon_sound default on\ncontrol icon_transf default on\ncontrol fs_sound default on",
                ["slot/start_slot.object"] = "control start_slot on",
                ["slot/praise.object"] = "control root anim",
            },
            // Its five engines' holders and lines, the regular and re-spin slots its switcher shows, the wheel feature's panel
            // (six cells and six prizes with their value texts, its points and sounds), the scoops' holder, the mystery mini
            // game, the three jackpots, the info panel, the lucky reel, the background and the sounds its spins play.
            [197] = new Dictionary<string, string>
            {
                ["slot/scene.object"] = string.Join("\n", Enumerable.Range(0, 5).Select(engine => $"node icons_holder_{engine} 500x400"))
                    + "\ncontrol slot_0 default hide show\ncontrol slot_1 default hide show\ncontrol prize_panel\ncontrol start @prize_panel\n"
                    + "control end @prize_panel\ncontrol rolling_sound play @prize_panel\ncontrol trigger_sound play @prize_panel\n"
                    + string.Join("\n", Enumerable.Range(0, 6).Select(cell => $"control cell_{cell} @prize_panel\n"
                        + $"control prize_{cell} default transition coins mystery freespins minor major grand @prize_panel\ntext prize_value_{cell} @prize_{cell}"))
                    + "\ncontrol ice_cream_holder\ncontrol hit_sound stop play @ice_cream_holder\ncontrol fallen_sound play @ice_cream_holder\n"
                    + "control scoops_sounds stop play @ice_cream_holder\ncontrol mystery_mini_game\ncontrol win_title @mystery_mini_game\n"
                    + "control field show @mystery_mini_game\ncontrol jackpot\ncontrol jackpot_darkness\n"
                    + string.Join("\n", Enumerable.Range(0, 3).Select(jackpot => $"control jackpot_{jackpot} @jackpot\ntext text @jackpot_{jackpot}"))
                    + "\ncontrol info_panel free_spins last_spin\ntext fs_counter\ncontrol lucky show\ncontrol lucky_reel show\ncontrol background default fs respin"
                    + "\nbutton btn_jackpot\ncontrol tooltip show hide",
                ["slot/frame_lines_0.polyline"] = Lines(50),
                ["slot/sounds.object"] = string.Join("\n", Enumerable.Range(0, 5).Select(voice => $"control random_{voice}\nsound random_{voice}_player @random_{voice}"))
                    + "\nsound reels_spin_0\nsound respin_background\nsound stop_reel",
            },
            // Its two engines' holders and lines, its progress panel and the sounds its stop, anticipation and feature play.
            [122] = new Dictionary<string, string>
            {
                ["slot/scene.object"] = "node icons_holder_0 500x400\nnode icons_holder_1 500x900\nnode slot_0\nnode slot_1\ncontrol exp_fly\nrender exp_fly_anim @exp_fly\n"
                    + "control exp_fly_holder\ncontrol flying_bat\nrender flying_bat_anim @flying_bat\ncontrol flying_bat_holder\ncontrol exp_wild_holder\ncontrol fs_bg_1\n"
                    + "control progress_bar_holder\nprogress progress_box @progress_bar_holder\ncontrol prize_frame @progress_bar_holder\n"
                    + "text totalwin_txt_top @progress_bar_holder\ntext totalwin_txt_bot @progress_bar_holder\ncontrol bat_circle @progress_bar_holder\n"
                    + "control tooltip show hide\nbutton progr_tooltip_btn",
                ["slot/frame_lines_0.polyline"] = Lines(25),
                ["slot/frame_lines_1.polyline"] = Lines(50),
                ["slot/sounds.object"] = string.Join("\n", new[] { "anticipationSound_2", "wild_transfer_pre", "wild_transfer_post", "wild_transfer", "nudging_wild",
                    "progression_symbol", "progression_flight" }.Select(sound => $"control {sound}\nsound {sound}_player @{sound}")) + "\nsound stop_click_progr\nsound stop_reel",
            },
            // Its engine's holder and lines, its random wild's holder, frog and falling coins' sound, its jackpot panel's four counters (holder and
            // sample text) and its jackpot button.
            [142] = new Dictionary<string, string>
            {
                ["slot/scene.object"] = "node icons_holder_0 500x300\ncontrol coins_random_wild_icon_holder\ncontrol frog\ncontrol jackpot\n"
                    + string.Join("\n", Enumerable.Range(0, 4).Select(jackpot => $"control jackpot_{jackpot} @jackpot\nnode symbol_holder 300x40 @jackpot_{jackpot}\n"
                        + $"text symbol_txt @jackpot_{jackpot}")) + "\nbutton btn_jackpot",
                ["slot/frame_lines_0.polyline"] = Lines(30),
                ["slot/sounds.object"] = "sound falling_coins_sound",
            },
            // Its regular and free spins zones' engines' holders and lines, and the reels' stop sound its state machine's stops play.
            [118] = new Dictionary<string, string>
            {
                ["slot/scene.object"] = "node icons_holder_0 500x300\nnode icons_holder_1 500x300",
                ["slot/sounds.object"] = "sound stop_reel",
                ["slot/frame_lines_0.polyline"] = Lines(30),
                ["slot/frame_lines_1.polyline"] = Lines(30),
            },
            // Its engine's holder and lines, its jackpot panel's four counters, its jackpot button and tooltip (with and without
            // the mega jackpot), its flying wild's holder and target and the reels' stop sound.
            [125] = Slot125Files(""),
            // 125's, with its bet tooltip's button.
            [224] = Slot125Files("\nbutton pt_button\ncontrol tooltip_bet show hide"),
            // Its five engines' holders and lines, its regular and re-spin slots, its re-spins' counter panel, its free spins'
            // transition and the sounds its anticipation and spins play.
            [137] = new Dictionary<string, string>
            {
                ["slot/scene.object"] = string.Join("\n", Enumerable.Range(0, 5).Select(engine => $"node icons_holder_{engine} 500x300"))
                    + "\ncontrol slot_0 hide show default\ncontrol slot_1 hide show default\ncontrol respin_panel show hide update\ntext respin_txt\n"
                    + "control fs_moonfall_transition anim",
                ["slot/sounds.object"] = "sound anticipationStart\nsound free_spins_bg\nsound reels_spin_1\ncontrol respin_background stop play\nsound stop_reel",
                // (Its re-spins' end plays its moon, icon 43: the scene's 44th.)
                ["slot/icons.object"] = string.Join("\n", Enumerable.Range(1, 44).Select(icon => $"node icon_{icon}\ncontrol icon_{icon}_anim win")),
            }
            .Concat(Enumerable.Range(0, 5).Select(engine => new KeyValuePair<string, string>($"slot/frame_lines_{engine}.polyline", Lines(30))))
            .ToDictionary(file => file.Key, file => file.Value),
            // Its jackpot panel's four counters (a text each), its random multipliers and its good fortune's holder.
            [184] = new Dictionary<string, string>
            {
                ["slot/scene.object"] = "node icons_holder 500x300\ncontrol jackpot\n"
                    + string.Join("\n", Enumerable.Range(0, 4).Select(jackpot => $"control jackpot_{jackpot} @jackpot\ntext text @jackpot_{jackpot}"))
                    + "\ncontrol multiplayers default winx3\nnode father_anim_holder",
            },
            // Its four engines' holders and lines (212's) and its reels' stop sound.
            [190] = Enumerable.Range(0, 4).Select(engine => new KeyValuePair<string, string>($"slot/frame_lines_{engine}.polyline", Lines(30)))
                .Append(new KeyValuePair<string, string>("slot/scene.object", string.Join("\n", Enumerable.Range(0, 4).Select(engine => $"node icons_holder_{engine} 500x300"))))
                .Append(new KeyValuePair<string, string>("slot/sounds.object", "sound stop_reel"))
                .ToDictionary(file => file.Key, file => file.Value),
            // Its jackpot panel's four counters (each with its text).
            [205] = new Dictionary<string, string>
            {
                ["slot/scene.object"] = "node icons_holder 500x300\ncontrol jackpot\n"
                    + string.Join("\n", Enumerable.Range(0, 4).Select(jackpot => $"control jackpot_{jackpot} @jackpot\ntext text @jackpot_{jackpot}")),
            },
            // Its key indicator: its tooltip (the key counter or the character), its button and counter, its hint bubble.
            [237] = new Dictionary<string, string>
            {
                ["slot/scene.object"] = "node icons_holder 500x300\ncontrol keys_tooltip key_counter character_show key_counter_idle character_idle "
                    + "transition_to_key_counter transition_to_character\nbutton key_tooltip_btn up show hide @keys_tooltip\ntext key_counter_txt @keys_tooltip\n"
                    + "control info_tooltip_buble appear hide\nbutton info_btn @info_tooltip_buble\ncontrol info_txt txt0 txt1 txt2 txt3 txt4 @info_tooltip_buble",
            },
            // Its two slots' holders and lines, its walking characters' and their collision's cells (with their sounds), each
            // slot's info panel and its reels' stop sound.
            [214] = new Dictionary<string, string>
            {
                ["slot/scene.object"] = "node icons_holder_0 500x300\nnode icons_holder_1 500x300\ncontrol walking_wild\n"
                    + string.Join("\n", new[] { "sherlock", "irene", "collision" }.Select(name => $"control {name}_holder @walking_wild\ncontrol {name}_sound on @{name}_holder\n"
                        + string.Join("\n", Enumerable.Range(0, 30).Select(cell => $"control icon_{cell} show hide default {name}_static @{name}_holder"))))
                    + "\n" + string.Join("\n", Enumerable.Range(0, 2).Select(slot => $"control info_panel_{slot} respin freespin bonus respin_win freespin_win bonus_win")),
                ["slot/frame_lines_0.polyline"] = Lines(20),
                ["slot/frame_lines_1.polyline"] = Lines(20),
                ["slot/sounds.object"] = "sound stop_reel",
            },
            // Its engine's holder and lines, its jackpot panel's four counters (holder and sample text) and its jackpot button (142's).
            [147] = new Dictionary<string, string>
            {
                ["slot/scene.object"] = "node icons_holder_0 500x300\ncontrol jackpot\n"
                    + string.Join("\n", Enumerable.Range(0, 4).Select(jackpot => $"control jackpot_{jackpot} @jackpot\nnode symbol_holder 300x40 @jackpot_{jackpot}\n"
                        + $"text symbol_txt @jackpot_{jackpot}")) + "\nbutton btn_jackpot",
                ["slot/frame_lines_0.polyline"] = Lines(30),
            },
            // Its seven engines' holders, fields and lines, its progress panel's steps and holders, its jackpot button and
            // tooltip's items, its fields' background and the free spins' welcome and anticipation sounds.
            [158] = new Dictionary<string, string>
            {
                ["slot/scene.object"] = string.Join("\n", Enumerable.Range(0, 7).Select(engine => $"node icons_holder_{engine} 500x300\nnode slot_{engine}"))
                    + "\ncontrol free_spins_slot1 show2 default\ncontrol free_spins_slot2 show2 default\ncontrol reel_bg_0 default fs respin\nnode fly_holder\n"
                    + string.Join("\n", Enumerable.Range(0, 3).Select(step => $"control progress_step{step} active win default"))
                    + "\ncontrol progress_bar_holder show hide\nbutton btn_jackpot\ncontrol tooltip show hide\n"
                    + string.Join("\n", Enumerable.Range(0, 12).Select(item => $"control item_{item} default win blink dimmed @tooltip")) + "\n"
                    + string.Join("\n", new[] { 2, 4 }.Select(count => $"control sound_fs_welcome_{count}\nsound sound_fs_welcome_{count}_player sound_fs_welcome_{count}")),
                // (and its sticky wild's, 32, the sound of the icons' 33rd)
                ["slot/sounds.object"] = "sound anticipationStart\nsound stop_reel\ncontrol sound_33\nsound sound_33_player @sound_33",
            }
            .Concat(Enumerable.Range(0, 7).Select(engine => new KeyValuePair<string, string>($"slot/frame_lines_{engine}.polyline", Lines(40))))
            .ToDictionary(file => file.Key, file => file.Value),
            // Its engine's holder and lines, its jackpot panel's three counters and button, its two chests (a step each) with
            // their holder, upgrade and key objects and sounds, its coffin and random wilds' holder, its monster book's button and its keys' fly holder and target.
            [163] = new Dictionary<string, string>
            {
                ["slot/scene.object"] = "node icons_holder_0 500x300\ncontrol jackpot\n"
                    + string.Join("\n", Enumerable.Range(0, 3).Select(jackpot => $"control jackpot_{jackpot} @jackpot\nnode symbol_holder 300x40 @jackpot_{jackpot}\n"
                        + $"text symbol_txt @jackpot_{jackpot}")) + "\nbutton btn_jackpot\ncontrol tooltip show hide\n"
                    + "control progressive_chest progressive_chest_4 progressive_chest_5\n"
                    + string.Join("\n", new[] { 4, 5 }.Select(chest => $"control chest_{chest} step_0 @progressive_chest\n"
                        + $"control step_0 win static update_key upgrade_chest dimmed @chest_{chest}"))
                    + "\nbutton btn_upgrade\ncontrol chest_upgrade show\ncontrol key_update show hide\ntext gem_chest_txt\n"
                    + "control coins_random_wild_icon_holder\ncontrol coffin show hide anim\nbutton btn_book\ncontrol tutorial_arrow show hide\ntext gems_count\n"
                    + "node fly_wild_icon\nnode fly_target_wild_icon",
                ["slot/frame_lines_0.polyline"] = Lines(40),
                ["slot/sounds.object"] = "control chest_sounds\nsound step_0 @chest_sounds\nsound chest_win @chest_sounds\nsound change_icon_effect\nsound stop_reel",
            },
            // Its two engines' holders and frames, its jackpot panel's five counters, button and tooltip, its ways' indicator
            // (under two holders: it moves by its grandparent's scale), its free spins' foam, its bonus's bubbles and holder (its wheels play in it)
            // and its upright footer with the pay table's button that its bonus hides.
            [162] = new Dictionary<string, string>
            {
                ["slot/scene.object"] = "node icons_holder_0 500x400\nnode icons_holder_1 500x700\ncontrol jackpot\n"
                    + string.Join("\n", Enumerable.Range(0, 5).Select(jackpot => $"control jackpot_{jackpot} @jackpot\nnode symbol_holder 300x40 @jackpot_{jackpot}\n"
                        + $"text symbol_txt @jackpot_{jackpot}")) + "\nbutton btn_jackpot\ncontrol tooltip show hide\ncontrol ways_panel\ncontrol ways_holder @ways_panel\n"
                    + "control ways_indicator ways_0 ways_1 ways_2 ways_3 @ways_holder\ncontrol foam default closed_0 closed_1 closed_2 closed_3\ncontrol beer_bubbles play\nnode bonus_holder",
                ["slot/frame_lines_0.polyline"] = Lines(20),
                ["slot/frame_lines_1.polyline"] = Lines(35),
                // (the sound its reels play as they stop on a scatter spin and its free spins)
                ["slot/sounds.object"] = "sound stop_reel",
                ["Footer/Portrait/sceneFooter.object"] = FooterScene + "\nbutton paytable_button",
            },
            // Its nine engines' holders and lines, its jackpot panel's three counters and button, its free spins' panels,
            // darkening, counters and buffaloes, and the sounds its stops and coins play.
            [153] = new Dictionary<string, string>
            {
                ["slot/scene.object"] = string.Join("\n", Enumerable.Range(0, 9).Select(engine => $"node icons_holder_{engine} 500x300")) + "\ncontrol jackpot\n"
                    + string.Join("\n", Enumerable.Range(0, 3).Select(jackpot => $"control jackpot_{jackpot} @jackpot\nnode symbol_holder 300x40 @jackpot_{jackpot}\n"
                        + $"text symbol_txt @jackpot_{jackpot}")) + "\nbutton btn_jackpot\ncontrol tooltip show hide\ncontrol buffalo_static default hide\n"
                    + "control fs_feature_panel default anim\ncontrol fs_feature_panel_txt default anim\ncontrol jackpot_win default jp_win_minor jp_win_major\ncontrol dimmed_top_slot\n"
                    + "control coins_collect @dimmed_top_slot\ntext txt @coins_collect\ncontrol fs_darkening show_1 show_2 show_3 show_4\ntext progressive_counter_txt\nnode bonus_holder",
                ["slot/sounds.object"] = "sound anticipationStart\nsound coin_fly_start\nsound autospin_music\nsound stop_reel",
                // Its upright footer with the pay table's button that its free spins hide, and its bounds, where its bonus's wheels stand.
                ["Footer/Portrait/sceneFooter.object"] = FooterScene + "\nbutton paytable_button\nnode footer_bounds",
            }
            .Concat(Enumerable.Range(0, 9).Select(engine => new KeyValuePair<string, string>($"slot/frame_lines_{engine}.polyline", Lines(40))))
            .ToDictionary(file => file.Key, file => file.Value),
            // Its five engines' holders and lines, its domino panel, flying dominoes, timer and first slot, its transition, and
            // the anticipation's sound its scatter's stop plays.
            [164] = new Dictionary<string, string>
            {
                ["slot/scene.object"] = string.Join("\n", Enumerable.Range(0, 5).Select(engine => $"node icons_holder_{engine} 500x300"))
                    + "\ncontrol domino_panel show_0 disable_0\ncontrol next_domino @domino_panel\ncontrol domino_item_0\ncontrol domino_item_gold\n"
                    + "node domino_center_holder\ntext txt_0\ntext txt_1\ntext txt_2\nnode slot_0\ncontrol feature_transition regular free_spins_2 free_spins_3 free_spins_4\n"
                    + "control gold_domino\nbutton btn_upgrade\ncontrol domino_count\ntext domino_count_txt @domino_count\ncontrol domino_counter",
                ["slot/sounds.object"] = "control anticipationStart\nsound anticipation_player anticipationStart\ncontrol reels_spin_0 play stop\nsound reels_spin_player reels_spin_0\nsound stop_reel",
                // Its double wheel (its wheels, start button, sounds and lights) and its win popup (its texts and back button).
                ["slot/popups/scatter/scene.object"] = "control wheel\ncontrol wheel_multiplayer\ncontrol click_sound default play\ncontrol click_sound2 default play\n"
                    + "control win_sound play\ncontrol wheel_bg_shine show default\ncontrol sound_background play\ncontrol sound_wheel_spin_full play\n"
                    + "control lines_around show default\ncontrol btn_and_sectror_anim win\nbutton btn_start",
                ["slot/popups/scatter_win/scene.object"] = "text free_spins_count\ntext slots_count\ntext wild_reels_count\nbutton back_button",
            }
            .Concat(Enumerable.Range(0, 5).Select(engine => new KeyValuePair<string, string>($"slot/frame_lines_{engine}.polyline", Lines(20))))
            .ToDictionary(file => file.Key, file => file.Value),
            // Its wheel of fortune (its wheel, sounds and lights) and its coins' panel.
            [134] = new Dictionary<string, string>
            {
                ["slot/popups/scatter/scene.object"] = "control wheel show hide\ncontrol click_sound default play\ncontrol win_sound play\ncontrol win_sparkle show\n"
                    + "control wheel_particle show\ncontrol reticle_show show hide\ncontrol rays_show show hide\ncontrol spotlight show hide\ncontrol sound_open play",
                ["slot/popups/coins/scene.object"] = "control scatter_pay show hide\ntext scatter_pay_text",
            },
            // Its wheel (its eight sectors a prize each, with their values, its start button, sounds and effect) and its coins' panel
            // with its back button; its jackpot panel's six counters, their wins and dimming, and its reels' platinum icons' lights.
            [177] = new Dictionary<string, string>
            {
                ["slot/scene.object"] = "node icons_holder 500x300\ncontrol jackpot\n" + string.Join("\n", Enumerable.Range(1, 6).Select(jackpot => $"control jackpot_{jackpot} @jackpot\n"
                    + $"text text @jackpot_{jackpot}\ncontrol jackpot_{jackpot}_win default show @jackpot\ncontrol jackpot_{jackpot}_darkness default show @jackpot"))
                    + "\n" + string.Join("\n", Enumerable.Range(0, 5).Select(reel => $"control jp_icon_{reel} on off")),
                ["slot/popups/scatter/scene.object"] = "control root hide\ncontrol wheel\ncontrol click_sound default play\ncontrol win_sound play\ncontrol win_sparkle play\n"
                    + "control spin_effect default anim\ntext jp_value\nbutton start_button dis\n"
                    + string.Join("\n", Enumerable.Range(0, 8).Select(sector => $"control sector_{sector} coins_0 coins_1 coins_2 free_spin platinum\n"
                        + string.Join("\n", Enumerable.Range(0, 3).Select(coins => $"text value_{coins} @sector_{sector}")))),
                ["slot/popups/coins/scene.object"] = "control scatter_pay show hide\ntext scatter_pay_text\nbutton back_button",
            },
            // (On 137's files) its scatter's pick of three, each button revealing its re-spins, with its title, and its feature
            // selection's three buttons.
            [178] = new Dictionary<string, string>
            {
                ["slot/popups/scatter/scene.object"] = "control instruction win\n"
                    + string.Join("\n", Enumerable.Range(0, 3).Select(item => $"button item_{item} win dimmed\ntext win_text @item_{item}")),
                ["slot/popups/select_feature/scene.object"] = string.Join("\n", Enumerable.Range(0, 3).Select(item => $"button item_{item}")),
            },
            // Its five engines' holders and lines (164's), its jackpot panel's four counters, their wins and dimming, its tooltip,
            // and the anticipation's sound its scatter's stop plays.
            [141] = new Dictionary<string, string>
            {
                ["slot/scene.object"] = string.Join("\n", Enumerable.Range(0, 5).Select(engine => $"node icons_holder_{engine} 500x300"))
                    + "\ncontrol jackpot\n" + string.Join("\n", Enumerable.Range(1, 4).Select(jackpot => $"control jackpot_{jackpot} @jackpot\ntext text @jackpot_{jackpot}\n"
                        + $"control jackpot_{jackpot}_win default show @jackpot\ncontrol jackpot_{jackpot}_darkness default show @jackpot"))
                    + "\nbutton btn_jackpot\ncontrol tooltip show hide",
                ["slot/sounds.object"] = "control anticipationStart\nsound anticipation_player anticipationStart\ncontrol reels_spin_0 play stop\nsound reels_spin_player reels_spin_0\nsound stop_reel",
                // Its doubloons (12 and 13, the icon model's from 0: icon_13 and icon_14) with their win animation, which its panel times.
                ["slot/icons.object"] = string.Join("\n", Enumerable.Range(1, 20).Select(icon => icon == 13 || icon == 14
                    ? $"node icon_{icon}\ncontrol icon_{icon}_anim win ~anim" : $"node icon_{icon}\ncontrol icon_{icon}_anim win")),
            }
            .Concat(Enumerable.Range(0, 5).Select(engine => new KeyValuePair<string, string>($"slot/frame_lines_{engine}.polyline", Lines(20))))
            .ToDictionary(file => file.Key, file => file.Value),
            // Its four engines' holders and lines, its jackpot's counter, tooltip, board game's button, quests' panels, re-spins'
            // panels and slots, hotspots and sticky wilds' holders.
            [200] = new Dictionary<string, string>
            {
                ["slot/scene.object"] = string.Join("\n", Enumerable.Range(0, 4).Select(engine => $"node icons_holder_{engine} 500x300"))
                    + "\ncontrol jackpot\ncontrol jackpot_0 @jackpot\nnode symbol_holder 300x40 @jackpot_0\ntext symbol_txt @jackpot_0\n"
                    + "button tooltip_btn up dis\ncontrol tooltip show hide\nbutton board_btn dis up\n"
                    + string.Join("\n", Enumerable.Range(0, 3).Select(quest => $"control progressive_prize_{quest}\ntext prize_pool @progressive_prize_{quest}\n"
                        + $"control quest_info @progressive_prize_{quest}\ntext prize_quest @progressive_prize_{quest}\ncontrol char win @progressive_prize_{quest}"))
                    + "\ncontrol all_highs_reel\ncontrol respin_panel static completed hide default recycle spend\ntext respin_txt\ncontrol respin_start_popup anim^\n"
                    + "control prize_panel off on\ncontrol reel_bg_0 fs default\ncontrol slot_0 hide show default\ncontrol slot_1 hide show default\n"
                    + "control hotspot_left static landing loop blank\ncontrol hotspot_right static landing loop blank\nnode anim_12_3x1\nnode dimmed_holder_1",
                // (its free spins', auto spins' and re-spins' sounds switched by their states)
                ["slot/sounds.object"] = "control free_spins_bg play stop\ncontrol reels_spin_1 play stop\ncontrol respin_background play stop\nsound stop_reel",
            }
            .Concat(Enumerable.Range(0, 4).Select(engine => new KeyValuePair<string, string>($"slot/frame_lines_{engine}.polyline", Lines(50))))
            .ToDictionary(file => file.Key, file => file.Value),
            // Its engine's holder and lines, its jackpot panel (three counters in two fonts, its neon, level-up and teaser
            // objects' states, its level, counters, popup and final panel), its random wilds' holder and tip, its free spins'
            // sticky frames' holder, its jackpot button and tooltip, the sounds its panel and wilds play and its upright footer.
            [174] = new Dictionary<string, string>
            {
                ["slot/scene.object"] = "node icons_holder_0 500x400\nnode regular_slot_bounds 500x400\ncontrol jackpot regular_info fs regular\n"
                    + string.Join("\n", Enumerable.Range(0, 3).Select(jackpot => $"control jackpot_{jackpot} @jackpot\nnode symbol_holder 300x40 @jackpot_{jackpot}\n"
                        + $"text symbol_txt @jackpot_{jackpot}\ntext symbol_fs @jackpot_{jackpot}"))
                    + "\n" + string.Join("\n", new[] { "jackpot_neon_bg", "jackpot_neon_anim", "jackpot_neon_regular", "jackpot_bg", "jackpot_coins", "jackpot_coins_video", "jackpot_txt" }
                        .Select(item => $"control {item} default show reset " + string.Join(" ", Enumerable.Range(0, 3).SelectMany(level => new[] { $"show_{level}", $"anim_{level}" })) + " @jackpot"))
                    + "\ncontrol jackpot_boost_appear show hide\ncontrol fs_counter show hide anim\ntext fs_counter_txt\ncontrol wild_counter show hide anim\ntext wild_counter_txt\n"
                    + "control jackpot_level show default\ntext jackpot_level_txt @jackpot_level\ncontrol dimmed_jp_panel default jp_0 jp_1 jp_2\nnode sticky_holder_fs\n"
                    + "control coins_random_wild_icon_holder\ncontrol tipbox anim\nbutton btn_jackpot\ncontrol tooltip show hide\nnode fly_fs_icon\nnode fly_target_fs_icon\nnode fly_wild_icon\nnode fly_target_wild_icon",
                ["slot/frame_lines_0.polyline"] = Lines(50),
                ["slot/sounds.object"] = string.Join("\n", new[] { "jp_level_up", "jp_boost_sound", "jp_boost_sound_regular", "coins_fly_sound_1", "retriggers_fly_sound",
                    "coins_hit_sound", "retriggers_hit_sound", "icon_17_sound", "icon_18_sound", "random_wild_voice_over", "wild_stick" }.Select(sound => $"control {sound}\nsound {sound}_player @{sound}"))
                    + "\nsound stop_reel",
                ["Footer/Portrait/sceneFooter.object"] = FooterScene + "\ncontrol indicator",
            },
            // Its four engines' holders and lines (the animation engine's lines holder), its icons' render target and
            // texture, its free spins' panel and texts, and its free spins engine's anticipation sounds.
            [107] = new Dictionary<string, string>
            {
                ["slot/scene.object"] = string.Join("\n", Enumerable.Range(0, 4).Select(engine => $"node icons_holder_{engine} 300x{(engine == 3 ? 300 : 100)}"))
                    + "\nnode lines_holder_0\nrender rtSource\ntexture fs_icon\ncontrol panel default freespin\ntext fs_number\ntext fs_win",
                ["slot/sounds.object"] = string.Join("\n", Enumerable.Range(0, 3).Select(reel => $"sound anticipationSound_1_{reel}")) + "\nsound stop_reel",
            }
            .Concat(Enumerable.Range(0, 4).Select(engine => new KeyValuePair<string, string>($"slot/frame_lines_{engine}.polyline", Lines(40))))
            .ToDictionary(file => file.Key, file => file.Value),
            // Its cash icon's (20) own still and animated icon on each of its five reels.
            [128] = new Dictionary<string, string>
            {
                ["slot/icons.object"] = string.Join("\n", Enumerable.Range(1, 20).Select(icon => $"node icon_{icon}\ncontrol icon_{icon}_anim win")
                    .Concat(Enumerable.Range(0, 5).Select(reel => $"node icon_20_reel_{reel}\ncontrol anim_20_reel_{reel} win"))),
            },
            // Its engine's holder and lines, its rocks' holder, its jackpot's animation and counter, its red and blue spells
            // (the multipliers' event), its bag, its jackpot's buttons, tooltips and panel, and the sounds its rocks and tornado play.
            [213] = new Dictionary<string, string>
            {
                ["slot/scene.object"] = "node icons_holder_0 500x400\ncontrol icons_additional_regular_holder\ncontrol jackpot_anim anim\ntext jackpot_0\n"
                    + "control red_spells\ncontrol red_spell_anim show\ncontrol blue_spells\ncontrol multiplier_win_event show hide win @blue_spells\n"
                    + "control bag size_1 collect\ncontrol jackpot_grand default unlock\nbutton btn_jackpot default locked unlock\nbutton btn_jp_tap\ncontrol tooltip show hide\n"
                    + "button btn_bag_tooltip\ncontrol bag_tooltip show hide\nbutton btn_jackpot_tooltip\ncontrol jackpot_tooltip show hide\ncontrol fly_holder",
                ["slot/frame_lines_0.polyline"] = Lines(50),
                ["slot/sounds.object"] = string.Join("\n", new[] { "icon_13_landing", "icon_crack_sound", "icon_16_sound", "from_tornado_to_sky_sound",
                    "red_strike_sound" }.Select(sound => $"control {sound}\nsound {sound}_player @{sound}")) + "\nsound respin_background\nsound stop_reel",
            },
            // Its engine's holder and lines, its wheel (a sector a prize, with its value's text, and its updates' events), the
            // wheel's upgrades' panel, its sectors' update sound and its tooltip;
            [222] = new Dictionary<string, string>
            {
                ["slot/scene.object"] = "node icons_holder_0 500x400\ncontrol wheel\ncontrol updateCoinsEvents anim @wheel\ncontrol updateMultipliersEvents anim @wheel\n"
                    + string.Join("\n", Enumerable.Range(0, 2).Select(sector => $"control sector_{sector} @wheel\ntext txt @sector_{sector}"))
                    + "\ncontrol wheel_ui\ntext value @wheel_ui\ncontrol sector_update_sound\nsound sector_update_player @sector_update_sound\ncontrol fly_holder"
                    + "\nbutton btn_jackpot_tooltip\ncontrol jackpot_tooltip show hide",
                ["slot/frame_lines_0.polyline"] = Lines(50),
                // Its icons with their transition (its swap's substitute's, its normal landing icon's), and the swap's sound.
                ["slot/icons.object"] = string.Join("\n", Enumerable.Range(1, 20).Select(icon => $"control icon_{icon} ~transition\ncontrol icon_{icon}_anim win ~transition")),
                ["slot/sounds.object"] = "sound icon_landing_20_sound\nsound stop_reel",
            },
            // Its engine's holder, lines and reels' stop sound (290's with its one mode's slot, shown and hidden by its switcher).
            [290] = new Dictionary<string, string>
            {
                ["slot/scene.object"] = "node icons_holder_0 500x300\ncontrol slot_0 default hide",
                ["slot/frame_lines_0.polyline"] = Lines(20),
                ["slot/sounds.object"] = "sound stop_reel",
            },
            [340] = new Dictionary<string, string>
            {
                ["slot/scene.object"] = "node icons_holder_0 500x300",
                ["slot/frame_lines_0.polyline"] = Lines(20),
                ["slot/sounds.object"] = "sound stop_reel",
            },
            // Its four engines' holders and lines, its top panel's two progress rows, its dance board's preview (one point) and
            // border, its re-spins' panel, its jackpot button and tooltip, its background and the sounds its spins play.
            [212] = new Dictionary<string, string>
            {
                ["slot/scene.object"] = string.Join("\n", Enumerable.Range(0, 4).Select(engine => $"node icons_holder_{engine} 500x300"))
                    + "\ncontrol slot_top_panel fs_panel jp_panel\n"
                    + string.Join("\n", Enumerable.Range(0, 2).Select(progress => $"control progress_{progress} @slot_top_panel\n"
                        + string.Join("\n", Enumerable.Range(0, 5).Select(item => $"control item_{item} show hide @progress_{progress}"))))
                    + "\n" + string.Join("\n", Enumerable.Range(0, 4).Select(jackpot => $"text jackpot_item_{jackpot} @slot_top_panel"))
                    + "\ncontrol board_preview\nnode point_0_pivot @board_preview\ncontrol point_0_tile @board_preview\ncontrol char_0 @board_preview\ncontrol board_anim\n"
                    + "control respin_panel show hide\ntext respin_txt\nbutton tooltip_btn up dis\ncontrol tooltip show hide\ncontrol bg bg_0 bg_1 bg_2\n"
                    + "control respin_prize_panel show hide\ncontrol cursor anim @respin_prize_panel\nnode elements @respin_prize_panel\n"
                    + "control element_0 @elements\ntext prize @element_0\ntext amount @element_0\ncontrol top_element @respin_prize_panel\n"
                    + "text prize @top_element\ntext amount @top_element\ncontrol board\ncontrol slot_0 hide show default\ncontrol slot_1 hide show default",
                ["slot/sounds.object"] = "sound free_spins_bg\nsound reels_spin_1\ncontrol respin_background stop play\nsound stop_reel\ncontrol dice_landing\nsound dice_landing_player @dice_landing",
                ["slot/popups/start-slot/scene.object"] = "control root anim",
            }
            .Concat(Enumerable.Range(0, 4).Select(engine => new KeyValuePair<string, string>($"slot/frame_lines_{engine}.polyline", Lines(30))))
            .ToDictionary(file => file.Key, file => file.Value),
            // Its free spins' pick game (its fade, opening and cycling render targets and three items, each with its button
            // and labels).
            [97] = new Dictionary<string, string>
            {
                ["slot/scene.object"] = "node icons_holder 500x300\ncontrol fs_minigame_fade show\ncontrol rt_minigame_open\ncontrol open show default @rt_minigame_open\n"
                    + "control rt_minigame_cycle\ncontrol cycle show @rt_minigame_cycle\ncontrol fs_minigame\n"
                    + string.Join("\n", Enumerable.Range(0, 3).Select(item => $"control fs_item_{item} start_0 cycle win dim default @fs_minigame\nbutton pick_bonus @fs_item_{item}\n"
                        + $"control labels default haunted_helper sticky_pumpkin magic_orb @fs_item_{item}"))
                    + "\ncontrol fs_panel show hide\n" + string.Join("\n", Enumerable.Range(0, 12).Select(step => $"control step_{step} on default @fs_panel"))
                    + "\n" + string.Join("\n", Enumerable.Range(0, 4).Select(icon => $"control icon_{icon} wild default @fs_panel")) + "\ncontrol magic_ball_fly\ncontrol magic_ball_collapse",
                // Its icons and tall symbols (four rows high), each animated one with the still object its free spins' panel turns wild.
                ["slot/icons.object"] = string.Join("\n", Enumerable.Range(1, 22).Select(icon => ($"icon_{icon}", $"icon_{icon}_anim"))
                    .Concat(new[] { 4, 14 }.Select(icon => ($"icon_{icon}_4x1", $"icon_{icon}_anim_4x1")))
                    .Select(icon => $"node {icon.Item1}\ncontrol {icon.Item2} win\ncontrol still default wild @{icon.Item2}")),
            },
            // The holders its action plan and short reels' wilds look up, and the wilds' scene.
            [90] = new Dictionary<string, string>
            {
                ["slot/scene.object"] = "control icons_holder 500x300\ncontrol anim_icons_holder\ncontrol lines_holder\ncontrol indicator_holder\n"
                    + "control wild_holder_0\ncontrol wild_holder_1\ncontrol wild_holder_2\ncontrol blackout default show",
                ["slot/wild/wild.object"] = "control root default anim\ncontrol child_1 default wild_1 wild_3 wild_4 wild_5 wild_8 wild_9",
            },
        };

        /// <summary>Machine 163's icons (its scatters and progressive icon) and its jackpots' and chests' progressives.</summary>
        /// <summary>Machine 237's key indicator's bubble and idle times (its keys' progressive the stand-in's, 0).</summary>
        private const string Slot237CustomConfig = "{\"keyIndicator\": {\"bubbleHideTime\": 3000, \"bubbleHideTimeOnStart\": 3000, "
            + "\"idleMinInterval\": 5000, \"idleMaxInterval\": 10000, \"spinCountToShowBubble\": 3}}";

        /// <summary>Machine 147's good fortune on every spin.</summary>
        private const string Slot147CustomConfig = "{\"goodFortuneProbability\": 100, \"goodFortuneMinimalWinMultiplier\": 0}";

        private const string Slot163CustomConfig = "{\"icons\": {\"scatterIconId\": 1, \"freeSpinsScatterIconId\": 2, \"progressiveIconId\": 3}, "
            + "\"progressive\": {\"jackpotProgressiveIds\": [1, 2, 3], \"chestProgressiveIds\": [4, 5]}, \"monsterBook\": {\"cardStates\": [{\"7\": \"monster_7\"}]}}";

        /// <summary>
        /// Machine 174's random wilds (11 and 12, shown as 13), its jackpot's wilds (14 to 16), boosts (17, 18) and their frames
        /// (19, 20), its scatter (the server's, 10), its jackpots' progressives (1 to 3) and its wilds' (4), its teasers' levels.
        /// </summary>
        private const string Slot174CustomConfig = "{\"randomWild\": {\"replaceFromStartId\": 11, \"replaceFromEndId\": 12, \"randomWildSubstituteIconId\": 13}, "
            + "\"jackpot\": {\"wildIconId\": 14, \"wildProgressiveIconId\": 15, \"wildProgressiveFakeIconId\": 16, \"jackpotBoost1xIconId\": 17, \"jackpotBoost2xIconId\": 18, "
            + "\"jackpotBoostIconsId\": [17, 18], \"wildProgressiveStickyIconId\": 19, \"jackpotBoost1xFrameIconId\": 19, \"jackpotBoost2xFrameIconId\": 20, \"scatterIconId\": 10, "
            + "\"jackpotProgressiveIds\": [1, 2, 3], \"wildPrigressiveId\": 4, \"oneMoreFreeSpinIconId\": 20, \"randomBoostLevels\": [2, 3], "
            + "\"randomBoostShowInterval\": 5000, \"randomBoostHideInterval\": 3000}}";

        /// <summary>Machine 184's four jackpots' progressives in each of its two stages (1 to 4, 5 to 8: invented), no gong on the reels, its lists' other icons empty.</summary>
        private const string Slot184CustomConfig = "{\"FatherAnimationProbability\": 30, \"JackpotIcons\": [], \"GongIcons\": [], \"GrandJackpotIds\": [4], "
            + "\"ProgressiveJackpots\": [[1, 2, 3, 4], [5, 6, 7, 8]], \"ProgressiveIcons\": [[]], \"CollectiblesIcons\": [[]], \"SubstitueCollectiblesIcons\": [[]], "
            + "\"ProgressAmountMap\": [[]], \"FakeReelsIcons\": [[]], \"PrizeMultipliersIcons\": {}}";

        /// <summary>Machine 222's landing icons by their kind (on no strip: 11 to 20) and its scatters' most icons for a win.</summary>
        /// <summary>Machine 162's bonus wheels: twelve sectors and eight, a tenth of a second to their top speed (a degree a millisecond), spun for
        /// three tenths and braked over one whole turn; its total counted over a tenth (invented).</summary>
        private const string Slot162CustomConfig = "{\"Wheel1SectorsCount\": 12, \"Wheel2SectorsCount\": 8, \"AccelerationDuration\": 100, \"StartDuration\": 100, "
            + "\"MaxVelocity\": 1, \"RotationDuration\": 300, \"MinBreakingTurnoverCount\": 1, \"MinSecondWheelJPAnimationMultipier\": 3, \"BonusGameWinCountingTime\": 100}";

        private const string Slot222CustomConfig = "{\"LandingIcons\": {\"Normal\": [19], \"Wild\": [20], \"Scatter\": [11], \"Jackpot\": [12], "
            + "\"Multiplier\": [13], \"Puck\": [14], \"Puck2\": [15], \"Puck3\": [16], \"Ram\": [17], \"Tail\": [18]}, \"AnticipationMaxIconForWin\": [5], "
            + "\"ReplaceableIconIds\": [5], \"JackpotValueDictionary\": {\"1\": 7}, \"WheelStartSectorList\": [0, 12, 24], "
            + "\"BonusWheelConfig\": {\"AccelerateDuration\": 400, \"RotationDuration\": 600, \"RotationsPerSecond\": 1.5, \"Direction\": \"Left\"}}";

        /// <summary>Machine 290's one slot mode (its engine, shown in "default", hidden in "hide").</summary>
        private const string Slot290CustomConfig = "{\"SlotSwitchers\": [{\"GameMode\": 0, \"EngineIndexes\": [0], \"ActiveState\": \"default\", \"InactiveState\": \"hide\"}]}";

        /// <summary>Machine 340's mystery icon on its fake reels (19, on no strip) and the icons that stand in for it.</summary>
        // (212's dance board: its points 1 to 6 of its bonus, 0, upgraded 6, the feature its dice area points to.)
        private const string Slot212CustomConfig = "{\"PointFeatures\": {" + "\"1\": {\"featureId\": 0, \"upgradedFeatureId\": 6}, \"2\": {\"featureId\": 0, \"upgradedFeatureId\": 6}}, "
            + "\"ReferencePoints\": {\"3\": 1, \"4\": 1, \"5\": 1, \"6\": 1}, \"FeaturedFeatureTypes\": [0]}";

        private const string Slot340CustomConfig = "{\"MysteryIcons\": [19], \"ReplacementIcons\": [3, 4]}";

        /// <summary>Machine 153's fake icons, cash icons and their limits on the reels, and its free spins' slots in their order.</summary>
        private const string Slot153CustomConfig = "{\"regularSpinFakeIcons\": [2, 3, 4, 5], \"freeSpinsFakeIcons\": [2, 3, 4, 5], "
            + "\"bonusGameCashIcons\": [29, 30], \"bonusGameCashIconsOnReelsCount\": [3, 3, 3, 3, 3], \"freeSpinsSlotsPassOrder\": [1, 2, 3, 4, 5, 6, 7, 8], "
            + "\"wheel1SectorsCount\": 2, \"wheel1StartDuration\": 100, \"wheel1StopDuration\": 300, \"wheel2SectorsCount\": 2, \"wheel2StartDuration\": 100, "
            + "\"wheel2StopDuration\": 300, \"bonusGameWinCountingTime\": 100}";

        /// <summary>
        /// Machine 110's builder on its package's older scenes (V2), which the program finds from the loading scene it
        /// reads (the host's placeholders are of the form the slot asks for).
        /// </summary>
        public sealed class OlderScenesSlot110Builder : Slot110Builder
        {
            public override IGraphicsSlotParams GetSlotParameters()
            {
                var parameters = base.GetSlotParameters();
                parameters.SceneVersion = ContentSystem.Scenes.SceneVersion.V2;
                return parameters;
            }
        }

        /// <summary>Machine 120's builder on the older scenes (V2) that 101's stacked wild reads.</summary>
        public sealed class OlderScenesSlot120Builder : Slot120Builder
        {
            public override IGraphicsSlotParams GetSlotParameters()
            {
                var parameters = base.GetSlotParameters();
                parameters.SceneVersion = ContentSystem.Scenes.SceneVersion.V2;
                return parameters;
            }
        }

        /// <summary>Machine 113's builder on the older scenes (V2) that its components read.</summary>
        public sealed class OlderScenesSlot113Builder : Slot113Builder
        {
            public override IGraphicsSlotParams GetSlotParameters()
            {
                var parameters = base.GetSlotParameters();
                parameters.SceneVersion = ContentSystem.Scenes.SceneVersion.V2;
                return parameters;
            }
        }

        /// <summary>Machine 182's builder on the older scenes (V2) that its bugs read.</summary>
        public sealed class OlderScenesSlot182Builder : Slot182Builder
        {
            public OlderScenesSlot182Builder(ZALVETIA.Machines.Shared.ISlotConfigManager slotConfigManager) : base(slotConfigManager)
            {
            }

            public override IGraphicsSlotParams GetSlotParameters()
            {
                var parameters = base.GetSlotParameters();
                parameters.SceneVersion = ContentSystem.Scenes.SceneVersion.V2;
                return parameters;
            }
        }

        /// <summary>Machine 177's builder on the older scenes (V2) that its platinum icons' lights read.</summary>
        public sealed class OlderScenesSlot177Builder : Slot177Builder
        {
            public OlderScenesSlot177Builder(ZALVETIA.Machines.Shared.ISlotConfigManager slotConfigManager) : base(slotConfigManager)
            {
            }

            public override IGraphicsSlotParams GetSlotParameters()
            {
                var parameters = base.GetSlotParameters();
                parameters.SceneVersion = ContentSystem.Scenes.SceneVersion.V2;
                return parameters;
            }
        }

        /// <summary>Machine 153's builder on the older scenes (V2) that its panels, switcher and coins read.</summary>
        public sealed class OlderScenesSlot153Builder : Slot153Builder
        {
            public OlderScenesSlot153Builder(ZALVETIA.Machines.Shared.ISlotConfigManager slotConfigManager) : base(slotConfigManager)
            {
            }

            public override IGraphicsSlotParams GetSlotParameters()
            {
                var parameters = base.GetSlotParameters();
                parameters.SceneVersion = ContentSystem.Scenes.SceneVersion.V2;
                return parameters;
            }
        }

        /// <summary>Machine 107's builder on the older scenes (V2) that its footer, panel and icons' positions read.</summary>
        public sealed class OlderScenesSlot107Builder : Slot107Builder
        {
            public override IGraphicsSlotParams GetSlotParameters()
            {
                var parameters = base.GetSlotParameters();
                parameters.SceneVersion = ContentSystem.Scenes.SceneVersion.V2;
                return parameters;
            }
        }

        /// <summary>Machine 164's builder on the older scenes (V2) that its domino feature, wheel and transition read.</summary>
        public sealed class OlderScenesSlot164Builder : Slot164Builder
        {
            public override IGraphicsSlotParams GetSlotParameters()
            {
                var parameters = base.GetSlotParameters();
                parameters.SceneVersion = ContentSystem.Scenes.SceneVersion.V2;
                return parameters;
            }
        }

        /// <summary>Machine 158's builder on the older scenes (V2) that its fields, panel and sounds read.</summary>
        public sealed class OlderScenesSlot158Builder : Slot158Builder
        {
            public override IGraphicsSlotParams GetSlotParameters()
            {
                var parameters = base.GetSlotParameters();
                parameters.SceneVersion = ContentSystem.Scenes.SceneVersion.V2;
                return parameters;
            }
        }

        /// <summary>Machine 162's builder on the older scenes (V2) that its free spins, bonus and popups read.</summary>
        public sealed class OlderScenesSlot162Builder : Slot162Builder
        {
            public override IGraphicsSlotParams GetSlotParameters()
            {
                var parameters = base.GetSlotParameters();
                parameters.SceneVersion = ContentSystem.Scenes.SceneVersion.V2;
                return parameters;
            }
        }

        /// <summary>Machine 151's builder on the older scenes (V2) that its panels read.</summary>
        public sealed class OlderScenesSlot151Builder : Slot151Builder
        {
            public OlderScenesSlot151Builder(ZALVETIA.Machines.Shared.ISlotConfigManager slotConfigManager) : base(slotConfigManager)
            {
            }

            public override IGraphicsSlotParams GetSlotParameters()
            {
                var parameters = base.GetSlotParameters();
                parameters.SceneVersion = ContentSystem.Scenes.SceneVersion.V2;
                return parameters;
            }
        }

        /// <summary>Machine 197's builder on the older scenes (V2) that its wheel feature, scoops and mini game read.</summary>
        public sealed class OlderScenesSlot197Builder : Slot197Builder
        {
            public OlderScenesSlot197Builder(ZALVETIA.Machines.Shared.ISlotConfigManager slotConfigManager) : base(slotConfigManager)
            {
            }

            public override IGraphicsSlotParams GetSlotParameters()
            {
                var parameters = base.GetSlotParameters();
                parameters.SceneVersion = ContentSystem.Scenes.SceneVersion.V2;
                return parameters;
            }
        }

        /// <summary>Machine 146's builder on the older scenes (V2) that its expanding reels read.</summary>
        public sealed class OlderScenesSlot146Builder : Slot146Builder
        {
            public override IGraphicsSlotParams GetSlotParameters()
            {
                var parameters = base.GetSlotParameters();
                parameters.SceneVersion = ContentSystem.Scenes.SceneVersion.V2;
                return parameters;
            }
        }

        public sealed class OlderScenesSlot92Builder : Slot92Builder
        {
            public override IGraphicsSlotParams GetSlotParameters()
            {
                var parameters = base.GetSlotParameters();
                parameters.SceneVersion = ContentSystem.Scenes.SceneVersion.V2;
                return parameters;
            }
        }

        /// <summary>Machine 174's builder on the newer scenes (V3) that its jackpot panel, random wilds and popup read.</summary>
        public sealed class NewerScenesSlot174Builder : Slot174Builder
        {
            public NewerScenesSlot174Builder(ZALVETIA.Machines.Shared.ISlotConfigManager slotConfigManager) : base(slotConfigManager)
            {
            }

            public override IGraphicsSlotParams GetSlotParameters()
            {
                var parameters = base.GetSlotParameters();
                parameters.SceneVersion = ContentSystem.Scenes.SceneVersion.V3;
                return parameters;
            }
        }

        public sealed class NewerScenesSlot94Builder : Slot94Builder
        {
            public override IGraphicsSlotParams GetSlotParameters()
            {
                var parameters = base.GetSlotParameters();
                parameters.SceneVersion = ContentSystem.Scenes.SceneVersion.V3;
                return parameters;
            }
        }

        public sealed class NewerScenesSlot96Builder : Slot96Builder
        {
            public override IGraphicsSlotParams GetSlotParameters()
            {
                var parameters = base.GetSlotParameters();
                parameters.SceneVersion = ContentSystem.Scenes.SceneVersion.V3;
                return parameters;
            }
        }

        /// <summary>Machine 97's builder on the older scenes (V2) that its pick game, panels and popups read.</summary>
        public sealed class OlderScenesSlot97Builder : Slot97Builder
        {
            public override IGraphicsSlotParams GetSlotParameters()
            {
                var parameters = base.GetSlotParameters();
                parameters.SceneVersion = ContentSystem.Scenes.SceneVersion.V2;
                return parameters;
            }
        }

        /// <summary>Machine 156's builder on the older scenes (V2) that its step bars read.</summary>
        public sealed class OlderScenesSlot156Builder : Slot156Builder
        {
            public override IGraphicsSlotParams GetSlotParameters()
            {
                var parameters = base.GetSlotParameters();
                parameters.SceneVersion = ContentSystem.Scenes.SceneVersion.V2;
                return parameters;
            }
        }

        /// <summary>What the host hands the machines that it hosts, beside the game and the server.</summary>
        private sealed class Host : IDispatcher, IMachineRequestProviderFactory, IMachineServiceFacade, IUiControlFactory,
            IUpgradeButtonUiControllerCreator, IExperienceController
        {
            public void Add(double bet, double multiplier)
            {
            }

            public void AnimateIndicator()
            {
            }

            public SlotUiControlFactory Controls { get; init; }

            public T CreateAndInitialize<T>(params object[] args) where T : UiControl => Controls.CreateAndInitialize<T>(args);

            public Task<T> CreateAndInitializeAsync<T>(params object[] args) where T : UiControl => Controls.CreateAndInitializeAsync<T>(args);

            public T TryCreateAndInitialize<T>(params object[] args) where T : UiControl => Controls.CreateAndInitialize<T>(args);

            public Task InitializeAsync(int subGameId, ControlNode collectiblesHolder, ControlNode upgradeBtnInfoTooltipHolder) => Task.CompletedTask;

            /// <summary>The game, on whose thread the program's dispatcher runs the game's work.</summary>
            public Game Game { get; init; }

            public Task ToGameThreadAsync(Action action) => MiniGameHost.ToGameThreadAsync(Game, action);

            public void SetRequestFacade(IRequestFacade requestFacade)
            {
            }

            /// <summary>The game server and the machines' converters, as the program's facade asks a scatter selection of them.</summary>
            public GameService Service;
            public ProviderFactory Providers;

            public async Task<TResponse> GetScatterAsync<TMessage, TResponse>(ScatterRequestParams requestParams, CancellationToken token) =>
                new ResponseConverter(Providers).Convert<TMessage, TResponse>(await Service.BonusAsync<TMessage>(requestParams.Selection, requestParams.SubGameId, Slots.Common.Plugin.Model.BonusAction.Select));
        }

        [Fact]
        public async Task Each_machine_of_the_range_built_through_the_factory_starts_and_spins_against_the_game_server()
        {
            // One game opens the machines in turn, as the program does (the reels engine's configs are read once from
            // the game's common package).
            using var host = RangeHost();
            foreach (var (machine, builder) in Builders)
            {
                await StartAndSpinAsync(host, machine, builder);
            }
        }

        /// <summary>
        /// A machine's reels show the start's view before any spin (a multi-engine slot's first engine its part of it).
        /// </summary>
        [Theory]
        [InlineData(4)] // one engine
        [InlineData(146)] // one engine, made by its own component
        [InlineData(162)] // two engines, laid out by its own icon enumerator component
        [InlineData(97)] // its own engine, over three rows hidden above the reels (its tall symbols' tops)
        [InlineData(83)] // its own engine, its entities made as the factory makes them
        [InlineData(45)] // the engine's factory's entities, on long icons' enumerators: 4 rows, long icons of 3
        [InlineData(52)] // 4 rows, long icons of 2
        [InlineData(54)]
        [InlineData(58)] // 4 rows, long icons of 4
        [InlineData(60)] // 3 rows, its long wild of 3
        [InlineData(62)] // 4 rows, its long icon of 1
        [InlineData(90)] // its own engine, a rhombus of long icons
        [InlineData(102)] // the engine's factory's entities, on its secret symbols' enumerator over the default one
        public async Task A_machines_reels_show_the_starts_view_before_any_spin(int machine)
        {
            using var host = RangeHost();
            // (97's tall symbols and the long icons off their strips: their cells show the view's icons as they are.)
            var tall = new Dictionary<int, int[]> { [97] = new[] { 4, 14 }, [45] = new[] { 2, 3, 4, 13, 14 }, [52] = new[] { 3, 4, 5, 6, 7, 13, 14, 15, 16 },
                [54] = new[] { 4, 5, 6, 7, 12, 13, 14, 15 }, [58] = new[] { 3, 4, 5, 6, 13, 14, 15, 16, 17 }, [60] = new[] { 13 }, [62] = new[] { 1 },
                [90] = new[] { 1, 3, 4, 5 } };
            var feature = tall.TryGetValue(machine, out var icons) ? new Feature(default, c => c.Reels = c.Reels.Select(strip => strip.Select(icon => icons.Contains(icon) ? 8 : icon).ToList()).ToList(), null, null) : null;
            await StartAndSpinAsync(host, machine, Builders[machine], feature, (server, game, bet) =>
            {
                // (The stand-in's start tells its strips as the view: the engine's rows show its first rows.)
                var view = game.ResponseWrapper.REStartGameResponse.InitialReels.Transpose();
                var engines = game.ReelsGame.GameEnvironment as ZALVETIA.Machines.Slot.MultiEngine.MultiEngineMachineEnvironment;
                view = engines?.MultiSlotParams.ReelMappings[0].ExtractSubViewReels(view) ?? view;
                var engine = game.ReelsGame.ReelEngine;
                var rows = Enumerable.Range(0, engine.ReelConfig.LineCount).ToList();
                Assert.Equal(view.Select(cells => rows.Select(row => cells[row]).ToList()).ToList(),
                    view.Select((_, reel) => rows.Select(row => engine.GetStopedIconIndex(reel, row)).ToList()).ToList());
            });
        }

        /// <summary>A machine's reels show the answer's view, every row, after a spin that wins on a line.</summary>
        [Theory]
        [InlineData(99)] // the free-fall reels: each symbol falls back onto its row with the answer's icon
        [InlineData(90)] // its own engine, its long icons off its strips
        public async Task A_machines_reels_show_the_answers_view_after_a_line_wins_stop(int machine)
        {
            using var host = RangeHost();
            var longIcons = machine == 90 ? new[] { 1, 3, 4, 5 } : new int[0];
            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Line,
                c => c.Reels = c.Reels.Select(strip => strip.Select(icon => longIcons.Contains(icon) ? 8 : icon).ToList()).ToList(), null, game => (server, bet) =>
                {
                    var view = game.ResponseWrapper.SpinResult.viewReels;
                    Assert.Equal(view, view.Select((cells, row) => cells.Select((_, reel) => game.ReelsGame.ReelEngine.GetStopedIconIndex(reel, row)).ToList()).ToList());
                }));
        }

        /// <summary>
        /// Machine 52's answer with a wild right above a tall icon on a reel's last row: the wild's cell takes the tall icon,
        /// which so covers its full height, as a wild above a tall icon higher up the reel does.
        /// </summary>
        [Fact]
        public async Task Slot52_wild_above_a_tall_icon_on_the_last_row_takes_the_tall_icon()
        {
            using var host = RangeHost();
            await StartAndSpinAsync(host, 52, Builders[52], play: (server, game, bet) =>
            {
                var configuration = server.Configuration(52);
                // Each strip ordinary icons, then the wild (15) and a tall icon (3): a stop on its first shows them on the last two rows.
                var column = Enumerable.Repeat(8, configuration.Rows - 2).Concat(new[] { 15, 3 }).ToList();
                configuration.Reels = configuration.Reels.Select(_ => column.ToList()).ToList();
                var logic = game.ReelsGame.GameLogic;
                for (var spin = 0; spin < 20; spin++)
                {
                    var answered = game.ResponseWrapper.SpinResult;
                    host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
                    host.RunUntil(() => game.ResponseWrapper.SpinResult != answered && logic.ActiveStateIs(ReelsEngine.BaseGame.ReelsStates.Idle), "the spin ends in idle");
                    var view = game.ResponseWrapper.SpinResult.viewReels;
                    var reel = Enumerable.Range(0, configuration.Reels.Count).FirstOrDefault(r => view.Select(row => row[r]).SequenceEqual(column), -1);
                    if (reel >= 0)
                    {
                        Assert.Equal(column.Take(configuration.Rows - 2).Concat(new[] { 3, 3 }), game.ReelsGame.CurrentResponse.ViewReels[reel]);
                        return;
                    }
                }

                Assert.Fail("no stop showed the wild above the tall icon on the last row");
            });
        }

        /// <summary>
        /// A line win's icons play their animation: the line actions start each winning icon's looped copy of it ("repeated"),
        /// which the icon model makes as it gathers the icon's animation.
        /// </summary>
        [Theory]
        [InlineData(4)]
        public async Task A_line_wins_icons_play_their_animation(int machine)
        {
            using var host = RangeHost();
            var started = 0;
            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Line, _ => { }, null, game =>
            {
                game.ReelsGame.ReelEngine.AnimationStarted += _ => started++;
                return (server, bet) => host.RunUntil(() => started > 0, $"machine {machine}'s winning icons play their animation");
            }));
        }

        /// <summary>
        /// A newer slot's footer stands on the slot's scene: drawn with it, and updated once a frame whether the slot runs or is
        /// paused (its tickable updates it then).
        /// </summary>
        [Fact]
        public async Task A_newer_slots_footer_is_drawn_and_updated_with_the_slot()
        {
            const int machine = 117;
            using var host = RangeHost();
            await StartAndSpinAsync(host, machine, Builders[machine], play: (server, game, bet) =>
            {
                var probe = new NodeProbe(host.Game);
                host.OnGameThread(() => game.FooterComponent.Footer.SlotFooter.RootComponent.AddChild(probe));
                // (The slot drawn as its screen draws it.)
                host.OnGameThread(() =>
                {
                    host.Game.RenderContext.BatchStateManager.Begin();
                    game.Draw(host.Game.RenderContext);
                    host.Game.RenderContext.BatchStateManager.End();
                });
                Assert.Equal(1, probe.Draws);
                foreach (var paused in new[] { false, true, false })
                {
                    host.OnGameThread(() => game.Pause(paused));
                    probe.Updates = 0;
                    host.RunUntil(() => probe.Updates > 0, paused ? "the paused footer updates" : "the footer updates");
                    Assert.Equal(1, probe.Updates);
                }
            });
        }

        /// <summary>A node that counts its updates and draws.</summary>
        private sealed class NodeProbe : ContainerNode
        {
            public int Updates;
            public int Draws;

            public NodeProbe(Game game) : base(game)
            {
            }

            public override void Update(GameTime time, Evtero.Models.TransformModel transformModel, Evtero.Models.AbstractModel[] customModels)
            {
                Updates++;
                base.Update(time, transformModel, customModels);
            }

            public override void Draw(Evtero.Graphics.RenderContext renderContext)
            {
                Draws++;
                base.Draw(renderContext);
            }
        }

        /// <summary>
        /// A machine's scatter game that the spin's answer names (its mini game id, the server's for the machine): a cheat's
        /// scatters open it, the player plays it to its end, and the machine is back in its idle state with the spin's and
        /// the game's prize paid and told.
        /// </summary>
        [Theory]
        [InlineData(134, 14, true)] // its wheel of fortune (its wheel icon's id), which turns by itself; its coins' panel flies off
        [InlineData(177, 14, true)] // its wheel, turned by its start button; its coins' panel is closed by its back button
        [InlineData(164, 1, true)] // its double wheel, which turns by itself; its win popup is closed by its back button
        [InlineData(141, 1, true)] // 164's double wheel in 141's scene, as 141's builder joins it
        [InlineData(112, 1, false)] // its progress bonus's win popup (the spin's win), closed by its back button
        [InlineData(117, 15, false)] // its wheel of fortune, which turns by itself, stopped on no prize (the stand-in's game lost): the spin's win told alone
        [InlineData(178, 1, false, 3)] // its pick of three, which reveals each button's re-spins, then the three re-spins the pick gave
        [InlineData(178, 2, false, 3)] // its feature selection's pick, then the re-spins
        [InlineData(106, 1, true)] // its wheel (older scenes), turned by its spin button, stopped on the server's sector
        public async Task A_scatter_opens_the_machines_mini_game_which_plays_to_its_end(int machine, int miniGameId, bool drawsPrize, int reSpins = 0)
        {
            using var host = RangeHost();
            // (141's double wheel and win popup are 164's; 106's wheel, its spin button and their backgrounds, music, voices and sounds.)
            var popups = machine == 141 ? new Feature(default, _ => { }, OwnFiles[164].Where(file => file.Key.StartsWith("slot/popups/")).ToDictionary(file => file.Key, file => file.Value), null)
                : machine == 106 ? new Feature(default, _ => { }, new Dictionary<string, string> { ["slot/popups/scatter/scene.object"] = "button btn_spin press hide\n"
                    + "control btn_bg win hide\ncontrol wheel_bg hide\ncontrol wheel hide\ncontrol music play_music\ncontrol voices bullseye_bonus free_spins\n"
                    + "control click_sound default click\ncontrol click_sound2 default click\ncontrol stars show\ncontrol glow show\ncontrol win_sound play" }, null) : null;
            await StartAndSpinAsync(host, machine, Builders[machine], popups, play: (server, game, bet) =>
            {
                var configuration = server.Configuration(machine);
                configuration.MiniGameId = miniGameId;
                // Three scatters give no free spins of their own: the game's prize is one of eight, the server's draw (a wheel's stop).
                configuration.ScattersForFreeSpins = 3;
                configuration.FreeSpinsWon = 0;
                configuration.BonusPrizes = configuration.BonusDrawnFrom = 8;
                configuration.ScatterReSpins = reSpins;
                // (117's wheel wins nothing: its footer's sender holds the spin's win back for the wheel's prize.)
                configuration.BonusLost = machine == 117;
                // (The spin wins on its lines beside the scatters, paid once: 112's popup shows that win; so do 178's re-spins.)
                // (106's 1 is its bonus icon, whose anticipation its empty game config has none of: its 9.)
                configuration.Reels = configuration.Reels.Select(strip => Enumerable.Repeat(machine == 106 ? 9 : 1, strip.Count).ToList()).ToList();
                ((ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment).CheatArea.LastCheat =
                    Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Scatter;
                var stateMachine = game.ReelsGame.GameEnvironment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
                // (The answer that opens the game names it; the spins asked: the scatter's and its re-spins, where it gives them.)
                var opened = 0;
                var spins = 0;
                stateMachine.Scatter.Entering += () => opened = game.ResponseWrapper.SpinResult.minigameId;
                long won = 0;
                stateMachine.MakeRequest.ParamedEntered += (answer, _) => (spins, won) = (spins + 1, won + answer.WinAmount);
                host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
                // (117's scatter win is its plan builder's: a yellow bound round each scatter.)
                if (machine == 117)
                    host.RunUntil(() => game.ReelsGame.GameEnvironment.LineRenderObject.DrawableLines.Any(line => line.Color.R == 255 && line.Color.G == 255 && line.Color.B == 0),
                        "117's scatters' bounds are drawn");
                foreach (var button in machine == 177 ? new[] { "start_button", "back_button" } : machine is 134 or 117 ? new string[0] : machine == 178 ? new[] { "item_1" } : machine == 106 ? new[] { "btn_spin" } : new[] { "back_button" })
                {
                    Action found = null;
                    host.RunUntil(() => (found = FindButton(host.Game, button)) != null, $"machine {machine}'s {button} shows");
                    host.OnGameThread(found);
                }

                // The game's prize is paid (a drawn one beside the spin's win) and the machine goes on to its idle state.
                var paid = GameServer.StartingBalance - bet;
                host.RunUntil(() => (!drawsPrize || server.Balance > paid + game.ResponseWrapper.SpinResult.winAmount) && stateMachine.ActiveStateIs(stateMachine.Idle.Id),
                    $"machine {machine}'s game ends in its idle state");
                Assert.Equal(miniGameId, opened);
                Assert.Equal(1 + reSpins, spins);
                // (Re-spins' footer tells their win once, as the last re-spin stops: that answer's, the scatter's spin's and theirs.)
                var win = reSpins > 0 ? game.ResponseWrapper.SpinResult.winAmount : server.Balance - paid;
                host.RunUntil(() => win.ToString("N0") == game.FooterComponent.Footer.SlotFooter.WinText.TextRenderer.Text, $"machine {machine}'s footer shows the spin's and the game's win");
                // The session's coins are the server's balance: the spin's win told to the slot once (178's re-spins' whole win as
                // the last stops).
                Assert.Equal(server.Balance, ((ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment).GameSession.CurrentCoins);
            });
        }

        /// <summary>
        /// Machine 164's domino path: each spin's progressive steps (its domino icon, 12, invented, once on each of its regular
        /// slot's reels: five a spin) fly as dominoes onto its panel's first path (ten); the second spin completes it: its
        /// congratulations' popup shows until it hides (posted, as its scene's show would run into it: invented), the path's
        /// completion is told, its prize popup shows the path's prize (its checkpoint's multiple, 5, invented, of the average bet
        /// the answer tells: the two spins' bet) until its back button, the panel goes on to its next path and the machine to
        /// its idle state, the prize in both balances. The second row plays 18 spins before the machine opens (90 steps: the
        /// fifth path, of thirty, restored with twenty): the second spin completes the fifth path at the bar's end (the server
        /// telling it full, 100), its congratulations show, no prize popup (the map's end: its map popup has no trigger), and
        /// the panel starts over on its first path.
        /// </summary>
        [Theory]
        [InlineData(0)]
        [InlineData(18)]
        public async Task Slot164_domino_path_completed_shows_its_popups_and_the_panel_goes_on_to_its_next_path(int played)
        {
            const int machine = 164;
            using var host = RangeHost();
            // Its panel's paths (the first's ten dominoes and the fifth's last ten, each with its halves' pips), the next domino,
            // the flying ones' halves and states, and its popups (the congratulations' states, the prize's back button and text).
            var pips = string.Join(" ", Enumerable.Range(0, 7));
            string Dominoes(int first, int path) => string.Join("\n", Enumerable.Range(first, 10).Select(domino => $"control domino_{domino} show hide @path_{path}\n"
                + $"control domino_slice_up {pips} @domino_{domino}\ncontrol domino_slice_down {pips} @domino_{domino}"));
            var files = new Dictionary<string, string>
            {
                ["slot/scene.object"] = OwnFiles[machine]["slot/scene.object"].Replace("control next_domino @domino_panel", "control next_domino "
                    + string.Join(" ", Enumerable.Range(0, 7).Select(pip => $"next_{pip}")) + " @domino_panel\ncontrol domino_paths "
                    + string.Join(" ", Enumerable.Range(0, 5).Select(path => $"path_{path}")) + " @domino_panel\nnode path_0 @domino_panel\nnode path_1 @domino_panel\n"
                    + $"node path_4 @domino_panel\n{Dominoes(0, 0)}\n{Dominoes(20, 4)}")
                    .Replace("control domino_item_0\ncontrol domino_item_gold\n", string.Concat(new[] { "domino_item_0", "domino_item_gold" }.Select(item =>
                        $"control {item} show landing flying hide disappear\ncontrol domino_slice_up {pips} @{item}\ncontrol domino_slice_down {pips} @{item}\n"))),
                ["slot/popups/congrats/scene.object"] = "control root show hide",
                ["slot/popups/doubloon_jackpot/scene.object"] = "button back_button\ntext total_win_text",
            };
            void Configure(MachineConfiguration c)
            {
                c.ProgressiveIcons = new List<int> { 12 };
                c.ProgressiveSize = 100;
                c.Dominoes = 28;
                c.DominoPrizes = new Dictionary<int, int> { [10] = 5 };
                // (No scatter, 1: no wheel.)
                c.Reels = Enumerable.Range(0, c.Reels.Count).Select(reel => reel < 5 ? new List<int> { 12, 2, 3, 4, 5, 6 } : new List<int> { 2, 3, 4, 5, 6, 7 }).ToList();
            }

            Task Played(GameServer server) => PlayedSpinsAsync(server, machine, Enumerable.Repeat(Slots.Common.Network.ApiRequests.ApiRequest.Cheat.None, played).ToArray());
            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(default, Configure, files, null, Played), (server, game, bet) =>
            {
                var environment = (ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment;
                var popups = new Popups();
                environment.EventAggregator.AddListener(popups);
                var stateMachine = environment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
                var spins = 0;
                stateMachine.MakeRequest.ParamedEntered += (_, _) => spins++;
                var path = ReelsEngine.V2ToV3Migration.GameComponentExtensions.GetStateMachine(
                    ReelsEngine.V2ToV3Migration.GameComponentExtensions.FindById<Evtero.Scene.V2.SceneObject>(environment.SlotScene, "domino_paths"));
                host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
                host.RunUntil(() => spins == 1 && stateMachine.ActiveStateIs(stateMachine.Idle.Id), "the first spin's five dominoes fly and the machine is idle");
                Assert.Equal(played == 0 ? "path_0" : "path_4", path.GetActiveStates().First().Id);
                Assert.Empty(popups);

                host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
                host.RunUntil(() => popups.Count == 1, "the path's congratulations show");
                host.OnGameThread(() => Evtero.Ext.SceneObjectExtensions.PostStateMachineEvent((Evtero.Scene.V2.SceneObject)popups[0], "hide"));
                if (played > 0)
                {
                    host.RunUntil(() => stateMachine.ActiveStateIs(stateMachine.Idle.Id) && path.GetActiveStates().First().Id == "path_0", "the panel starts over and the machine is idle");
                    Assert.Single(popups);
                    Assert.Equal(server.Balance, environment.GameSession.CurrentCoins);
                    return;
                }
                Action back = null;
                host.RunUntil(() => popups.Count == 2 && (back = FindButton(host.Game, "back_button")) != null, "the path's prize popup shows");
                Assert.Equal((5 * bet).ToString("#,0", System.Globalization.CultureInfo.InvariantCulture),
                    ReelsEngine.V2ToV3Migration.GameComponentExtensions.GetFormattedTextLine(ReelsEngine.V2ToV3Migration.GameComponentExtensions.BfSearch(popups[1], "total_win_text")).Text);
                host.OnGameThread(back);
                host.RunUntil(() => stateMachine.ActiveStateIs(stateMachine.Idle.Id) && path.GetActiveStates().First().Id == "path_1",
                    "the panel goes on to its next path and the machine to idle");
                Assert.Equal(2, spins);
                Assert.Equal(server.Balance, environment.GameSession.CurrentCoins);
            });
        }

        /// <summary>
        /// Machine 164's progressive states told as an empty list (its progressive icon, 12, but no progressive under any id), by
        /// its start and its spin: the machine starts, as with none told, and its spin ends in idle, the session's coins the
        /// server's balance.
        /// </summary>
        [Fact]
        public async Task Slot164_empty_progressive_states_start_and_spin_as_none_told()
        {
            const int machine = 164;
            using var host = RangeHost();
            void Configure(MachineConfiguration c)
            {
                c.ProgressiveIcons = new List<int> { 12 };
                c.ProgressiveIds = new List<int>();
            }

            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(default, Configure, null, null), (server, game, bet) =>
            {
                var environment = (ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment;
                var stateMachine = environment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
                var spins = 0;
                stateMachine.MakeRequest.ParamedEntered += (_, _) => spins++;
                host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
                host.RunUntil(() => spins == 1 && stateMachine.ActiveStateIs(stateMachine.Idle.Id), "the spin ends in idle");
                Assert.Equal(server.Balance, environment.GameSession.CurrentCoins);
            });
        }

        /// <summary>
        /// Machine 110's progress panel (its progressive 1, of three): each spin's progress icons (13, two a spin beside the line
        /// cheat's win) move it on; the second spin fills it and plays its bonus (its popup's show and win, both invented), whose
        /// prize the server pays; the slot is told each spin's win and the prize once: the session's coins are the server's
        /// balance, the machine idle. The second row's panel, of two, each spin fills from empty to its end (the server telling
        /// it full, its size): each plays the bonus.
        /// </summary>
        [Theory]
        [InlineData(3)]
        [InlineData(2)]
        public async Task Slot110_full_progress_panel_plays_its_bonus_and_pays_its_prize_once(int size)
        {
            const int machine = 110;
            using var host = RangeHost();
            var files = new Dictionary<string, string> { ["slot/popups/progressbar/scene.object"] = "control root show win" };
            void Configure(MachineConfiguration c)
            {
                c.ProgressiveIds = new List<int> { 1 };
                c.ProgressiveIcons = new List<int> { 13 };
                c.ProgressiveSize = size;
                c.ProgressiveMiniGameId = 2;
                c.ProgressivePanelBonus = true;
                c.Reels = c.Reels.Select(strip => strip.Where(icon => icon != 13).ToList()).ToList();
                c.Reels[0] = Enumerable.Repeat(13, c.Rows).ToList();
            }

            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(default, Configure, files, null), (server, game, bet) =>
            {
                var environment = (ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment;
                var stateMachine = environment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
                var spins = 0;
                long won = 0;
                stateMachine.MakeRequest.ParamedEntered += (answer, _) => (spins, won) = (spins + 1, won + answer.WinAmount);
                for (var spin = 1; spin <= 2; spin++)
                {
                    environment.CheatArea.LastCheat = Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Line;
                    host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
                    host.RunUntil(() => spins == spin && stateMachine.ActiveStateIs(stateMachine.Idle.Id), $"spin {spin} ends in idle");
                }

                Assert.True(server.Balance > GameServer.StartingBalance - 2 * bet + won, "the bonus's prize is paid");
                Assert.Equal(server.Balance, environment.GameSession.CurrentCoins);
                // (its popup taken away once: the engine warned of no second dispose)
                Assert.DoesNotContain(host.LoggedWarnings, warning => warning.StartsWith("Double dispose"));
            });
        }

        /// <summary>
        /// Machine 158's progress panel (its progression's panel, id 0): a spin whose progress icons (16, the first reel's six
        /// rows) fill its bar of six from empty (the server telling it full, its size) plays its bonus, the progress popup
        /// (its scene, show state and picks invented), whose pick's coins are paid; the next spin, no icon, plays no bonus,
        /// and the session's coins are the server's balance, the machine idle.
        /// </summary>
        [Fact]
        public async Task Slot158_full_progress_panel_plays_its_bonus_once()
        {
            const int machine = 158;
            using var host = RangeHost();
            var files = new Dictionary<string, string> { ["slot/popups/progressive/scene.object"] = "control root show1\ntext pay_text\nbutton back_button1 win\n"
                + string.Join("\n", Enumerable.Range(0, 3).Select(pick => $"button button{pick} up dim win")) };
            void Configure(MachineConfiguration c)
            {
                c.ProgressiveSize = 6;
                c.ProgressiveMiniGameId = 1;
                c.ProgressivePanelBonus = true;
                c.Reels = c.Reels.Select(strip => strip.Where(icon => icon != 16).ToList()).ToList();
                c.Reels[0] = Enumerable.Repeat(16, c.Rows).ToList();
            }

            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(default, Configure, files, null), (server, game, bet) =>
            {
                var environment = (ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment;
                var stateMachine = environment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
                var popups = new Popups();
                environment.EventAggregator.AddListener(popups);
                var spins = 0;
                stateMachine.MakeRequest.ParamedEntered += (_, _) => spins++;
                host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
                Action pick = null;
                host.RunUntil(() => popups.Count == 1 && (pick = FindButton(host.Game, "button0")) != null, "the full bar's bonus shows its popup");
                host.OnGameThread(pick);
                host.RunUntil(() => spins == 1 && stateMachine.ActiveStateIs(stateMachine.Idle.Id), "the bonus ends and the machine is idle");
                Assert.Equal(server.Balance, environment.GameSession.CurrentCoins);

                server.Configuration(machine).Reels[0] = server.Configuration(machine).Reels[1];
                host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
                host.RunUntil(() => spins == 2 && stateMachine.ActiveStateIs(stateMachine.Idle.Id), "the next spin ends in idle");
                var frames = 0;
                host.RunUntil(() => ++frames > 30, "the machine's frames after the spin");
                Assert.Single(popups);
                Assert.Equal(server.Balance, environment.GameSession.CurrentCoins);
            });
        }

        /// <summary>
        /// Machine 158's jackpot tooltip, shown as the machine starts, lights its progression's steps on its twelve items: the
        /// spin played before it opened (its progress icons, 16, on the first reel's six rows, of a progression of twelve) gives
        /// six steps, its first six items play their win and the others are dimmed.
        /// </summary>
        [Fact]
        public async Task Slot158_jackpot_tooltip_shown_at_the_start_lights_its_progressions_steps()
        {
            const int machine = 158;
            using var host = RangeHost();
            void Configure(MachineConfiguration c)
            {
                c.ProgressiveSize = 12;
                c.Reels = c.Reels.Select(strip => strip.Where(icon => icon != 16).ToList()).ToList();
                c.Reels[0] = Enumerable.Repeat(16, c.Rows).ToList();
            }

            Task Played(GameServer server) => PlayedSpinsAsync(server, machine, Slots.Common.Network.ApiRequests.ApiRequest.Cheat.None);
            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(default, Configure, null, null, Played), (server, game, bet) =>
            {
                var environment = (ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment;
                string State(int item) => ReelsEngine.V2ToV3Migration.GameComponentExtensions.GetStateMachine(ReelsEngine.V2ToV3Migration.GameComponentExtensions
                    .FindById<Evtero.Scene.V2.SceneObject>(environment.SlotScene, $"item_{item}")).GetActiveStates().First().Id;
                var frames = 0;
                host.RunUntil(() => ++frames > 30, "the tooltip shows");
                Assert.Equal(Enumerable.Range(0, 12).Select(item => item < 6 ? "win" : "dimmed"), Enumerable.Range(0, 12).Select(State));
            });
        }

        /// <summary>
        /// The first-commit panels of 117, 122 and 156 filled from empty to their end in one spin (the server telling the bar
        /// full, its size, 0 round it as the empty bar): 117's plays its bonus (its pick popup shows: its scene's names and
        /// states invented; played to its end, the next spin, which fills the bar from empty again, plays it again),
        /// 122's meter plays its full bar's big win (its prize's), and 156's free spins' step bar lights its
        /// step in the free spins the player left under way (its bar of one step: one icon, 14, each free spin). They saw a
        /// full bar only where the progress fell below the one shown. 97's (its pumpkins, 18) plays its books' pick (its progress
        /// bonus) and its win popup, the prize paid once (its free spins' orbs' panel, 2, told empty: its own icons come in its free spins).
        /// </summary>
        [Theory]
        [InlineData(117)]
        [InlineData(122)]
        [InlineData(156)]
        [InlineData(97)]
        public async Task A_machines_own_progress_panel_filled_from_empty_in_one_spin_plays_its_bonus(int machine)
        {
            using var host = RangeHost();
            // Its panel's progress icon and the reel that shows it on each row (122's right slot's, on its tall engine).
            var (icon, reel) = machine == 117 ? (12, 0) : machine == 122 ? (39, 5) : machine == 97 ? (18, 0) : (14, 0);
            // (117's pick's star and the nodes its pick plays, and its win popup's texts and button.)
            var files = machine == 117 ? new Dictionary<string, string> { ["slot/popups/progressbar/multiplayer/scene.object"] = "control root intro game\nbutton start_btn\nbutton item_0 win\n"
                    + "control total_win win\ntext win_txt @total_win\ncontrol fly_object fly default\ntext win_text @fly_object\ncontrol fly_particle fly default\n"
                    + "control sounds_stars down win\ncontrol partkl_sound play\ncontrol glow_0 glow_loop\ncontrol star_glow win\ncontrol bg_sounds play default",
                    ["slot/popups/progressbar/win/scene.object"] = "text totalwin_text_shade\ntext formula_text_shade\nbutton back_button" }
                : machine == 122 ? new Dictionary<string, string> { ["slot/scene.object"] = OwnFiles[machine]["slot/scene.object"].Replace("control prize_frame @", "control prize_frame win big_win @")
                    + "\nvideo flying_bat_video @flying_bat_anim",
                    ["slot/icons.object"] = string.Join("\n", Enumerable.Range(1, 42).Select(icon => $"node icon_{icon}\ncontrol icon_{icon}_anim win")) }
                // (97's panel, its bar, texts, castle and witch; its books' pick, three books, and its win popup.)
                : machine == 97 ? new Dictionary<string, string> { ["slot/scene.object"] = OwnFiles[97]["slot/scene.object"] + "\ncontrol progress_bar_holder show lock hide\n"
                    + "progress progress_box @progress_bar_holder\ntext totalwin_txt @progress_bar_holder\ntext points_txt @progress_bar_holder\n"
                    + "control castle win @progress_bar_holder\ncontrol witch anim @progress_bar_holder",
                    ["slot/popups/progressbar/multiplayer/scene.object"] = "control root intro\n" + string.Join("\n", Enumerable.Range(0, 3).Select(book => $"button item_{book} win dimmed"))
                    + "\ncontrol total_win win\ntext totalwin_text @total_win\ncontrol fly_partical fly default\ncontrol sounds_books down win\ncontrol partkl_sound play\n"
                    + "control bg_sounds play default\ncontrol shoose_a_book play",
                    ["slot/popups/progressbar/win/scene.object"] = "text totalwin_text\ntext formula_text\nbutton back_button" }
                : null;
            void Configure(MachineConfiguration c)
            {
                // (No icon of its panels on the strips: 117's super wild, 17, 156's base game's, 12, and its dynamites', 15.)
                var panels = machine == 117 ? new List<int> { 12, 17 } : machine == 122 ? c.ProgressiveIcons : new List<int> { 12, 14, 15 };
                c.Reels = c.Reels.Select(strip => strip.Where(i => !panels.Contains(i)).ToList()).ToList();
                c.ProgressiveIds = machine == 117 ? new List<int> { 1 } : machine == 156 ? new List<int> { 4, 5 } : c.ProgressiveIds;
                c.ProgressiveIcons = machine == 122 ? c.ProgressiveIcons : new List<int> { icon };
                c.ProgressiveSize = machine == 156 ? 1 : c.Rows;
                c.ProgressiveEmptyIds = machine == 97 ? new List<int> { 2 } : c.ProgressiveEmptyIds;
                c.ProgressiveMiniGameId = machine is 117 or 97 ? 2 : 0;
                c.ProgressivePanelBonus = machine is 117 or 97;
                (c.ScattersForFreeSpins, c.FreeSpinsWon, c.ScatterGame) = machine == 156 ? (3, 2, false) : (c.ScattersForFreeSpins, c.FreeSpinsWon, c.ScatterGame);
                if (machine != 156)
                    c.Reels[reel] = Enumerable.Repeat(icon, c.Rows).ToList();
            }

            // (156's spin that won its free spins, before the machine opens; its free spins show the icon once each.)
            async Task Played(GameServer server)
            {
                await PlayedSpinsAsync(server, machine, Slots.Common.Network.ApiRequests.ApiRequest.Cheat.FreeSpin);
                var c = server.Configuration(machine);
                c.Reels[reel] = c.Reels[reel].Take(c.Rows - 1).Append(icon).ToList();
            }

            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(default, Configure, files, null, machine == 156 ? Played : null), (server, game, bet) =>
            {
                var environment = (ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment;
                if (machine == 156)
                {
                    // (Its free spins are played as it opens: the first fills the bar, the last ends them.)
                    var bar = ReelsEngine.V2ToV3Migration.GameComponentExtensions.FindById<Evtero.Scene.V2.SceneObject>(environment.SlotScene, "progress_bar_fs");
                    Assert.Equal("appear", ReelsEngine.V2ToV3Migration.GameComponentExtensions.GetStateMachine(
                        ReelsEngine.V2ToV3Migration.GameComponentExtensions.FindById<Evtero.Scene.V2.SceneObject>(bar, "step_0")).GetActiveStates().First().Id);
                    return;
                }

                var stateMachine = environment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
                var popups = new Popups();
                environment.EventAggregator.AddListener(popups);
                var spins = 0;
                stateMachine.MakeRequest.ParamedEntered += (_, _) => spins++;
                // (122's bats, drawn with the slot each frame as they fly from its icons to its meter.)
                var bats = machine == 122 ? ReelsEngine.V2ToV3Migration.GameComponentExtensions.FindById<ControlNode>(environment.GameScene, "flying_bat_holder")
                    .Children.OfType<ZALVETIA.Machines.Slot.SlotCommon.Slot122.ReferenceObjects.Slot122ReferenceRenderObjectWithScaleAndBezierMoving>().Single() : null;
                var flights = new HashSet<ZALVETIA.Machines.Slot.SlotCommon.Slot122.ReferenceObjects.ReferenceComplexSceneObject>();
                host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
                host.RunUntil(() =>
                {
                    if (bats != null)
                    {
                        host.OnGameThread(() =>
                        {
                            host.Game.RenderContext.BatchStateManager.Begin();
                            game.Draw(host.Game.RenderContext);
                            host.Game.RenderContext.BatchStateManager.End();
                        });
                        flights.UnionWith(bats.RenderedObjects);
                    }
                    return popups.Count > 0 || spins == 1 && stateMachine.ActiveStateIs(stateMachine.Idle.Id);
                }, "the bonus shows or the spin ends in idle");
                if (machine == 117)
                {
                    Assert.Single(popups);
                    // Its bonus played to its end (its star picked, its win popup closed), the next spin fills the bar from empty
                    // again: its bonus plays again.
                    foreach (var button in new[] { "item_0", "back_button" })
                    {
                        Action found = null;
                        host.RunUntil(() => (found = FindButton(host.Game, button)) != null, $"the bonus's {button} shows");
                        host.OnGameThread(found);
                    }
                    host.RunUntil(() => spins == 1 && stateMachine.ActiveStateIs(stateMachine.Idle.Id), "the bonus ends in idle");
                    var shown = popups.Count;
                    host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
                    host.RunUntil(() => popups.Count > shown || spins == 2 && stateMachine.ActiveStateIs(stateMachine.Idle.Id), "the bonus shows again or the spin ends in idle");
                    Assert.Equal(shown + 1, popups.Count);
                    return;
                }
                if (machine == 97)
                {
                    // Its books' pick (a book picked), then its win popup (closed), the prize paid once, idle.
                    foreach (var button in new[] { "item_0", "back_button" })
                    {
                        Action found = null;
                        host.RunUntil(() => (found = FindButton(host.Game, button)) != null, $"the bonus's {button} shows");
                        host.OnGameThread(found);
                    }
                    host.RunUntil(() => spins == 1 && stateMachine.ActiveStateIs(stateMachine.Idle.Id), "the bonus ends in idle");
                    Assert.Equal(2, popups.Count);
                    Assert.True(server.Balance > GameServer.StartingBalance - bet + game.ResponseWrapper.SpinResult.winAmount, "the bonus's prize is paid");
                    Assert.Equal(server.Balance, environment.GameSession.CurrentCoins);
                    return;
                }
                Assert.Equal("big_win", ReelsEngine.V2ToV3Migration.GameComponentExtensions.FindById<ControlNode>(environment.GameScene, "prize_frame").StateMachine.GetActiveStates().First().Id);
                // Two bats an icon (its first tier), each drawn from its icon most of the way to the meter, grown from its start's size to its own.
                Assert.Equal(2 * server.Configuration(machine).Rows, flights.Count);
                static float Distance(Vector2D a, Vector2D b) => (float)Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));
                Assert.All(flights, bat => Assert.True(Distance(bat.MoveAction.Value, bat.EndPosition) < Distance(bat.StartPosition, bat.EndPosition) / 4, $"{bat.MoveAction.Value}"));
                Assert.All(flights, bat => Assert.Equal(Vector2D.One, bat.ScaleAction.Value));
            });
        }

        /// <summary>
        /// The flight of 117's and 122's own progress panels' icons (110's panel's items) may be skipped (their panels tell it as it starts):
        /// the footer's stop button, pressed then, skips it (the panel hears the skip and ends its flight), and the machine is idle,
        /// its spin button shown again. The footer heard none of it before: the press was a plain stop, and the flight played on.
        /// </summary>
        [Theory]
        [InlineData(117)]
        [InlineData(122)]
        [InlineData(110)] // its view on the older scenes its test plays (no panel's items in them: none to show)
        public async Task A_machines_own_progress_panels_flight_is_skipped_by_the_footers_stop_button(int machine)
        {
            using var host = RangeHost();
            var (icon, reel) = machine == 117 ? (12, 0) : machine == 110 ? (13, 0) : (39, 5);
            var files = machine == 122 ? new Dictionary<string, string> { ["slot/icons.object"] = string.Join("\n", Enumerable.Range(1, 42).Select(icon => $"node icon_{icon}\ncontrol icon_{icon}_anim win")) } : null;
            // Its panel's icon on each row of one reel, none elsewhere; its bar long enough not to fill.
            void Configure(MachineConfiguration c)
            {
                var panels = machine == 117 ? new List<int> { 12, 17 } : machine == 110 ? new List<int> { 13 } : c.ProgressiveIcons;
                c.Reels = c.Reels.Select(strip => strip.Where(i => !panels.Contains(i)).ToList()).ToList();
                c.ProgressiveIds = machine == 122 ? c.ProgressiveIds : new List<int> { 1 };
                c.ProgressiveIcons = machine == 122 ? c.ProgressiveIcons : new List<int> { icon };
                c.ProgressiveSize = c.Rows * 10;
                c.Reels[reel] = Enumerable.Repeat(icon, c.Rows).ToList();
            }

            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(default, Configure, files, null), (server, game, bet) =>
            {
                var environment = (ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment;
                var stateMachine = environment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
                var footer = game.FooterComponent.Footer.SlotFooter;
                // (The player presses the stop button as the icons start to fly.)
                var skips = new Skips { Press = footer.StopButton.DoClick };
                environment.EventAggregator.AddListener(skips);
                host.OnGameThread(footer.SpinButton.DoClick);
                host.RunUntil(() => skips.Enabled > 0 && stateMachine.ActiveStateIs(stateMachine.Idle.Id), "the panel's icons fly and the spin ends in idle");
                Assert.Equal(1, skips.Triggered);
                Assert.True(footer.SpinButton.Visible && !footer.SpinButton.Disabled);
            });
        }

        private sealed class Skips : IListener<ZALVETIA.Machines.Slot.Events.SkipEvents.Enabled>, IListener<ZALVETIA.Machines.Slot.Events.SkipEvents.Triggered>
        {
            public Action Press;
            public int Enabled;
            public int Triggered;

            public void Handle(ZALVETIA.Machines.Slot.Events.SkipEvents.Enabled message)
            {
                Enabled++;
                Press();
            }

            public void Handle(ZALVETIA.Machines.Slot.Events.SkipEvents.Triggered message) => Triggered++;
        }

        /// <summary>
        /// Machine 54's progressive game (2): a spin whose icons (3) fill its bar names the game as its scatter; the icons fly
        /// to the bar, whose end opens the pick over the slot with the bar's prize pool; the pick's prize is paid and told to the slot, the back
        /// button closes the game and the bar's prize starts over, the machine idle. Opened while the server holds the game
        /// open (the player left it after the spin), the machine resumes it as it starts; opened once the game was played
        /// to its end, it starts idle without it.
        /// </summary>
        [Theory]
        [InlineData(false, false)]
        [InlineData(true, false)]
        [InlineData(true, true)]
        public async Task Slot54_full_progressive_bar_opens_its_progressive_game_which_plays_to_its_end(bool resumed, bool ended)
        {
            const int machine = 54;
            using var host = RangeHost();
            var files = new Dictionary<string, string>
            {
                // Its progress bar's parts, the moon that rides the bar's end and the coin a spin plays.
                ["slot/scene.object"] = "node icons_holder 500x300\ncontrol progress_bar_holder on off\nnode progress @progress_bar_holder\n"
                    + "node endProgressHolder @progress_bar_holder\ncontrol Moon Show MoonJump @progress_bar_holder\ntext progressSize @progress_bar_holder\n"
                    + "text currentProgress @progress_bar_holder\ntext prizeCoins @progress_bar_holder\ncontrol Coin anim",
                // The icon that flies to the bar, the pick's scene (its four boxes, base win and back button) and its executor.
                ["slot/advance.object"] = "control root sound",
                [ProgressiveGameComponent.SceneName] = "text totalwin\nbutton back_btn\n" + string.Join("\n", Enumerable.Range(0, 4).Select(box => $"button box{box}")),
                ["slot/progressiveExecutor.xml"] = "<Execute/>",
            };
            // Its progressive icon (3) fills the first reel and no other: each spin moves the bar of three on by four, filling it.
            void Configure(MachineConfiguration c)
            {
                c.ProgressiveIcons = new List<int> { 3 };
                c.ProgressiveSize = 3;
                c.ProgressiveMiniGameId = 2;
                c.BonusPrizes = 4;
                c.Reels = c.Reels.Select(strip => strip.Where(icon => icon != 3).ToList()).ToList();
                c.Reels[0] = Enumerable.Repeat(3, c.Rows).ToList();
            }

            // (The spin the player made before leaving the machine, as its game asks it.)
            async Task Played(GameServer server)
            {
                await PlayedSpinsAsync(server, machine, Slots.Common.Network.ApiRequests.ApiRequest.Cheat.None);
                if (ended)
                    await new GameService(server.Url, () => new HttpClient()).BonusAsync<Newtonsoft.Json.Linq.JObject>(0, machine);
            }

            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(default, Configure, files, null, resumed ? Played : null), (server, game, bet) =>
            {
                var configuration = server.Configuration(machine);
                if (ended)
                {
                    var frames = 0;
                    host.RunUntil(() => ++frames > 30, "the machine's first frames");
                    Assert.Null(FindButton(host.Game, "box0"));
                    Assert.True(ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle));
                    return;
                }
                if (!resumed)
                    host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
                Action pick = null;
                host.RunUntil(() => (pick = FindButton(host.Game, "box0")) != null, "the progressive game shows");
                Assert.Equal(2, game.ResponseWrapper.SpinResult.minigameId);
                // The game starts with the full bar's prize pool.
                var totalWin = host.Game.Children.OfType<Evtero.Scene.V2.SceneObject>().SelectMany(scene => scene.FindByType<Evtero.Scene.V2ToV3Migration.SceneObject2Node>())
                    .Select(popup => popup.Node.BfSearch<Evtero.Scene.V3.BitmapTextNode>("totalwin")).First(text => text != null);
                Assert.Equal((configuration.ProgressiveSize * configuration.Bets[0]).ToString(), totalWin.TextRenderer.Text);
                var balance = server.Balance;
                host.OnGameThread(pick);
                var session = ((ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment).GameSession;
                host.RunUntil(() => server.Balance > balance && session.CurrentCoins == server.Balance, "the pick's prize is paid and told to the slot");
                Action back = null;
                host.RunUntil(() => (back = FindButton(host.Game, "back_btn")) != null, "the progressive game's back button shows");
                host.OnGameThread(back);
                var prize = ReelsEngine.V2ToV3Migration.GameComponentExtensions.FindById<Evtero.Scene.V3.BitmapTextNode>(game, "prizeCoins");
                host.RunUntil(() => FindButton(host.Game, "back_btn") == null && prize.TextRenderer.Text == "0"
                    && ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle), "the game closes, its prize starts over and the machine is idle");
            });
        }

        /// <summary>
        /// 54's big win (the Line cheat's line pays fifteen times the total bet, the program's big wins on): its progressive,
        /// which hears the slot's big win, waits for the slot's runners to end, then takes its bar again, and the machine
        /// spins on.
        /// </summary>
        [Fact]
        public async Task Slot54_big_win_is_heard_by_its_progressive_and_the_machine_spins_on()
        {
            using var host = RangeHost();
            var files = new Dictionary<string, string>
            {
                ["slot/scene.object"] = "node icons_holder 500x300\ncontrol progress_bar_holder on off\nnode progress @progress_bar_holder\n"
                    + "node endProgressHolder @progress_bar_holder\ncontrol Moon Show MoonJump @progress_bar_holder\ntext progressSize @progress_bar_holder\n"
                    + "text currentProgress @progress_bar_holder\ntext prizeCoins @progress_bar_holder\ncontrol Coin anim",
                ["slot/advance.object"] = "control root sound",
            };
            void Configure(MachineConfiguration c)
            {
                foreach (var icon in c.Prizes.Keys.ToList())
                    c.Prizes[icon] = new int[c.Prizes[icon].Length];
                c.Prizes[c.Prizes.Keys.Max()][^1] = 15 * c.Lines.Count;
            }
            await StartAndSpinAsync(host, 54, Builders[54], new Feature(Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Line, Configure, files, game =>
            {
                var bigWins = new List<ZALVETIA.Machines.ExtraWinType>();
                game.ExtraWinGained += (awaiter, type, args) => bigWins.Add(type);
                return (server, bet) =>
                {
                    // (a big win, or a mega win where another line wins beside the cheat's: the server's win type)
                    Assert.Equal(new[] { ZALVETIA.Machines.Slot.ExtraWinsComponents.ExtraWinHelper.IsMegaWin(game.ReelsGame.CurrentResponse.WinType) ? ZALVETIA.Machines.ExtraWinType.MegaWin : ZALVETIA.Machines.ExtraWinType.BigWin }, bigWins);
                    var balance = server.Balance;
                    host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
                    host.RunUntil(() => server.Balance != balance && ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle), "the machine spins on");
                };
            }));
        }

        /// <summary>
        /// A big win (the Line cheat's line pays twelve times the total bet, the best paying icon on no strip, the program's
        /// big wins on) on a machine with its own big and mega win popups (CustomExtraWinComponent): the big win's popup is
        /// put over the game and plays its animation while the slot waits, then is taken away, and the machine is back in
        /// its idle state, the session's coins the server's balance; a mega win (thirty times) plays the mega win's popup.
        /// </summary>
        [Theory]
        [InlineData(102, 12, "BIGWIN")]
        [InlineData(120, 12, "BIGWIN")] // on the older scenes (V2)
        [InlineData(102, 30, "MEGA_WIN")] // (the big win's scene here has no animation: only the mega win's plays)
        public async Task A_big_win_plays_the_machines_own_popup_and_the_machine_goes_on_to_idle(int machine, int times, string winType)
        {
            using var host = RangeHost();
            void Configure(MachineConfiguration c)
            {
                var best = c.Prizes.Keys.Max();
                foreach (var icon in c.Prizes.Keys.ToList())
                    c.Prizes[icon] = new int[c.Prizes[icon].Length];
                c.Prizes[best][^1] = times * c.Lines.Count;
                c.Reels = c.Reels.Select(strip => strip.Where(icon => icon != best).ToList()).ToList();
            }
            var files = winType == "MEGA_WIN" ? new Dictionary<string, string> { ["slot/popups/bigwin/scene.object"] = "" } : null;
            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(default, Configure, files, null), (server, game, bet) =>
            {
                var environment = (ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment;
                environment.CheatArea.LastCheat = Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Line;
                var stateMachine = environment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
                var answers = new List<SpinResponse>();
                stateMachine.MakeRequest.ParamedEntered += (answer, _) => answers.Add(answer);
                // (the scenes over the game, each popup's root in the state it plays)
                List<Evtero.Components.GameComponent> Scenes() => ReelsEngine.V2ToV3Migration.GameComponentExtensions.GetChildren(environment.GameScene)
                    .Select(child => child is Evtero.Scene.V2ToV3Migration.SceneObject2Node bridge ? bridge.Node : child).ToList();
                bool PopupPlays() => Scenes().Any(scene => (scene is ControlNode || scene is Evtero.Scene.V2.SceneObject { StateMachine: not null })
                    && Evtero.Ext.GameComponentExtensions.GetCurrentStateId(scene) == "show");
                // (120's start popup, a scene's root, gone first)
                host.RunUntil(() => Scenes().All(scene => scene.Id != "root"), $"machine {machine}'s start popup closes");
                var scenes = Scenes().Count;
                host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);

                host.RunUntil(PopupPlays, $"machine {machine}'s {winType} popup plays");
                Assert.Equal(winType, Assert.Single(answers).WinType);
                Assert.False(stateMachine.ActiveStateIs(stateMachine.Idle.Id));
                host.RunUntil(() => stateMachine.ActiveStateIs(stateMachine.Idle.Id), $"machine {machine} goes on to its idle state");
                Assert.Equal(scenes, Scenes().Count);
                // (taken away once: the engine warned of no second dispose)
                Assert.DoesNotContain(host.LoggedWarnings, warning => warning.StartsWith("Double dispose"));
                Assert.Equal(GameServer.StartingBalance - bet + answers[0].WinAmount, server.Balance);
                Assert.Equal(server.Balance, environment.GameSession.CurrentCoins);
            });
        }

        /// <summary>
        /// Free spins that a spin's scatters win (the server's, no scatter game of theirs): the machine plays their start, held
        /// by its popup until it closes, each free spin with no input, their end with their win told, and is back in its
        /// idle state once the end's popup has closed, every spin's win paid.
        /// </summary>
        [Theory]
        [InlineData(4)]
        [InlineData(42)]
        [InlineData(100)]
        [InlineData(184)]
        [InlineData(122)] // its two engines' free spins, on the view's ten reels
        [InlineData(162)]
        [InlineData(164)]
        [InlineData(141)]
        public async Task A_spin_that_wins_free_spins_plays_them_to_their_end(int machine)
        {
            using var host = RangeHost();
            await StartAndSpinAsync(host, machine, Builders[machine], play: (server, game, bet) =>
            {
                var configuration = server.Configuration(machine);
                configuration.ScattersForFreeSpins = 3;
                configuration.FreeSpinsWon = 2;
                configuration.ScatterGame = false;
                // Every spin wins: the strips all the best paying icon (the cheat's scatters over the first row).
                configuration.Reels = configuration.Reels.Select(strip => strip.Select(_ => configuration.Prizes.Keys.Max()).ToList()).ToList();
                var environment = (ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment;
                environment.CheatArea.LastCheat = Slots.Common.Network.ApiRequests.ApiRequest.Cheat.FreeSpin;
                var popups = new FreeSpinsPopups();
                environment.EventAggregator.AddListener(popups);
                var stateMachine = environment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
                var states = new List<string>();
                foreach (var state in new[] { stateMachine.BeginFreeSpins, stateMachine.FreeSpin, stateMachine.EndOfFreeSpins })
                    state.Entering += () => states.Add(state.Id);
                var wins = new List<long>();
                stateMachine.MakeRequest.ParamedEntered += (answer, _) => wins.Add(answer.WinAmount);
                host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);

                // Their start's popup holds them; once it closes they play, and their end's popup holds the slot.
                host.RunUntil(() => popups.Start != null, $"machine {machine}'s free spins start");
                Assert.True(stateMachine.ActiveStateIs(stateMachine.BeginFreeSpins.Id));
                Assert.Single(wins);
                host.OnGameThread(popups.Start.Release);
                host.RunUntil(() => popups.End != null, $"machine {machine}'s free spins end");
                Assert.Equal(new[] { "BeginFreeSpins", "FreeSpin", "FreeSpin", "EndOfFreeSpins" }, states);
                Assert.True(stateMachine.ActiveStateIs(stateMachine.EndOfFreeSpins.Id));
                Assert.Equal(wins.Skip(1).Sum(), popups.End.WinAmount);
                host.OnGameThread(popups.End.Awaiter.Release);
                host.RunUntil(() => stateMachine.ActiveStateIs(stateMachine.Idle.Id), $"machine {machine}'s free spins end in its idle state");
                Assert.Equal(3, wins.Count);
                Assert.Equal(GameServer.StartingBalance - bet + wins.Sum(), server.Balance);
            });
        }

        /// <summary>
        /// Free spins that a spin's scatters win on the machines that play them on their reels game's own logic (no game
        /// state machine; the scatters told with no scatter game's type): the start, held until its popup closes, each free
        /// spin with no input, their end with their win told, held by its popup, then idle, every spin's win paid.
        /// </summary>
        [Theory]
        [InlineData(45)]
        [InlineData(50)]
        [InlineData(52)]
        [InlineData(79)]
        [InlineData(54)] // its progress bar (its scene's, as its progressive's tests give it) off while they play, on again after them
        public async Task A_spin_that_wins_free_spins_plays_them_on_its_reels_game(int machine)
        {
            using var host = RangeHost();
            var files = machine != 54 ? null : new Dictionary<string, string>
            {
                ["slot/scene.object"] = "node icons_holder 500x300\ncontrol progress_bar_holder on off\nnode progress @progress_bar_holder\n"
                    + "node endProgressHolder @progress_bar_holder\ncontrol Moon Show MoonJump @progress_bar_holder\ntext progressSize @progress_bar_holder\n"
                    + "text currentProgress @progress_bar_holder\ntext prizeCoins @progress_bar_holder\ncontrol Coin anim",
                ["slot/advance.object"] = "control root sound",
            };
            await StartAndSpinAsync(host, machine, Builders[machine], files == null ? null : new Feature(default, _ => { }, files, null), (server, game, bet) =>
            {
                var bar = machine != 54 ? null : ReelsEngine.V2ToV3Migration.GameComponentExtensions.FindById<ControlNode>(game, "progress_bar_holder");
                string Bar() => bar?.StateMachine.GetActiveStates().First().Id;
                var configuration = server.Configuration(machine);
                configuration.ScattersForFreeSpins = 3;
                configuration.FreeSpinsWon = 2;
                configuration.Reels = configuration.Reels.Select(strip => strip.Select(_ => configuration.Prizes.Keys.Max()).ToList()).ToList();
                var reelsGame = game.ReelsGame;
                ((ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)reelsGame.GameEnvironment).CheatArea.LastCheat = Slots.Common.Network.ApiRequests.ApiRequest.Cheat.FreeSpin;
                // (Each popup holds the slot on its awaiter, released as it closes.)
                var popups = new FreeSpinsPopups();
                ((ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)reelsGame.GameEnvironment).EventAggregator.AddListener(popups);
                var logic = reelsGame.GameLogic;
                var states = new List<string>();
                foreach (var state in new[] { logic.StartFreeSpin, logic.FreeSpin, logic.EndFreeSpin })
                    state.Entered += () => states.Add(state.Id);
                var wins = new List<long>();
                reelsGame.OnUpdateBalance += (win, _) => wins.Add(win);
                host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);

                host.RunUntil(() => popups.Start != null, $"machine {machine}'s free spins start");
                Assert.True(logic.ActiveStateIs(ReelsEngine.BaseGame.ReelsStates.StartFreeSpin));
                Assert.Single(wins);
                host.RunUntil(() => bar == null || Bar() == "off", "its progress bar goes off");
                host.OnGameThread(popups.Start.Release);
                host.RunUntil(() => popups.End != null, $"machine {machine}'s free spins end");
                Assert.Equal(new[] { logic.StartFreeSpin.Id, logic.FreeSpin.Id, logic.FreeSpin.Id, logic.EndFreeSpin.Id }, states);
                Assert.Equal(wins.Skip(1).Sum(), popups.End.WinAmount);
                host.OnGameThread(popups.End.Awaiter.Release);
                host.RunUntil(() => logic.ActiveStateIs(ReelsEngine.BaseGame.ReelsStates.Idle) && (bar == null || Bar() == "on"), $"machine {machine}'s free spins end in its idle state");
                Assert.Equal(3, wins.Count);
                Assert.Equal(GameServer.StartingBalance - bet + wins.Sum(), server.Balance);
            });
        }

        /// <summary>
        /// A bonus that the spin's answer opens in a room (the server's, of the machine's rooms: its bonus game's level): the
        /// machine asks the program's host for its bonus game in that room, which plays that level's picks to the game's end
        /// with its prizes paid, and the machine is back in its idle state.
        /// </summary>
        [Theory]
        [InlineData(190, 18, 0)] // its pick game's first level: the scene's first five items
        [InlineData(190, 19, 5)] // its second level: the last five
        [InlineData(4, 3, -1)] // no bonus game of its own: the host lets it go on at once (its state machine held it before)
        [InlineData(42, 2, -1)] // the same on a builder whose components come from its module's scope
        [InlineData(62, 2, -1)] // a reels-game machine's bonus, on its reels game: its bonus spin stops as its re-spins do
        [InlineData(54, 2, -1)] // its progress bar taken again once the bonus finished
        [InlineData(79, 2, -1)] // a ways slot's bonus spin: its wins framed as ways (its line model has no paylines)
        [InlineData(142, 2, -1)] // its own bonus spin's stop and animation, its engines' in turn, on its landing animators
        [InlineData(147, 2, -1)] // its good fortune (its config's: every spin) shows before its bonus spin's stop, the controls held
        [InlineData(174, 2, -1)] // its random wilds' coins (its view all 11, which wins) fall before its bonus spin's stop, the controls held
        public async Task A_bonus_opens_in_the_room_the_spins_answer_names_and_plays_to_its_end(int machine, int room, int firstItem)
        {
            using var host = RangeHost();
            // Its pick game's rounds: the picks over the scene's ten items, and the win popup that its collect button closes.
            var files = new Dictionary<string, string>
            {
                ["bonus/config.xml"] = "<MiniGame name=\"pick\"><Rounds><Round name=\"pick\" scene=\"bonus/pick.object\"/>"
                    + "<Round name=\"win\" type=\"Popup\" scene=\"bonus/win.object\" isFinalRound=\"true\"><Components><Component type=\"ButtonSet\" sendValue=\"FinishGame\">"
                    + "<Template value=\"collect\" count=\"1\"/></Component></Components></Round></Rounds></MiniGame>",
                ["bonus/pick.object"] = string.Join("\n", Enumerable.Range(0, 10).Select(item => $"button item_{item}").Append("sound item_click_sound")),
                ["bonus/win.object"] = "button collect",
            };
            // (54's progressive bar, which it takes again once a bonus finished.)
            if (machine == 54)
                files["slot/scene.object"] = "node icons_holder 500x300\ncontrol progress_bar_holder on off";
            // (142's and 147's start popup, which plays as it starts.)
            if (machine is 142 or 147)
                files["slot/popups/start-slot/scene.object"] = "control root anim";
            // (147's good fortune; 174's coins.)
            if (machine == 147)
                files["slot/scene.object"] = OwnFiles[147]["slot/scene.object"] + "\ncontrol good_fortune show";
            if (machine == 174)
                files["slot/wildCoins.object"] = "control root default show";
            void Configure(MachineConfiguration c)
            {
                if (machine == 174)
                {
                    c.Reels = c.Reels.Select(strip => strip.Select(_ => 11).ToList()).ToList();
                    c.Prizes[11] = new[] { 0, 0, 1, 1, 1 };
                }
                c.BonusRooms = new List<int> { room };
                c.BonusPrizeTable = true;
                c.BonusPicks = 2;
            }

            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(default, Configure, files, null), (server, game, bet) =>
            {
                var environment = (ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment;
                using var bonusHost = new BonusHost(host, environment, server);
                var starts = new BonusStarts();
                environment.EventAggregator.AddListener(starts);
                var popups = new ShownPopups();
                environment.EventAggregator.AddListener(popups);
                environment.CheatArea.LastCheat = Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Bonus;
                var stateMachine = environment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
                host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);

                // The game starts in the room the answer names and plays that level's items: two picks, then its win popup.
                if (firstItem < 0)
                {
                    host.RunUntil(() => starts.Count > 0 && (stateMachine?.ActiveStateIs(stateMachine.Idle.Id) ?? ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle)),
                        $"machine {machine}'s bonus starts and ends in its idle state");
                    Assert.Equal(room, Assert.Single(starts).StartRound);
                    // (147's and 174's wraps of the bonus stop ran: they held the controls once.)
                    if (machine is 147 or 174)
                        Assert.Equal(1, popups.Opened);
                    // (The host logs that the machine has no mini game, as no file holds one, and lets it go on.)
                    Assert.Contains($"No mini game for machine {machine}", Assert.Single(host.LoggedErrors));
                    host.LoggedErrors.Clear();
                    return;
                }
                host.RunUntil(() => bonusHost.MiniGame != null, $"machine {machine}'s bonus game opens");
                Assert.Equal(room, game.ResponseWrapper.SpinResult.bonusChoosenRoom);
                Assert.Equal(room, Assert.Single(starts).StartRound);
                var miniGame = bonusHost.MiniGame;
                ContainerNode Round() => (ContainerNode)((ContainerNode)miniGame.Scene).Children.LastOrDefault();
                host.RunUntil(() => host.Game.HasComponent(miniGame.Scene), "the bonus game is on the game");
                var balance = server.Balance;
                host.Click(Round, $"item_{firstItem}");
                host.RunUntil(() => server.Balance > balance, "the first pick is paid");
                balance = server.Balance;
                host.Click(Round, $"item_{firstItem + 1}");
                host.RunUntil(() => server.Balance > balance, "the second pick is paid");
                host.Click(Round, "collect");
                host.RunUntil(() => bonusHost.MiniGame == null && stateMachine.ActiveStateIs(stateMachine.Idle.Id), $"machine {machine}'s bonus ends in its idle state");
                Assert.Equal(server.Balance, environment.GameSession.CurrentCoins);
            });
        }

        /// <summary>
        /// Machine 214's bonus spin opens its pick game (MiniGame214) through the program's host: past its intro, each pick is
        /// answered with its prize's id in the server's table (the stand-in's BonusPrizeIdTold), paid, and the next pick taken.
        /// (Its first pick's answer threw: its reminder's timer, made only as a restored game's board shows, was started bare.)
        /// </summary>
        [Fact]
        public async Task Slot214_bonus_spin_opens_its_pick_game_whose_picks_are_answered_and_paid()
        {
            const int machine = 214;
            using var host = RangeHost();
            var files = new Dictionary<string, string>
            {
                ["bonus/config.xml"] = "<MiniGame name=\"picks\"><Rounds><Round name=\"intro\" scene=\"bonus/intro.object\"><Components><Component type=\"ButtonSet\" sendValue=\"GoToNextRound\">"
                    + "<Template value=\"start\" count=\"1\"/></Component></Components></Round><Round name=\"picks\" scene=\"bonus/picks.object\"><Components>"
                    + "<Component type=\"ButtonSet\" sendValue=\"Index\"><Template value=\"item_{0}\" count=\"24\"/></Component></Components></Round></Rounds></MiniGame>",
                ["bonus/intro.object"] = "button start",
                ["bonus/picks.object"] = string.Join("\n", Enumerable.Range(0, 24).Select(item => $"button item_{item}")),
            };
            void Configure(MachineConfiguration c) => (c.BonusPrizeTable, c.BonusPrizeIdTold, c.BonusPrizeType, c.BonusPrizes, c.BonusPicks) = (true, true, "Coins", 24, 3);
            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(default, Configure, files, null), (server, game, bet) =>
            {
                var environment = (ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment;
                using var bonusHost = new BonusHost(host, environment, server);
                environment.CheatArea.LastCheat = Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Bonus;
                host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
                host.RunUntil(() => bonusHost.MiniGame != null, "machine 214's bonus game opens");
                var miniGame = Assert.IsType<ZALVETIA.Machines.Minigame.Minigame.MiniGame214.MiniGame214>(bonusHost.MiniGame);
                ContainerNode Round() => (ContainerNode)((ContainerNode)miniGame.Scene).Children.LastOrDefault();
                host.RunUntil(() => host.Game.HasComponent(miniGame.Scene), "the bonus game is on the game");
                host.Click(Round, "start");
                foreach (var item in new[] { 0, 1 })
                {
                    var balance = server.Balance;
                    host.Click(Round, $"item_{item}");
                    host.RunUntil(() => server.Balance > balance, $"pick {item} is paid");
                }
                Assert.Empty(host.LoggedErrors);
            });
        }

        /// <summary>
        /// Machine 103's bonus spin opens its three wheels (MiniGame103, on 102's) through the program's host in the slot's game:
        /// its spin stops them on the server's prize, its popup's collect closes it, the prize paid once and the machine idle.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)] // its first wheel's stop a losing sector (the stand-in's BonusFailPicks): its next wheel started and spun, its stop the prize
        [InlineData(true, true)] // two losing stops, then its third wheel's on its mega jackpot (the stand-in's BonusLastItemPick, the last sector's prize): its mega popup
        public async Task Slot103_bonus_spin_opens_its_wheels_which_pay_the_servers_prize_once(bool lost, bool mega = false)
        {
            const int machine = 103;
            using var host = RangeHost();
            const string popup = "<Components><Component type=\"ButtonSet\" sendValue=\"FinishGame\"><Template value=\"collect\" count=\"1\"/></Component></Components>";
            var files = new Dictionary<string, string>
            {
                ["bonus/config.xml"] = "<MiniGame name=\"wheels\"><Rounds>"
                    + "<Round name=\"wheels\" scene=\"bonus/wheels.object\"><Components><Component type=\"ButtonSet\" sendValue=\"Index\"><Template value=\"spin\" count=\"1\"/></Component></Components>"
                    + "<Execute><StartAnimation><DynamicAction name=\"StartWheel\"/></StartAnimation><Post><DynamicAction name=\"StopWheel\"/></Post>"
                    // (a losing stop's next wheel: started, its spin touchable again)
                    + "<Next><DynamicAction name=\"StartWheel\"/><ComponentAction elementId=\"spin\"><properties><property name=\"Touchable\" value=\"true\"/></properties></ComponentAction></Next></Execute></Round>"
                    + string.Concat(new[] { "mega", "jackpot", "win" }.Select(round => $"<Round name=\"{round}\" type=\"Popup\" scene=\"bonus/{(round == "mega" ? round : "win")}.object\" isFinalRound=\"true\">{popup}</Round>"))
                    + "</Rounds></MiniGame>",
                ["bonus/wheels.object"] = "button spin\ncontrol wheel_1\ncontrol wheel_2\ncontrol wheel_3\ncontrol bg_sound bg_1 bg_2 bg_3\ncontrol wheel_spin_sound spin_1 stop_1 spin_2 stop_2 spin_3 stop_3",
                ["bonus/win.object"] = "button collect",
                ["bonus/mega.object"] = "button collect\nnode mega",
            };
            // (The three wheels' 72 sectors; the server stops the first wheel on one of its 36.)
            void Configure(MachineConfiguration c) => (c.BonusPrizes, c.BonusDrawnFrom, c.BonusPicks, c.BonusFailPicks, c.BonusLastItemPick) = (72, 36, mega ? 3 : lost ? 2 : 1, mega ? [1, 2] : lost ? [1] : [], mega ? 3 : 0);
            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(default, Configure, files, null), (server, game, bet) =>
            {
                var environment = (ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment;
                using var bonusHost = new BonusHost(host, environment, server);
                environment.CheatArea.LastCheat = Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Bonus;
                var stateMachine = environment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
                host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
                host.RunUntil(() => bonusHost.MiniGame != null, "machine 103's bonus game opens");
                Assert.IsType<ZALVETIA.Machines.Minigame.MiniGame103>(bonusHost.MiniGame);
                var balance = server.Balance;
                foreach (var button in Enumerable.Repeat("spin", mega ? 3 : lost ? 2 : 1).Append("collect"))
                {
                    Action found = null;
                    host.RunUntil(() => (found = FindButton(host.Game, button)) != null, $"machine 103's {button} shows");
                    // (its mega jackpot's own popup)
                    if (mega && button == "collect")
                        Assert.Contains(host.Game.Children.OfType<Evtero.Scene.V2.SceneObject>().SelectMany(scene => scene.FindByType<Evtero.Scene.V2ToV3Migration.SceneObject2Node>()),
                            popup => popup.Node.BfSearch<AbstractNode>("mega") != null);
                    host.OnGameThread(found);
                }
                host.RunUntil(() => bonusHost.MiniGame == null && stateMachine.ActiveStateIs(stateMachine.Idle.Id), "machine 103's bonus ends in its idle state");
                Assert.True(server.Balance > balance);
                Assert.Equal(server.Balance, environment.GameSession.CurrentCoins);
            });
        }

        /// <summary>
        /// A pick game that takes its machine's id (as 153's does): the spin's bonus opens it on the game and its picks reveal
        /// their prizes (the stand-in's draw) to its end, whose popup its collect closes; the machine is back in its idle state, the
        /// game's win paid once. (The host made it with no id before: it logged "The bonus game failed" and the machine went on.)
        /// A bonus left under way plays so as the machine starts (restored).
        /// </summary>
        [Theory]
        [InlineData(156, 15, "ItemWinAnimation")] // its jackpot tiers until one is revealed a third time: its popup (one a tier) shows it, its jackpot paid
        [InlineData(156, 15, "ItemWinAnimation", true)] // the same, restored
        [InlineData(114, 20, "SpinResult")] // its jackpot tiers (mini to mega) until one is revealed a third time: its popup (one a tier) shows it, its jackpot paid
        [InlineData(125, 15, "NewRound")] // its five jackpot tiers so: its one popup counts its jackpot up, skipped
        [InlineData(114, 20, "SpinResult", true)] // restored, its first pick replayed
        [InlineData(125, 15, "NewRound", true)]
        [InlineData(92, 16, "WinMinigame")] // its four characters' race, each pick a character's step (the stand-in's tier), until one's third
        [InlineData(92, 16, "WinMinigame", true)] // restored past its intro, its first pick's step replayed
        [InlineData(97, 16, "BonusWin")] // its jars, each pick's coins, its end Closed
        [InlineData(97, 16, "BonusWin", true)] // restored past its intro, its first jar's coins replayed
        [InlineData(97, 16, "GhostStarred")] // its ghost (the stand-in's item of extra picks) picks its jars itself while they win, to its end
        [InlineData(131, 20, "Value4")] // 114's jackpot tiers (its pick, Value4) until one is revealed a third time, its end Complete: its popup shows it
        [InlineData(131, 20, "Value4", true)] // restored, its first pick replayed
        [InlineData(184, 15, "SelectObject")] // its prize table: average bet multipliers and additional picks, its jackpot's multiplier the game's state's
        [InlineData(213, 20, "OpenItem")] // its prize table, its jackpot icon an extra pick
        [InlineData(184, 15, "SelectObject", true)] // restored, on its board, past its intro
        [InlineData(213, 20, "OpenItem", true)]
        [InlineData(91, 16, "WinMinigame,Lose")] // its intro's choice of picks (the stand-in's room), then that many tiles, the stand-in's coins or extra picks
        [InlineData(105, 18, "NoWin,Free")] // its three picks of the stand-in's coins or extra picks, then the items not picked revealed
        [InlineData(105, 18, "NoWin,Free,WinAllValue")] // its four items of extra picks first, filling its four barrels: its effects reveal the items not picked
        [InlineData(105, 18, "NoWin,Free", true)] // restored, its first pick, extra picks, replayed in its first barrel
        [InlineData(91, 16, "WinMinigame,Lose", true)] // restored past its intro's room, its first tile, extra picks, replayed
        [InlineData(107, 25, "UpdateValue,ShowPrize")] // its burger: each pick's ingredient (the stand-in's kinds) put on the one before
        [InlineData(107, 25, "UpdateValue,ShowPrize", true)] // restored, its first pick, a bun, put on again
        [InlineData(107, 25, "ShowPrize,UpdateValue")] // a beef before its first bun (the stand-in's BonusMultiplyingKind: none paid), its bun, then its bacon, a slice
        [InlineData(107, 25, "ShowPrize,UpdateValue", true)] // restored after that beef alone: no burger yet, then its bun and its bacon
        [InlineData(58, 6, "Win")] // its levels, one pick each, no intro: its last, the server's game over, opens its win popup
        [InlineData(58, 6, "Win", true)] // restored on its second level, its first replayed
        [InlineData(115, 10, "NEXT_ROUND")] // its ten items, no intro: three picks of the stand-in's coins, its end END
        [InlineData(115, 10, "NEXT_ROUND", true)] // restored, its first pick uncovered
        [InlineData(53, 8, "Win")] // past its intro, its board's tiles until no pick is left (the stand-in's three), then its suspects' pick on a round of its own
        [InlineData(53, 8, "Win", true)] // restored past its intro, its first tile replayed
        [InlineData(53, 8, "Win,ExtraPick")] // its diamond (the stand-in's tile of nothing) picked first: three picks more
        [InlineData(60, 3, "Redirect")] // past its intro, its stones (the stand-in's moves) to the path's end, a round between, then its last pick's multiplier
        [InlineData(60, 3, "Redirect", true)] // restored on its path, its first pick's jumps replayed
        [InlineData(60, 3, "Redirect,Lose")] // its first pick a collect (the stand-in's move of none, its state Lose): it skips to its win popup, nothing won
        [InlineData(111, 10, "Win,Lose")] // past its intro, its five picks (MiniGame111's), each its coins, the server's end on the last opening its win popup
        public async Task A_bonus_pick_game_that_takes_the_machines_id_plays_to_its_end(int machine, int items, string reveal, bool restored = false)
        {
            using var host = RangeHost();
            var bun = 0;
            var bacon = machine == 107 && reveal.StartsWith("ShowPrize");
            // (A restored bonus: its spin and first pick before the player left; the program's bonus host on the machine's events
            // before it loads.)
            async Task Played(GameServer server)
            {
                await PlayedSpinsAsync(server, machine, Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Bonus);
                var service = new GameService(server.Url, () => new HttpClient());
                // (91's room, then its tile of extra picks, and 105's item of them, paying nothing.)
                if (machine == 91)
                    await service.BonusAsync<Slots.Common.API.Model.Machine.BonusLevelResponse>(1, machine);
                var first = machine is 91 or 105 ? (await service.BonusAsync<Slots.Common.API.Model.Machine.BonusLevelResponse>(0, machine, Slots.Common.Plugin.Model.BonusAction.Start)).icons.IndexOf(-2) : 0;
                // (107's first pick a bun, which starts its burger; its bacon row's a beef, before its first bun.)
                if (machine == 107)
                    first = bun = (await service.BonusAsync<Slots.Common.API.Model.Machine.BonusLevelResponse>(0, machine, Slots.Common.Plugin.Model.BonusAction.Start)).zIcons.First(icon => icon.type == (bacon ? 2 : 0)).position;
                await service.BonusAsync<Slots.Common.API.Model.Machine.BonusLevelResponse>(first, machine);
            }
            using var bonusHost = new BonusHost(host);
            // (156's, 114's and 131's popups, one a tier from the highest, each its own scene; the others' one: 125's counts its win up, its
            // skip button showing, then its back button.)
            var tiered = machine is 156 or 114 or 125 or 131;
            var collects = machine == 60 && reveal.EndsWith("Lose");
            var collect = machine == 125 ? "back_button" : "collect";
            var popups = Enumerable.Range(1, machine is 156 or 114 or 131 ? 4 : 1).Select(popup => $"<Round name=\"win{popup}\" type=\"Popup\" scene=\"bonus/win{popup}.object\" isFinalRound=\"true\"><Components>"
                + $"<Component type=\"ButtonSet\" sendValue=\"FinishGame\"><Template value=\"{collect}\" count=\"1\"/></Component></Components></Round>").ToList();
            // (60's buttons touchable again after each jump, 115's after each pick, as its message tells.)
            string Touchable(string value) => string.Concat(Enumerable.Range(0, items).Select(item => $"<ComponentAction elementId=\"item_{item}\"><properties>"
                + $"<property name=\"Touchable\" value=\"{{{value}}}\"/></properties></ComponentAction>"));
            var files = new Dictionary<string, string>
            {
                // (184's and 213's intro first, which a restore passes; 91's, its choice of picks, then its start button.)
                ["bonus/config.xml"] = "<MiniGame name=\"pick\"><Rounds>" + (tiered || machine is 58 or 115 ? "" : "<Round name=\"intro\" scene=\"bonus/intro.object\"><Components>"
                    + (machine == 91 ? "<Component type=\"ButtonSet\" sendValue=\"Index\"><Template value=\"choice_{0}\" count=\"3\"/></Component></Components>"
                        + "<Execute><WinMinigame><ComponentAction elementId=\"chosen\" eventId=\"shown\"/></WinMinigame></Execute></Round>"
                        : "<Component type=\"ButtonSet\" sendValue=\"GoToNextRound\"><Template value=\"start\" count=\"1\"/></Component></Components></Round>"))
                    // (58's levels and 53's board and suspects each a round of its own; 60's stones, then a round between and its last pick.)
                    + string.Concat((machine == 60 ? [reveal, "Success", "Success"] : Enumerable.Repeat(reveal, machine == 58 ? 3 : machine == 53 ? 2 : 1)).Select(results =>
                        "<Round name=\"pick\" scene=\"bonus/pick.object\"><Components><Component type=\"ButtonSet\" sendValue=\"Index\">"
                    + $"<Template value=\"item_{{0}}\" count=\"{items}\"/></Component></Components>"
                    + "<Execute>" + string.Concat(results.Split(',').Select(result => $"<{result}>" + (result == "WinAllValue" ? "<DynamicAction name=\"ShowUnselectedItems\"/>"
                        : "<ComponentAction elementId=\"revealed\" eventId=\"shown\"/>" + (machine == 115 ? Touchable("touchableState") : "")) + $"</{result}>"))
                    + "<NewPrizeReceived><DynamicAction name=\"AddComponentActions\"/></NewPrizeReceived><PlayCustomActions><DynamicAction name=\"CustomActions\"/></PlayCustomActions>"
                    // (156's idle hint, an item not picked played after a while with no pick)
                    + (machine == 156 ? "<IdleReelAnimation><ComponentAction elementId=\"idle\" eventId=\"shown\"/></IdleReelAnimation>" : "")
                    // (107's start: its restore rebuilds its burger as its round starts.)
                    + (machine == 107 ? "<StartAnimation><DynamicAction name=\"CustomActions\"/></StartAnimation>" : "")
                    + (machine == 60 ? "<RedirectEnded>" + Touchable("Touchable") + "</RedirectEnded>" : "") + "</Execute></Round>"))
                    + string.Concat(popups) + "</Rounds></MiniGame>",
                // (105's items, their texts and oil, its three effects and its items' sound, which its barrels' end plays; 114's and 131's back button, 131's hint.)
                ["bonus/pick.object"] = string.Join("\n", Enumerable.Range(0, items).Select(item => machine == 105 ? $"button item_{item} win\ncontrol text_{item} win_dimmed\ncontrol oil_{item} win" : $"button item_{item}")
                    .Concat(machine == 105 ? Enumerable.Range(0, 3).Select(effect => $"control win_effect_{effect} win").Append("control item_sound off win") : []).Append("control revealed shown^").Append("button x_button")
                    .Concat(machine == 131 ? ["control pick_a_mahal delay"] : [])
                    .Concat(machine == 156 ? ["control idle shown"] : [])
                    .Concat(machine == 107 ? ["node dish", "node dish_holder 10x40", "node holder"] : [])),
                ["bonus/intro.object"] = "button start\nbutton choice_0\nbutton choice_1\nbutton choice_2\ncontrol chosen shown",
            };
            foreach (var popup in Enumerable.Range(1, popups.Count))
                files[$"bonus/win{popup}.object"] = $"button {collect}\nnode popup_{popup}\nbutton skip_button\ntext totalWin_text";
            // (213's and 125's start popup, which plays as it starts.)
            if (machine is 213 or 125)
                files["slot/popups/start-slot/scene.object"] = "control root anim";
            // (107's ingredients, bun, beef, cheese and salad: each, as it is put on, plays its animation and holds the next.)
            var kinds = bacon ? new List<int> { 0, 1, 2 } : new List<int> { 0, 2, 7, 11 };
            foreach (var kind in kinds)
                files[$"bonus/round/prize{kind}.object"] = "control root anim static\nnode holder" + (kind == 1 ? "\ncontrol bacon bacon1 bacon2 bacon3" : "");
            // (107's bacon: its slices' sound, and each item's win, which a bacon pick shows)
            if (bacon)
                files["bonus/pick.object"] += "\ncontrol bacon_sound bacon0 bacon1 bacon2 bacon3 bacon4 bacon5\n" + string.Join("\n", Enumerable.Range(0, items).Select(item => $"text win_txt @item_{item}"));
            var tiers = new List<int> { 10, 20, 50, 100 }.Concat(machine == 125 ? [200] : []).ToList();
            void Configure(MachineConfiguration c)
            {
                c.BonusPrizes = items;
                if (machine == 107)
                {
                    c.BonusItemKinds = kinds;
                    c.BonusPicks = 3;
                    // (Its buns multiply its prizes: none paid before the first.)
                    c.BonusMultiplyingKind = bacon ? 0 : -1;
                    // (Its picks told again as its restore reads them, its win paid whole as it ends.)
                    c.BonusBurgerRestored = c.BonusLevelsRestored = restored;
                    return;
                }
                // (58's three levels, one pick each, its end the server's game over.)
                if (machine == 58)
                {
                    c.BonusPicks = 3;
                    c.BonusFinishedState = "GameOver";
                    c.BonusLevelsRestored = true;
                    return;
                }
                if (machine == 53)
                {
                    // (Its diamond's row: one pick, then the diamond's three.)
                    c.SuspectsPicks = reveal.EndsWith("ExtraPick") ? 1 : 3;
                    c.BonusFailItems = reveal.EndsWith("ExtraPick") ? 1 : 0;
                    // (Its win paid whole as it ends, as its restore reads it.)
                    c.BonusLevelsRestored = restored;
                    return;
                }
                // (60's five stones, each move three of them: its second pick passes the last.)
                if (machine == 60)
                {
                    c.Stones = new List<int> { 1, 2, 3, 5, 10 };
                    c.StoneMoves = new List<int> { collects ? 0 : 3 };
                    return;
                }
                if (tiered || machine == 92)
                {
                    c.BonusJackpotTiers = tiers;
                    c.BonusFinishedState = machine == 114 ? "Success" : machine == 125 ? "GameCompleted" : machine == 131 ? "Complete" : machine == 92 ? "Finished" : "Completed";
                    return;
                }
                if (machine == 97)
                {
                    // (Its ghost's picks, every jar's, end on its fail.)
                    c.BonusPicks = reveal.StartsWith("Ghost") ? items : 3;
                    c.BonusFinishedState = "Closed";
                    c.BonusExtraPickItems = c.BonusFailItems = reveal.StartsWith("Ghost") ? 1 : 0;
                    // (Its picks told again as a restore's icons and userChoices, its win paid whole as it ends.)
                    c.BonusLevelsRestored = restored;
                    return;
                }
                // (91's intro chooses a room of one to three picks.)
                if (machine is 105 or 91)
                {
                    c.BonusPicks = 3;
                    c.BonusRoomPicks = machine == 91 ? 3 : 0;
                    c.BonusRoomEndsOnItsPicks = true;
                    c.BonusExtraPickItems = reveal.EndsWith("WinAllValue") ? 4 : 1;
                    c.BonusPicksInTurn = true;
                    c.BonusFinishedState = machine == 105 ? "Finish" : "Finished";
                    return;
                }
                // (111's five picks, its end the stand-in's Finished.)
                if (machine == 111)
                {
                    c.BonusPicks = 5;
                    return;
                }
                if (machine == 115)
                {
                    c.BonusPicks = 3;
                    c.BonusFinishedState = "END";
                    // (Its picks told again as a restore's icons and userChoices, its win paid whole as it ends.)
                    c.BonusLevelsRestored = true;
                    return;
                }
                // (184's jackpot pays its progressive's multiplier, its progressive 20's, the game's state's; 213's fourth prize is its lion.)
                c.BonusPickPrizes = machine == 184 ? new List<(string, double)> { ("Multiplier", 2), ("Points", 0), ("Jackpot", 50) }
                    : new List<(string, double)> { ("Multiplier", 2), ("JACKPOT", 0), ("Coins", 5), ("Coins", 50) };
                c.BonusPicks = 3;
                if (machine == 184)
                {
                    c.BonusPickBoardRevealed = true;
                    c.BonusFinishedState = "End";
                    c.ProgressiveIds = new List<int> { 1, 2, 3, 4, 20 };
                    c.ProgressiveMultipliers = new Dictionary<int, double> { [20] = 50 };
                }
            }

            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(default, Configure, files, null, restored ? Played : null, Loading: restored ? bonusHost.Make : null), (server, game, bet) =>
            {
                var environment = (ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment;
                var stateMachine = environment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
                if (!restored)
                    bonusHost.Spin(game, server);

                host.RunUntil(() => bonusHost.MiniGame?.GetType().Name == "MiniGame" + machine && host.Game.HasComponent(bonusHost.MiniGame.Scene)
                    || host.LoggedErrors.Count > 0, "the bonus opens the machine's pick game on the game");
                Assert.True(host.LoggedErrors.Count == 0, string.Join("\n", host.LoggedErrors));
                var miniGame = bonusHost.MiniGame;
                // (An older scenes' game's rounds are in its scene object's node.)
                ContainerNode Round() => (ContainerNode)((miniGame.Scene as Evtero.Scene.V2ToV3Migration.SceneObject2Node)?.Node as ContainerNode ?? (ContainerNode)miniGame.Scene).Children.LastOrDefault();
                if (machine == 91 && !restored)
                {
                    host.Click(Round, "choice_1");
                    host.RunUntil(() => Round().BfSearch<ControlNode>("chosen").StateMachine.GetActiveStates().First().Id == "shown", "its choice of picks shows");
                }
                if (!tiered && machine is not (58 or 115) && !restored)
                    host.Click(Round, "start");
                host.RunUntil(() => Round()?.BfSearch<ControlNode>("revealed") != null, "its picks show");
                // (131's back button sends its "pick a mahal" hint to its delay.)
                if (machine == 131)
                {
                    host.Click(Round, "x_button");
                    host.RunUntil(() => Round().BfSearch<ControlNode>("pick_a_mahal").StateMachine.GetActiveStates().First().Id == "delay", "131's hint is delayed");
                }
                // (156's idle hint: three to four seconds with no pick play it)
                if (machine == 156 && !restored)
                    host.RunUntil(() => Round().BfSearch<ControlNode>("idle").StateMachine.GetActiveStates().First().Id == "shown", "156's idle hint plays");
                var balance = server.Balance;
                var picks = restored ? 1 : 0;
                // (Picked until the server's game is over, as its state tells.)
                var service = new GameService(server.Url, () => new HttpClient());
                // (91's and 105's item of extra picks first, and 97's ghost, its place the server's draw, which its prizes tell.)
                var prizes = machine is 91 or 105 || reveal.StartsWith("Ghost") ? service.BonusAsync<Slots.Common.API.Model.Machine.BonusLevelResponse>(0, machine, Slots.Common.Plugin.Model.BonusAction.Start).Result.icons : null;
                // (53's diamond first, its prize nothing among its tiles' values.)
                if (machine == 53)
                    prizes = service.BonusAsync<Slots.Common.API.Model.Machine.BonusLevelResponse>(0, machine, Slots.Common.Plugin.Model.BonusAction.Start).Result.values.Select(value => value - 1L).ToList();
                var order = Enumerable.Range(0, items).OrderBy(item => prizes?[item] >= 0).ThenBy(item => item != bun).ToList();
                // (107's beef, then its bun and its bacon, their places the server's draw, which its start's kinds tell.)
                var baconPrize = 0;
                if (bacon)
                {
                    var types = service.BonusAsync<Slots.Common.API.Model.Machine.BonusLevelResponse>(0, machine, Slots.Common.Plugin.Model.BonusAction.Start).Result.zIcons;
                    order = new[] { 2, 0, 1 }.Select(kind => types.First(icon => icon.type == kind).position).ToList();
                    baconPrize = types.First(icon => icon.type == 1).value;
                }
                // (97's ghost first: its own picks go on to the end.)
                if (reveal.StartsWith("Ghost"))
                {
                    host.Click(Round, $"item_{order[picks++]}");
                    host.RunUntil(() => service.StateAsync(machine).Result.bonusGameCompleted, "97's ghost picks its jars to the end");
                }
                while (!service.StateAsync(machine).Result.bonusGameCompleted)
                {
                    var revealed = Round().BfSearch<ControlNode>("revealed");
                    host.Click(Round, $"item_{order[picks++]}");
                    host.RunUntil(() => revealed.StateMachine.GetActiveStates().First().Id == "shown", "the pick reveals its prize");
                    host.RunUntil(() => revealed.StateMachine.GetActiveStates().First().Id == "idle", "the pick's prize shown");
                }
                host.RunUntil(() => Round()?.BfSearch<AbstractNode>(collect) != null, "the game's popup shows");
                // (105's barrels filled: its effects reveal the items not picked, the last one's oil too.)
                if (reveal.EndsWith("WinAllValue"))
                    Assert.Equal("win", ((ContainerNode)miniGame.Scene).BfSearch<ControlNode>($"oil_{order[items - 1]}").StateMachine.GetActiveStates().First().Id);
                if (machine is 156 or 114 or 131)
                {
                    // Its tier revealed a third time (at least three picks, at most 9 of four tiers) shows its popup and is paid its
                    // jackpot, its multiple of the line bet.
                    Assert.InRange(picks, 3, 9);
                    var shown = Enumerable.Range(1, 4).Single(popup => Round().BfSearch<AbstractNode>($"popup_{popup}") != null);
                    Assert.Equal(tiers[4 - shown] * bet / game.ResponseWrapper.SpinResult.linesCount, server.Balance - balance);
                }
                else if (machine == 125)
                {
                    // (At most 11 picks of five tiers; its skip ends the count-up on the jackpot paid, one tier's.)
                    Assert.InRange(picks, 3, 11);
                    host.RunUntil(() => !Round().BfSearch<AbstractNode>(collect).Visible, "its win counts up, its back button hidden");
                    host.Click(Round, "skip_button");
                    host.RunUntil(() => Round().BfSearch<AbstractNode>(collect).Visible, "its skip ends the count-up on its back button");
                    Assert.Contains(server.Balance - balance, tiers.Select(tier => tier * bet / game.ResponseWrapper.SpinResult.linesCount));
                    Assert.Equal((server.Balance - balance).ToString("#,0", System.Globalization.CultureInfo.InvariantCulture),
                        Round().BfSearch<BitmapTextNode>("totalWin_text").TextRenderer.Text);
                }
                else
                {
                    // (Its three picks, and one more for each extra pick revealed, won its prizes; 91's, its room's one to three, and two more.)
                    Assert.InRange(picks, reveal.StartsWith("Ghost") || collects ? 1 : 3, items);
                    // (97's ghost may pick its fail first, winning nothing, as 60's collect before its first stone does.)
                    Assert.True(server.Balance > balance || reveal.StartsWith("Ghost") || collects, "the picks' prizes are paid");
                    // (107's three ingredients, each put on the one before.)
                    if (machine == 107)
                        Assert.Equal(bacon ? "Ingredient0" : "Ingredient1", ((ContainerNode)Round().Parent).BfSearch<ContainerNode>(bacon ? "Ingredient1" : "Ingredient2")?.Parent.Parent.Id);
                    // (its bacon a slice on its bun, its beef before it none: the slice's prize shown on its item)
                    if (bacon)
                        Assert.Equal(baconPrize.ToString("#,0", System.Globalization.CultureInfo.InvariantCulture) + "," + false,
                            ((ContainerNode)Round().Parent).BfSearch<ContainerNode>($"item_{order[2]}").BfSearch<BitmapTextNode>("win_txt").TextRenderer.Text
                            + "," + (((ContainerNode)Round().Parent).BfSearch<ContainerNode>("Ingredient2") != null));
                }
                host.Click(Round, collect);
                host.RunUntil(() => bonusHost.MiniGame == null && (stateMachine?.ActiveStateIs(stateMachine.Idle.Id) ?? ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle)),
                    "the machine is back in its idle state");
                Assert.False(host.Game.HasComponent(miniGame.Scene));
                Assert.Equal(server.Balance, environment.GameSession.CurrentCoins);
            });
        }

        /// <summary>
        /// A bonus game that wins free spins: the spin's bonus opens the machine's game, whose picks win them, and the slot plays
        /// them to their end, back in its idle state with the session's coins the server's balance; the machine then opens again.
        /// </summary>
        [Theory]
        [InlineData(231)] // its pick game (on 214's builder), each pick a free spin (the stand-in's prizes): its last ends it on them
        [InlineData(177)] // its pick of free spins prizes: the third of one (the stand-in's one prize) wins them, collected on its win popup
        [InlineData(51)] // its collect game, on the reels game's own logic: the third of its free spins item (the stand-in's one item) wins them
        [InlineData(162)] // its wheels, in its slot's bonus holder: the first wheel's free spins sector (the stand-in's only one) ends the bonus on them
        [InlineData(182)] // its bugs (older scenes), after its intro: the third pick of the stand-in's one prize wins its free spins, collected on its win popup
        public async Task A_bonus_game_won_free_spins_play_to_their_end(int machine)
        {
            using var host = RangeHost();
            var files = machine == 162 ? Slot162BonusFiles() : machine == 182 ? new Dictionary<string, string>
            {
                ["bonus/config.xml"] = "<MiniGame name=\"bugs\"><Rounds><Round name=\"intro\" scene=\"bonus/intro.object\"><Components><Component type=\"ButtonSet\" sendValue=\"GoToNextRound\">"
                    + "<Template value=\"start\" count=\"1\"/></Component></Components></Round>"
                    + "<Round name=\"bugs\" scene=\"bonus/bugs.object\"><Components><Component type=\"ButtonSet\" sendValue=\"Index\"><Template value=\"bug_{0}\" count=\"5\"/></Component></Components>"
                    + "<Execute><Second><ComponentAction elementId=\"revealed\" eventId=\"shown\"/></Second></Execute></Round>"
                    + "<Round name=\"win\" type=\"Popup\" scene=\"bonus/win.object\" isFinalRound=\"true\"><Components><Component type=\"ButtonSet\" sendValue=\"FinishGame\">"
                    + "<Template value=\"collect\" count=\"1\"/></Component></Components></Round></Rounds></MiniGame>",
                ["bonus/intro.object"] = "button start",
                // (Each bug, its flight's start and finish.)
                ["bonus/bugs.object"] = string.Join("\n", Enumerable.Range(0, 5).SelectMany(bug => new[] { $"button bug_{bug} up fs_win pick_win", $"node bug_start_{bug}", $"node bug_finish_{bug}" })
                    .Append("control revealed shown^")),
                ["bonus/win.object"] = "button collect",
            } : machine == 177 ? new Dictionary<string, string>
            {
                ["bonus/config.xml"] = "<MiniGame name=\"picks\"><Rounds><Round name=\"picks\" scene=\"bonus/picks.object\"><Components><Component type=\"ButtonSet\" sendValue=\"Index\">"
                    + "<Template value=\"item_{0}\" count=\"20\"/></Component></Components>"
                    + "<Execute><Second><ComponentAction elementId=\"revealed\" eventId=\"shown\"/></Second></Execute></Round>"
                    + "<Round name=\"win\" type=\"Popup\" scene=\"bonus/win.object\" isFinalRound=\"true\"><Components><Component type=\"ButtonSet\" sendValue=\"FinishGame\">"
                    + "<Template value=\"collect\" count=\"1\"/></Component></Components></Round></Rounds></MiniGame>",
                // (Each item's idle animation, which its idle timer plays, the prize's particle and its landing.)
                ["bonus/picks.object"] = string.Join("\n", Enumerable.Range(0, 20).SelectMany(item => new[] { $"button item_{item}", $"control idle_anim @item_{item}" })
                    .Concat(new[] { "control revealed shown^", "node part_free_spins", "node fs_land_0" })),
                ["bonus/win.object"] = "button collect",
            } : machine == 51 ? new Dictionary<string, string>
            {
                ["bonus/config.xml"] = "<MiniGame name=\"collect\"><Rounds><Round name=\"collect\" scene=\"bonus/collect.object\"><Components><Component type=\"ButtonSet\" sendValue=\"Index\">"
                    + "<Template value=\"item_{0}\" count=\"9\"/></Component></Components>"
                    + "<Execute><Info><ComponentAction elementId=\"revealed\" eventId=\"shown\"/></Info></Execute></Round></Rounds></MiniGame>",
                ["bonus/collect.object"] = string.Join("\n", Enumerable.Range(0, 9).Select(item => $"button item_{item}").Append("control revealed shown^")),
            } : new Dictionary<string, string>
            {
                ["bonus/config.xml"] = "<MiniGame name=\"picks\"><Rounds><Round name=\"picks\" scene=\"bonus/picks.object\"><Components><Component type=\"ButtonSet\" sendValue=\"Index\">"
                    + "<Template value=\"item_{0}\" count=\"26\"/></Component></Components>"
                    + "<Execute><SelectionChosen><ComponentAction elementId=\"tickets\" eventId=\"win\"/></SelectionChosen></Execute></Round></Rounds></MiniGame>",
                ["bonus/picks.object"] = string.Join("\n", Enumerable.Range(0, 26).Select(item => $"button item_{item}").Concat(new[] { "text freespin_text", "progress progress", "text points_txt", "control tickets win^" })),
            };
            void Configure(MachineConfiguration c)
            {
                if (machine == 162)
                {
                    c.JackpotWheel = new List<int> { 0 };
                    c.FreeSpinsWon = 2;
                    return;
                }
                if (machine == 177 || machine == 182)
                {
                    c.BonusFreeSpinsPrizes = new List<int[]> { new[] { 2, 3 } };
                    c.BonusPrizes = machine == 182 ? 5 : 20;
                    c.BonusFreeSpinsAmount = machine == 182;
                    c.BonusFinishedState = "FINAL_LEVEL_COMPLETED";
                    return;
                }
                if (machine == 51)
                {
                    c.BonusCollectItems = new List<int> { 2 };
                    c.BonusFinishedState = "Completed";
                    return;
                }
                c.BonusPrizeTable = true;
                c.BonusPrizeType = "EXTRA_FREE_SPIN";
                c.ScatterChoices = new List<int[]> { new[] { 1, 1 } };
                c.BonusPicks = 2;
            }

            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(default, Configure, files, null), (server, game, bet) =>
            {
                var environment = (ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment;
                using var bonusHost = new BonusHost(host, environment, server);
                environment.CheatArea.LastCheat = Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Bonus;
                var stateMachine = environment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
                var freeSpins = new FreeSpinsPopups();
                var spins = 0;
                environment.EventAggregator.AddListener(freeSpins);
                if (stateMachine != null)
                    stateMachine.MakeRequest.ParamedEntered += (_, _) => spins++;
                else
                    game.ReelsGame.GameLogic.MakeRequest.Entered += () => spins++;
                host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);

                host.RunUntil(() => bonusHost.MiniGame != null, $"machine {machine}'s bonus game opens");
                var miniGame = bonusHost.MiniGame;
                // (An older scenes' game's rounds are in its scene object's node.)
                ContainerNode Round() => (ContainerNode)((miniGame.Scene as Evtero.Scene.V2ToV3Migration.SceneObject2Node)?.Node as ContainerNode ?? (ContainerNode)miniGame.Scene).Children.LastOrDefault();
                host.RunUntil(() => machine == 162 || host.Game.HasComponent(miniGame.Scene), "the bonus game is on the game");
                if (machine == 182)
                {
                    host.Click(Round, "start");
                    host.RunUntil(() => Round()?.BfSearch<ControlNode>("revealed") != null, "its bugs show");
                }
                if (machine == 162)
                {
                    host.OnGameThread(Slot162FirstWheelStart(host, environment).DoClick);
                }
                else if (machine != 231)
                {
                    var revealed = Round().BfSearch<ControlNode>("revealed");
                    string State() => revealed.StateMachine.GetActiveStates().First().Id;
                    foreach (var item in machine == 182 ? new[] { "bug_4", "bug_0", "bug_2" } : new[] { "item_4", "item_0", "item_8" })
                    {
                        host.Click(Round, item);
                        host.RunUntil(() => State() == "shown", item + " reveals its item");
                        host.RunUntil(() => State() == "idle", item + "'s item shown");
                    }
                    if (machine != 51)
                        host.Click(Round, "collect");
                }
                else
                {
                    var won = Round().BfSearch<AbstractTextRendererNode>("freespin_text");
                    foreach (var (item, count) in new[] { ("item_4", "1"), ("item_9", "2") })
                    {
                        host.Click(Round, item);
                        host.RunUntil(() => won.TextRenderer.Text == count, item + " wins a free spin");
                    }
                }

                host.RunUntil(() => freeSpins.Start != null, "the bonus's free spins start");
                host.OnGameThread(freeSpins.Start.Release);
                host.RunUntil(() => freeSpins.End != null, "the bonus's free spins end");
                host.OnGameThread(freeSpins.End.Awaiter.Release);
                host.RunUntil(() => bonusHost.MiniGame == null && (stateMachine?.ActiveStateIs(stateMachine.Idle.Id) ?? ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle)),
                    "its free spins end in its idle state");
                Assert.Equal(3, spins);
                Assert.Equal(server.Balance, environment.GameSession.CurrentCoins);
            });
            // The machine opens and spins again, its config the one its bonus game read.
            using var again = RangeHost();
            await StartAndSpinAsync(again, machine, Builders[machine]);
        }

        /// <summary>
        /// Machine 118's ladder (MiniGame118, through the program's host): past its intro, a pick of its two buttons climbs the
        /// stand-in's rungs and collects, or climbs to the top, its jackpot; its popup's collect closes it, the rung's prize (its
        /// multiple of the line bet) paid once, and the machine is back in its idle state. A ladder left under way plays so as the
        /// machine starts (restored).
        /// </summary>
        [Theory]
        [InlineData(-3)] // up three, then collect
        [InlineData(10)] // to the top
        [InlineData(5, true)] // restored on the fifth rung, which its pick before the player left reached: up five more, to the top
        public async Task Slot118s_ladder_pays_the_rung_it_reaches_once(int move, bool restored = false)
        {
            using var host = RangeHost();
            // (A restored ladder: its spin and first pick before the player left; the program's bonus host on the machine's events
            // before it loads.)
            async Task Played(GameServer server)
            {
                await PlayedSpinsAsync(server, 118, Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Bonus);
                await new GameService(server.Url, () => new HttpClient()).BonusAsync<Slots.Common.API.Model.Machine.BonusLevelResponse>(1, 118);
            }
            using var bonusHost = new BonusHost(host);
            var files = new Dictionary<string, string>
            {
                ["bonus/config.xml"] = "<MiniGame name=\"ladder\"><Rounds><Round name=\"intro\" scene=\"bonus/intro.object\"><Components>"
                    + "<Component type=\"ButtonSet\" sendValue=\"GoToNextRound\"><Template value=\"start\" count=\"1\"/></Component></Components></Round>"
                    + "<Round name=\"ladder\" scene=\"bonus/ladder.object\"><Components><Component type=\"ButtonSet\" sendValue=\"Index\"><Template value=\"button_{0}\" count=\"2\"/></Component></Components></Round>"
                    + "<Round name=\"win\" type=\"Popup\" scene=\"bonus/win.object\" isFinalRound=\"true\"><Components><Component type=\"ButtonSet\" sendValue=\"FinishGame\">"
                    + "<Template value=\"collect\" count=\"1\"/></Component></Components></Round></Rounds></MiniGame>",
                ["bonus/intro.object"] = "button start",
                ["bonus/ladder.object"] = "button button_0\nbutton button_1",
                ["bonus/win.object"] = "button collect",
                // (Its start popup, which plays as it starts.)
                ["slot/popups/start-slot/scene.object"] = "control root anim",
            };
            var ladder = new List<int> { 0, 1, 2, 3, 5, 8, 10, 15, 20, 50, 100 };
            void Configure(MachineConfiguration c)
            {
                c.Ladder = ladder;
                c.LadderMoves = new List<int> { move };
                c.BonusFinishedState = "Complete";
            }

            await StartAndSpinAsync(host, 118, Builders[118], new Feature(default, Configure, files, null, restored ? Played : null, Loading: restored ? bonusHost.Make : null), (server, game, bet) =>
            {
                var environment = (ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment;
                var stateMachine = environment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
                if (!restored)
                    bonusHost.Spin(game, server);

                host.RunUntil(() => bonusHost.MiniGame != null, "machine 118's ladder opens");
                var miniGame = bonusHost.MiniGame;
                ContainerNode Round() => (ContainerNode)((ContainerNode)miniGame.Scene).Children.LastOrDefault();
                host.RunUntil(() => host.Game.HasComponent(miniGame.Scene), "the ladder is on the game");
                if (!restored)
                    host.Click(Round, "start");
                var balance = server.Balance;
                host.Click(Round, "button_1");
                host.RunUntil(() => Round()?.BfSearch<AbstractNode>("collect") != null || host.LoggedErrors.Count > 0, "the ladder's popup shows");
                Assert.True(host.LoggedErrors.Count == 0, string.Join("\n", host.LoggedErrors));
                Assert.Equal(ladder[restored ? 10 : System.Math.Abs(move)] * bet / game.ResponseWrapper.SpinResult.linesCount, server.Balance - balance);
                host.Click(Round, "collect");
                host.RunUntil(() => bonusHost.MiniGame == null && (stateMachine?.ActiveStateIs(stateMachine.Idle.Id) ?? ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle)),
                    "the machine is back in its idle state");
                Assert.Equal(server.Balance, environment.GameSession.CurrentCoins);
            });
        }

        /// <summary>
        /// Machine 162's bonus (MiniGame162, its wheels played in the slot's bonus holder through the program's host): the first
        /// wheel's spin wins the major jackpot's wheel (the stand-in's only sector), whose multiplier pays it, shown by the slot's
        /// popup until its skip button; the first wheel's second spin and its multiplier end the bonus on its total's popup, which
        /// its collect button closes; the machine is back in its idle state, each jackpot paid once: the session's coins are the
        /// server's balance.
        /// </summary>
        [Fact]
        public async Task Slot162_bonus_wheels_pay_each_jackpot_once()
        {
            const int machine = 162;
            using var host = RangeHost();
            var files = Slot162BonusFiles();
            void Configure(MachineConfiguration c)
            {
                c.JackpotWheel = new List<int> { -3 };
                c.JackpotWheelMultipliers = new List<int> { 2 };
                c.ProgressiveMultipliers = new Dictionary<int, double> { [3] = 50 };
                c.BonusPicks = 2;
            }

            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(default, Configure, files, null), (server, game, bet) =>
            {
                var environment = (ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment;
                using var bonusHost = new BonusHost(host, environment, server);
                environment.CheatArea.LastCheat = Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Bonus;
                var stateMachine = environment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
                host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
                host.RunUntil(() => bonusHost.MiniGame != null, "162's bonus opens");
                var start = Slot162FirstWheelStart(host, environment);
                foreach (var spin in new[] { 1, 2 })
                {
                    var coins = environment.GameSession.CurrentCoins;
                    host.OnGameThread(start.DoClick);
                    if (spin == 2)
                        break;
                    Action skip = null;
                    host.RunUntil(() => (skip = FindButton(host.Game, "skip_button")) != null, "the second wheel's win shows in the slot's popup");
                    host.OnGameThread(skip);
                    host.RunUntil(() => environment.GameSession.CurrentCoins > coins, "the popup's jackpot is paid");
                }

                host.Click(() => (ContainerNode)((ContainerNode)((Evtero.Scene.V2ToV3Migration.SceneObject2Node)bonusHost.MiniGame?.Scene)?.Node)?.Children.LastOrDefault(), "collect");
                host.RunUntil(() => bonusHost.MiniGame == null && stateMachine.ActiveStateIs(stateMachine.Idle.Id), "its bonus ends in its idle state");
                Assert.Equal(GameServer.StartingBalance - bet + game.ResponseWrapper.SpinResult.winAmount + 2 * 100 * bet, server.Balance);
                Assert.Equal(server.Balance, environment.GameSession.CurrentCoins);
            });
        }

        /// <summary>
        /// Machine 162's bonus under way when the machine opens: the player left it as the bonus spin opened it; the start's answer
        /// tells it, and the slot's start recovers it (the program's bonus host made before the machine loads) on its first wheel;
        /// that wheel's free spins sector (the stand-in's only one) ends it on them, which play to their end, and the machine is in
        /// its idle state, the session's coins the server's balance.
        /// </summary>
        [Fact]
        public async Task Slot162_bonus_under_way_at_a_start_plays_to_its_end_and_idle()
        {
            const int machine = 162;
            using var host = RangeHost();
            // (The bonus spin, before the player left; the program's bonus host, on the machine's event aggregator before it loads.)
            Task Played(GameServer server) => PlayedSpinsAsync(server, machine, Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Bonus);
            using var bonusHost = new BonusHost(host);
            void Configure(MachineConfiguration c)
            {
                c.JackpotWheel = new List<int> { 0 };
                c.FreeSpinsWon = 2;
            }

            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(default, Configure, Slot162BonusFiles(), null, Played, Loading: bonusHost.Make), (server, game, bet) =>
            {
                var environment = (ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment;
                var stateMachine = environment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
                var freeSpins = new FreeSpinsPopups();
                environment.EventAggregator.AddListener(freeSpins);
                host.OnGameThread(Slot162FirstWheelStart(host, environment).DoClick);
                host.RunUntil(() => freeSpins.Start != null, "the restored bonus's free spins start");
                host.OnGameThread(freeSpins.Start.Release);
                host.RunUntil(() => freeSpins.End != null, "the restored bonus's free spins end");
                host.OnGameThread(freeSpins.End.Awaiter.Release);
                host.RunUntil(() => bonusHost.MiniGame == null && stateMachine.ActiveStateIs(stateMachine.Idle.Id), "its free spins end in its idle state");
                Assert.Equal(server.Balance, environment.GameSession.CurrentCoins);
            });
        }

        /// <summary>Machine 162's bonus: its wheels' round (its start buttons, wheels and sector animations) and total's popup, and the
        /// slot's popup of a wheel's win.</summary>
        private static Dictionary<string, string> Slot162BonusFiles()
        {
            var states = "free_spins grand jackpot_wheel jackpot";
            return new Dictionary<string, string>
            {
                ["bonus/config.xml"] = "<MiniGame name=\"wheels\"><Rounds><Round name=\"wheels\" scene=\"bonus/wheels.object\"><Components><Component type=\"ButtonSet\" sendValue=\"Index\">"
                    + "<Template value=\"startBtn{0}\" count=\"3\"/></Component></Components><Execute><Init><DynamicAction name=\"StartWheel\"/><DynamicAction name=\"StopWheel\"/></Init>"
                    + "<Intro><DynamicAction name=\"NextButtonClick\"/></Intro><Outro><DynamicAction name=\"ShowPopupAction\"/></Outro>"
                    + "<Failure><DynamicAction name=\"ShowPopupAction\"/></Failure><FreeSpins><DynamicAction name=\"FinishBonus\"/></FreeSpins></Execute></Round>"
                    + "<Round name=\"total\" type=\"Popup\" scene=\"bonus/total.object\" isFinalRound=\"true\"><Components><Component type=\"ButtonSet\" sendValue=\"FinishGame\">"
                    + "<Template value=\"collect\" count=\"1\"/></Component></Components></Round></Rounds></MiniGame>",
                ["bonus/wheels.object"] = $"button startBtn1\nbutton startBtn2\nnode wheel_1\nnode wheel_2\ncontrol wheel_spin_sound default spin_1 stop_1 spin_2 stop_2\n"
                    + $"control sector_anim {states}\ncontrol sector_states {string.Join(" ", states.Split(' ').Select(state => "~" + state))} @sector_anim\ncontrol win_sound {states}",
                ["bonus/total.object"] = "node popup_bounds 100x100\nbutton skip_button\ntext totalWin_text\nbutton collect",
                // The slot's popup of a wheel's win (older scene), in each jackpot's state and the multiplier's.
                ["bonus/win/scene.object"] = "control root mini minor major super grand mini_multi minor_multi major_multi super_multi grand_multi\n"
                    + "control multiplier x2\ntext formula_text\nbutton skip_button\nnode popup_bounds 100x100",
            };
        }

        /// <summary>
        /// Machine 153's bonus (MiniGame153, its wheels played in the slot's bonus holder through the program's host): the player's
        /// start turns the first wheel, which stops on the server's sector: a multiplier of the reels' win ends the bonus on its
        /// popup; the second wheel's sector turns that wheel (the game clicks its start), whose jackpot, paid beside the reels' win,
        /// ends it on the jackpot's popup; the popup counts the whole win (its skip shows it at once), its collect closes the game
        /// and the machine is back in its idle state, the win paid once: the session's coins are the server's balance. A bonus left
        /// under way plays on so as the machine starts (restored): the game turns its first wheel again onto the sector the server
        /// tells chosen (its start, the first button, marked used) and clicks the second wheel's start itself.
        /// </summary>
        [Theory]
        [InlineData(new[] { 2, 4 }, 1)] // a multiplier
        [InlineData(new[] { 0, 0 }, 3)] // the second wheel, its minor or major jackpot
        [InlineData(new[] { -2, -2 }, 2)] // two free spins, played to their end after it
        [InlineData(new[] { 0, 0 }, 3, true)] // restored: its first wheel stopped on the second wheel's sector before the player left
        [InlineData(new[] { -2, -2 }, 2, true)] // restored before its first wheel turned: the server's first spin wins the free spins (README: a reading)
        public async Task Slot153_bonus_wheels_pay_their_win_once(int[] firstWheel, int popup, bool restored = false)
        {
            const int machine = 153;
            using var host = RangeHost();
            // (A restored bonus: its spin, and on the second wheel's row its first wheel's, before the player left; the program's
            // bonus host on the machine's events before it loads.)
            async Task Played(GameServer server)
            {
                await PlayedSpinsAsync(server, machine, Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Bonus);
                if (popup == 3)
                    await new GameService(server.Url, () => new HttpClient()).BonusAsync<Slots.Common.API.Model.Machine.BonusLevelResponse>(0, machine);
            }
            using var bonusHost = new BonusHost(host);
            // (Its wheels' round, its first wheel's start, the player's, and its second's, which the game clicks, and its popups: the
            // multiplier's, the free spins' and the jackpot's.)
            var files = new Dictionary<string, string>
            {
                ["bonus/config.xml"] = "<MiniGame name=\"wheels\"><Rounds><Round name=\"wheels\" scene=\"bonus/wheels.object\"><Components><Component type=\"ButtonSet\" sendValue=\"Index\">"
                    + "<Template value=\"startBtn{0}\" count=\"2\"/></Component></Components><Execute><Any><DynamicAction name=\"StartWheel\"/><DynamicAction name=\"StopWheel\"/>"
                    + "<DynamicAction name=\"NextButtonClick\"/></Any></Execute></Round>" + string.Concat(Enumerable.Range(1, 3).Select(win => $"<Round name=\"win{win}\" type=\"Popup\" "
                    + $"scene=\"bonus/win{win}.object\" isFinalRound=\"true\"><Components><Component type=\"ButtonSet\" sendValue=\"FinishGame\"><Template value=\"collect\" count=\"1\"/>"
                    + "</Component></Components></Round>")) + "</Rounds></MiniGame>",
                ["bonus/wheels.object"] = "button startBtn0\nbutton startBtn1\nnode wheel_1\nnode wheel_2\ncontrol wheel_spin_sound default spin_1 spin_2\nnode bonus_wheel_anim",
            };
            foreach (var win in Enumerable.Range(1, 3))
                files[$"bonus/win{win}.object"] = $"node popup_bounds 100x100\nbutton skip_button\ntext totalwin\nbutton collect\nnode popup_{win}";
            void Configure(MachineConfiguration c)
            {
                c.PrizeWheel = firstWheel.ToList();
                c.PrizeWheelJackpots = new List<int> { 0, 1 };
                c.ProgressiveMultipliers = new Dictionary<int, double> { [0] = 20, [1] = 50 };
                c.BonusFinishedState = "BonusGameInProgress";
            }

            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(default, Configure, files, null, restored ? Played : null, Loading: restored ? bonusHost.Make : null), (server, game, bet) =>
            {
                var environment = (ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment;
                var stateMachine = environment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
                var freeSpins = new FreeSpinsPopups();
                environment.EventAggregator.AddListener(freeSpins);
                if (!restored)
                    bonusHost.Spin(game, server);
                host.RunUntil(() => bonusHost.MiniGame != null || host.LoggedErrors.Count > 0, "153's bonus opens");
                var balance = server.Balance;
                Evtero.Scene.V3.Widgets.ButtonNode start = null;
                host.RunUntil(() => restored || (start = ReelsEngine.V2ToV3Migration.GameComponentExtensions.FindById<Evtero.Components.GameComponent>(environment.GameScene, "startBtn0") as Evtero.Scene.V3.Widgets.ButtonNode) is { Disabled: false }
                    || host.LoggedErrors.Count > 0, "its first wheel's start button is in the slot's bonus holder");
                Assert.True(host.LoggedErrors.Count == 0, string.Join("\n", host.LoggedErrors));
                if (start != null)
                    host.OnGameThread(start.DoClick);
                ContainerNode Round() => (ContainerNode)((ContainerNode)((Evtero.Scene.V2ToV3Migration.SceneObject2Node)bonusHost.MiniGame?.Scene)?.Node)?.Children.LastOrDefault();
                host.RunUntil(() => Round()?.BfSearch<AbstractNode>($"popup_{popup}") != null, "the wheels' win shows on its popup");
                var won = server.Balance - balance;
                // (The second wheel's jackpot shows on the slot's jackpot panel, in its name's state.)
                if (popup == 3)
                    Assert.Matches("^jp_win_(minor|major)$", ReelsEngine.V2ToV3Migration.GameComponentExtensions.FindById<Evtero.Scene.V2.SceneObject>(environment.SlotScene, "jackpot_win").StateMachine.GetActiveStates().First().Id);
                host.Click(Round, "skip_button");
                host.RunUntil(() => Round().BfSearch<BitmapTextNode>("totalwin").TextRenderer.Text == won.ToString("#,0", System.Globalization.CultureInfo.InvariantCulture), "the popup shows the whole win");
                host.Click(Round, "collect");
                if (popup == 2)
                {
                    host.RunUntil(() => freeSpins.Start != null, "the bonus's free spins start");
                    host.OnGameThread(freeSpins.Start.Release);
                    host.RunUntil(() => freeSpins.End != null, "the bonus's free spins end");
                    host.OnGameThread(freeSpins.End.Awaiter.Release);
                }
                host.RunUntil(() => bonusHost.MiniGame == null && stateMachine.ActiveStateIs(stateMachine.Idle.Id), "its bonus ends in its idle state");
                Assert.True(won > 0, "the wheels' win is paid");
                Assert.Equal(server.Balance, environment.GameSession.CurrentCoins);
            });
        }

        /// <summary>
        /// Machine 179's chest bonus (MiniGame179Chest, played in its slot's bonus holder through the program's host): the spin's bonus
        /// opens it, its chests in the holder; a chest's pick reveals its prize (the stand-in's draw, its one pick), counted on its energy's
        /// text, and ends it on its win's popup, which its collect closes; the machine is back in its idle state, the win paid once: the
        /// session's coins are the server's balance; the holder is empty again. A bonus left under way plays so as the machine starts
        /// (restored): the chest restores nothing, it starts over.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task Slot179_chest_bonus_pays_its_win_once(bool restored)
        {
            const int machine = 179;
            using var host = RangeHost();
            // (Its chests' round, their win's count-up on its energy's text, and its win's popup.)
            var files = new Dictionary<string, string>
            {
                ["bonus/chest/chest.xml"] = "<MiniGame name=\"chest\"><Rounds><Round name=\"chests\" scene=\"bonus/chests.object\"><Components><Component type=\"ButtonSet\" sendValue=\"Index\">"
                    + "<Template value=\"chest_{0}\" count=\"6\"/></Component></Components><Execute><Win><DynamicAction name=\"winAnimation\"/></Win></Execute></Round>"
                    + "<Round name=\"win\" type=\"Popup\" scene=\"bonus/win.object\" isFinalRound=\"true\"><Components><Component type=\"ButtonSet\" sendValue=\"FinishGame\">"
                    + "<Template value=\"collect\" count=\"1\"/></Component></Components></Round></Rounds></MiniGame>",
                ["bonus/chests.object"] = string.Join("\n", Enumerable.Range(0, 6).Select(chest => $"button chest_{chest}")) + "\ntext energy_win",
                ["bonus/win.object"] = "button collect",
            };

            // (Its one pick, the server's finish named as the chest reads it.)
            void Configure(MachineConfiguration c)
            {
                c.BonusPicks = 1;
                c.BonusFinishedState = "Finish";
            }

            // (A restored bonus: its spin before the player left; the program's bonus host on the machine's events before it loads.)
            Task Played(GameServer server) => PlayedSpinsAsync(server, machine, Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Bonus);
            using var bonusHost = new BonusHost(host);

            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(default, Configure, files, null, restored ? Played : null, Loading: restored ? bonusHost.Make : null), (server, game, bet) =>
            {
                var environment = (ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment;
                var stateMachine = environment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
                if (!restored)
                    bonusHost.Spin(game, server);
                var holder = (ContainerNode)ReelsEngine.V2ToV3Migration.GameComponentExtensions.FindById<Evtero.Components.GameComponent>(environment.GameScene, "bonus_holder");
                Evtero.Scene.V3.Widgets.ButtonNode chest = null;
                host.RunUntil(() => (chest = holder.BfSearch<Evtero.Scene.V3.Widgets.ButtonNode>("chest_2")) is { Disabled: false } || host.LoggedErrors.Count > 0,
                    "its chests are in the slot's bonus holder");
                Assert.True(host.LoggedErrors.Count == 0, string.Join("\n", host.LoggedErrors));
                var balance = server.Balance;
                host.OnGameThread(chest.DoClick);
                ContainerNode Round() => (ContainerNode)((ContainerNode)((Evtero.Scene.V2ToV3Migration.SceneObject2Node)bonusHost.MiniGame?.Scene)?.Node)?.Children.LastOrDefault();
                host.RunUntil(() => Round()?.BfSearch<AbstractNode>("collect") != null, "the chest's win shows on its popup");
                var won = server.Balance - balance;
                Assert.Equal(won.ToString("#,0", System.Globalization.CultureInfo.InvariantCulture), holder.BfSearch<BitmapTextNode>("energy_win").TextRenderer.Text);
                host.Click(Round, "collect");
                host.RunUntil(() => bonusHost.MiniGame == null && stateMachine.ActiveStateIs(stateMachine.Idle.Id), "its bonus ends in its idle state");
                Assert.Empty(holder.Children);
                Assert.True(won > 0, "the chest's win is paid");
                Assert.Equal(server.Balance, environment.GameSession.CurrentCoins);
            });
        }

        /// <summary>
        /// Machine 222's bonus opens its folder's wheel (WheelMiniGame222) on the stand-in's wheels (BonusWheels): its three pointers,
        /// each started by its particles' event (as the scene's animation sends them), stop on the prizes the server drew, the top
        /// panel shows their win, its popup's collect ends it, the win paid once, idle.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)] // its first wheel's prizes all jackpots: its pointers go on to its second wheel (bonusLevel), spun by themselves, and stop on its prizes
        public async Task Slot222_wheel_bonus_stops_its_pointers_on_their_prizes_and_pays_them_once(bool jackpots)
        {
            const int machine = 222;
            using var host = RangeHost();
            var files = new Dictionary<string, string>
            {
                ["bonus/wheelconfig.xml"] = "<MiniGame name=\"wheel\"><Rounds><Round name=\"wheel\" scene=\"bonus/wheel.object\"/>"
                    + "<Round name=\"win\" type=\"Popup\" scene=\"bonus/win.object\" isFinalRound=\"true\"><Components><Component type=\"ButtonSet\" sendValue=\"FinishGame\">"
                    + "<Template value=\"collect\" count=\"1\"/></Component></Components></Round></Rounds></MiniGame>",
                // (Its wheels' sectors, a prize's (its text), three pointers, its girl, particles, top panel and sounds.)
                // (a jackpot's sector shows its tier; each wheel's ring, dimmed once played; the pointers' moves to the next wheel)
                ["bonus/wheel.object"] = "node wheel\n" + string.Join("\n", Enumerable.Range(0, 36).Select(sector => $"control sector_{sector} sector_1 anim @wheel\ntext txt @sector_{sector}"
                    + $"\ncontrol current_jackpot_bg show_1 @sector_{sector}\ncontrol current_jackpot_text show_1 @sector_{sector}"))
                    + "\n" + string.Join("\n", Enumerable.Range(0, 3).Select(wheel => $"control wheel_{wheel} dimmed @wheel\ncontrol ring anim @wheel_{wheel}"))
                    + "\n" + string.Join("\n", Enumerable.Range(0, 3).Select(arrow => $"control arrow_{arrow} wheel_0_to_1 wheel_1_to_2 @wheel\ncontrol arrow_anim anim hide @arrow_{arrow}"))
                    + "\ncontrol girl anim show\ncontrol particles\ncontrol top_panel anim\ntext jackpotValue @top_panel\ntext multiplierValue @top_panel\nsound sector_win\nsound jp_up\nsound mp_up\nsound inner_wheel",
                ["bonus/win.object"] = "button collect",
                // (Its bonus's start popup.)
                ["slot/popups/start-slot/scene.object"] = "control root anim",
            };
            // (Its coins prizes, 1 to 36 times the total bet.)
            // (Or its first wheel's twelve all jackpots, of the custom config's first tier's value, 7.)
            void Configure(MachineConfiguration c) => c.BonusWheels = Enumerable.Range(1, 36).Select(prize => (jackpots && prize <= 12 ? "Jackpot" : "WinCoins", jackpots && prize <= 12 ? 7d : prize)).ToList();
            using var bonusHost = new BonusHost(host);

            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(default, Configure, files, null), (server, game, bet) =>
            {
                var environment = (ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment;
                var stateMachine = environment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
                bonusHost.Spin(game, server);
                // (The balance as the wheel opens, before it asks for its pick.)
                host.RunUntil(() => bonusHost.MiniGame != null, "its bonus opens its wheel");
                var balance = server.Balance;
                ContainerNode Scene() => (ContainerNode)((bonusHost.MiniGame?.Scene as Evtero.Scene.V2ToV3Migration.SceneObject2Node)?.Node ?? bonusHost.MiniGame?.Scene);
                host.RunUntil(() => Scene()?.BfSearch<ControlNode>("girl")?.StateMachine.GetActiveStates().FirstOrDefault()?.Id == "anim" || host.LoggedErrors.Count > 0, "the wheel's pick is answered: its girl plays");
                foreach (var pointer in Enumerable.Range(0, 3))
                    host.OnGameThread(() => Scene().BfSearch<ControlNode>("particles").SendEvent(new Evtero.Events.ParamEvent<string>($"start_{pointer}")));
                host.RunUntil(() => Scene()?.BfSearch<AbstractNode>("collect") != null || host.LoggedErrors.Count > 0, "the wheel's last pick is answered: its popup shows");
                Assert.True(host.LoggedErrors.Count == 0, string.Join("\n", host.LoggedErrors));
                var won = server.Balance - balance;
                // (its first wheel played: its ring dimmed, its second's spun)
                if (jackpots)
                    Assert.Equal("dimmed", Scene().BfSearch<ControlNode>("wheel_0").StateMachine.GetActiveStates().First().Id);
                host.RunUntil(() => Scene().BfSearch<BitmapTextNode>("jackpotValue").TextRenderer.Text == won.ToString("#,0", System.Globalization.CultureInfo.InvariantCulture), "its pointers stop and the top panel shows their win");
                host.Click(() => (ContainerNode)Scene().Children.Last(), "collect");
                host.RunUntil(() => bonusHost.MiniGame == null && stateMachine.ActiveStateIs(stateMachine.Idle.Id), "its bonus ends in its idle state");
                Assert.True(won > 0, "the pointers' prizes are paid");
                Assert.Equal(server.Balance, environment.GameSession.CurrentCoins);
            });
        }

        /// <summary>Machine 162's first wheel's start button, in its slot's bonus holder, once it may be clicked.</summary>
        private static Evtero.Scene.V3.Widgets.ButtonNode Slot162FirstWheelStart(MiniGameHost host, ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment environment)
        {
            Evtero.Scene.V3.Widgets.ButtonNode start = null;
            host.RunUntil(() => (start = ReelsEngine.V2ToV3Migration.GameComponentExtensions.FindById<Evtero.Components.GameComponent>(environment.GameScene, "startBtn1") as Evtero.Scene.V3.Widgets.ButtonNode) is { Disabled: false },
                "its first wheel's start button is in the slot's bonus holder");
            return start;
        }

        /// <summary>
        /// Machine 212's dance board: a spin that shows its chip's icon gives the chip a step; as the reels stop, the board's
        /// popup opens, the dice's throw (the server's) moves the chip onto a bonus point, and the bonus opens in the room the
        /// server names (its pick game's first level), plays to its end through the program's host, and the machine is back in
        /// its idle state.
        /// </summary>
        [Fact]
        public async Task Slot212_dance_board_throw_reaches_its_bonus_which_plays_to_its_end()
        {
            const int machine = 212;
            using var host = RangeHost();
            var files = Slot212BoardFiles();

            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(default, Slot212BonusBoard, files, null), (server, game, bet) =>
            {
                var environment = (ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment;
                using var bonusHost = new BonusHost(host, environment, server);
                var starts = new BonusStarts();
                environment.EventAggregator.AddListener(starts);
                var stateMachine = environment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
                host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);

                // The board's popup shows the dice, whose throw moves the chip (its button is taken once its turn begins).
                var popups = new Popups();
                environment.EventAggregator.AddListener(popups);
                Evtero.Scene.V3.Widgets.ButtonNode dice = null;
                host.RunUntil(() => (dice = popups.OfType<ContainerNode>().LastOrDefault()?.BfSearch<Evtero.Scene.V3.Widgets.ButtonNode>("dice_btn")) != null, "the dance board opens");
                var frames = 0;
                host.RunUntil(() => { if (++frames % 20 == 0 && !dice.Disabled) host.OnGameThread(dice.DoClick); return bonusHost.MiniGame != null; }, "the dice's throw opens the bonus");
                Assert.Equal(39, Assert.Single(starts).StartRound);
                var miniGame = bonusHost.MiniGame;
                ContainerNode Round() => (ContainerNode)((ContainerNode)miniGame.Scene).Children.LastOrDefault();
                host.RunUntil(() => host.Game.HasComponent(miniGame.Scene), "the bonus game is on the game");
                var balance = server.Balance;
                host.Click(Round, "item_0.item_btn");
                host.RunUntil(() => server.Balance > balance, "the first pick is paid");
                balance = server.Balance;
                host.Click(Round, "item_1.item_btn");
                host.RunUntil(() => server.Balance > balance, "the second pick is paid");
                host.Click(Round, "collect");
                host.RunUntil(() => bonusHost.MiniGame == null && stateMachine.ActiveStateIs(stateMachine.Idle.Id), "its bonus ends in its idle state");
                Assert.Equal(server.Balance, environment.GameSession.CurrentCoins);
            });
        }

        /// <summary>
        /// Machine 212 closed (the lobby's back): its dance board's condition, made as it loads on the game's event aggregator,
        /// hears the game's events no more (another 212's feature counts on the closed one's no longer).
        /// </summary>
        [Fact]
        public async Task Slot212_closed_its_dance_boards_condition_hears_the_games_events_no_more()
        {
            const int machine = 212;
            using var host = RangeHost();
            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(default, Slot212BonusBoard, Slot212BoardFiles(), null), (server, game, bet) =>
            {
                var environment = (ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment;
                var handled = environment.ConditionProvider.GetCondition<ZALVETIA.Machines.Shared.Slot.Common.IObservableCondition>(
                    ZALVETIA.Machines.Slot.Slot.Slot212.Slot212Constants.DanceBoardEventsHandledCondition);
                var events = environment.EventAggregator;
                // As the lobby's back closes it: off the plugin screen, then disposed.
                host.OnGameThread(() => host.Game.RemoveChild(game));
                host.OnGameThread(game.Dispose);
                host.OnGameThread(() => events.SendMessage(new ZALVETIA.Machines.Slot.Components.BoardGame.DanceBoardEvents.FeatureTriggered(0)));
                Assert.True(handled.IsSatisfied());
            });
        }

        /// <summary>
        /// Machine 200's board game: a spin that shows its dice on both hotspots (the middle row of reels 1 and 3) opens the board,
        /// whose dice throw (the server's collect) moves the token onto a bonus field; its bonus game (the collect's id) opens
        /// through the program's host, its picks play to its end on the server's prizes, its win is told, and the machine is
        /// back in its idle state.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)] // its first pick an item of extra picks (the stand-in's BonusExtraPickItems, told as PicksRef): nothing paid, its two picks more played
        [InlineData(false, true)] // its second pick its jackpot (the stand-in's BonusCoinTableJackpot, its first item, told as JackpotRef): its board lit, paid a hundred total bets
        public async Task Slot200_board_collect_opens_its_bonus_which_plays_to_its_end(bool extraPicks, bool jackpot = false)
        {
            const int machine = 200;
            using var host = RangeHost();
            // Its board's scenes; its pick game's rounds: fifteen items (each with states to play its idle in), its jackpot board and
            // texts; its win popup.
            var files = Slot200BoardFiles();
            files["bonus/config.xml"] = "<MiniGame name=\"pick\"><Rounds><Round name=\"pick\" scene=\"bonus/pick.object\"><Components><Component type=\"ButtonSet\" sendValue=\"Index\">"
                + "<Template value=\"item_{0}\" count=\"15\"/></Component></Components></Round>"
                + "<Round name=\"win\" type=\"Popup\" scene=\"bonus/win.object\" isFinalRound=\"true\"><Components><Component type=\"ButtonSet\" sendValue=\"FinishGame\">"
                + "<Template value=\"collect\" count=\"1\"/></Component></Components></Round></Rounds></MiniGame>";
            files["bonus/pick.object"] = string.Join("\n", Enumerable.Range(0, 15).Select(item => $"button item_{item} idle_anim"))
                + "\ncontrol jp_board active\ncontrol picks_left_anim active\ncontrol title_txt fade";
            files["bonus/win.object"] = "button collect";
            // Six bonus fields (its bonus game, its constants' 15) ahead of its token. Its pick game: fifteen coin prizes, three picks,
            // over in the state its server names so (Play).
            void Configure(MachineConfiguration c)
            {
                Slot200Board(c, ("BONUS_GAME", ZALVETIA.Machines.Slot.Slot.Slot200.Slot200Constants.BonusGameId));
                c.BonusCoinTable = true;
                c.BonusPrizes = 15;
                c.BonusPicks = 3;
                c.BonusFinishedState = "Play";
                c.BonusExtraPickItems = extraPicks ? 1 : 0;
                c.BonusCoinTableJackpot = jackpot ? 100 : 0;
            }

            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(default, Configure, files, null), (server, game, bet) =>
            {
                var environment = (ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment;
                using var bonusHost = new BonusHost(host, environment, server);
                var starts = new BonusStarts();
                var popups = new Popups();
                var overlays = new Overlays();
                foreach (var listener in new object[] { starts, popups, overlays })
                    environment.EventAggregator.AddListener(listener);
                var stateMachine = environment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
                host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);

                // The board opens as the reels stop, its dice for the token's step; its throw moves the token onto a bonus field.
                Evtero.Scene.V3.Widgets.ButtonNode dice = null;
                host.RunUntil(() => (dice = popups.OfType<ContainerNode>().LastOrDefault()?.BfSearch<Evtero.Scene.V3.Widgets.ButtonNode>("dice_btn")) != null, "the board opens");
                host.OnGameThread(dice.DoClick);
                host.RunUntil(() => bonusHost.MiniGame != null, "the dice's throw opens the bonus");
                Assert.Equal(ZALVETIA.Machines.Slot.Slot.Slot200.Slot200Constants.BonusGameId, Assert.Single(starts).StartRound);
                var miniGame = bonusHost.MiniGame;
                ContainerNode Round() => (ContainerNode)((ContainerNode)miniGame.Scene).Children.LastOrDefault();
                host.RunUntil(() => host.Game.HasComponent(miniGame.Scene), "the bonus game is on the game");
                var balance = server.Balance;
                var balances = new Balances();
                environment.EventAggregator.AddListener(balances);
                // (Its item of extra picks first, its place the server's draw, which its values tell: its picks left shown growing, then four more.)
                var extra = extraPicks ? new GameService(server.Url, () => new HttpClient()).BonusAsync<Slots.Common.API.Model.Machine.BonusLevelResponse>(0, machine,
                    Slots.Common.Plugin.Model.BonusAction.Start).Result.values.IndexOf(-2) : -1;
                if (extraPicks)
                {
                    host.Click(Round, $"item_{extra}");
                    host.RunUntil(() => Round().BfSearch<ControlNode>("picks_left_anim").StateMachine.GetActiveStates().First().Id == "active", "its picks left grow");
                }
                foreach (var item in extraPicks ? Enumerable.Range(0, 15).Where(item => item != extra).Take(4) : new[] { 4, 0, 9 })
                {
                    var paid = server.Balance;
                    host.Click(Round, $"item_{item}");
                    host.RunUntil(() => server.Balance > paid, $"the pick of item {item} is paid");
                    // (its jackpot's board lit, its title faded)
                    if (jackpot && item == 0)
                        host.RunUntil(() => string.Join(",", new[] { "jp_board", "title_txt" }.Select(id => Round().BfSearch<ControlNode>(id).StateMachine.GetActiveStates().First().Id)) == "active,fade", "its jackpot's board lights");
                }
                host.Click(Round, "collect");
                host.RunUntil(() => bonusHost.MiniGame == null && stateMachine.ActiveStateIs(stateMachine.Idle.Id), "its bonus ends in its idle state");
                // Its win told to the slot: the server's three prizes, the session's coins the server's balance; the board's overlay
                // taken away; the bonus started once, nothing logged.
                Assert.Equal(server.Balance - balance, Assert.Single(balances).Count);
                Assert.Equal(server.Balance, environment.GameSession.CurrentCoins);
                Assert.Equal(1, overlays.Disposed);
                Assert.Single(starts);
                Assert.Empty(host.LoggedErrors);
            });
        }

        /// <summary>
        /// Machine 200's board game's free spins: the dice's throw moves the token onto a free spins field, whose free spins (the
        /// collect's count) start, are played, each free, and end, the machine back in its idle state, every spin's win paid.
        /// </summary>
        [Fact]
        public async Task Slot200_board_collect_of_free_spins_plays_them_to_their_end()
        {
            const int machine = 200;
            using var host = RangeHost();
            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(default, c => Slot200Board(c, ("FREE_SPINS", 2)), Slot200BoardFiles(), null), (server, game, bet) =>
            {
                var environment = (ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment;
                var popups = new Popups();
                var freeSpins = new FreeSpinsPopups();
                foreach (var listener in new object[] { popups, freeSpins, new Overlays() })
                    environment.EventAggregator.AddListener(listener);
                var stateMachine = environment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
                var wins = new List<long>();
                stateMachine.MakeRequest.ParamedEntered += (answer, _) => wins.Add(answer.WinAmount);
                host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);

                Evtero.Scene.V3.Widgets.ButtonNode dice = null;
                host.RunUntil(() => (dice = popups.OfType<ContainerNode>().LastOrDefault()?.BfSearch<Evtero.Scene.V3.Widgets.ButtonNode>("dice_btn")) != null, "the board opens");
                // (Its free spins show no dice, which would open the board again: reels 1 and 3 the first one's strip.)
                var configuration = server.Configuration(machine);
                configuration.Reels[1] = configuration.Reels[3] = configuration.Reels[0];
                host.OnGameThread(dice.DoClick);
                // Their start, held by its popup, which the player closes once it shows (the machine back from its spin's stop
                // in its idle state), their two spins and their end.
                host.RunUntil(() => freeSpins.Start != null && stateMachine.ActiveStateIs(stateMachine.Idle.Id), "the free spins start");
                host.OnGameThread(freeSpins.Start.Release);
                host.RunUntil(() => freeSpins.End != null, "the free spins end");
                host.OnGameThread(freeSpins.End.Awaiter.Release);
                host.RunUntil(() => stateMachine.ActiveStateIs(stateMachine.Idle.Id), "its free spins end in its idle state");
                Assert.Equal(3, wins.Count);
                Assert.Equal(GameServer.StartingBalance - bet + wins.Sum(), server.Balance);
            });
        }

        /// <summary>
        /// Machine 200's board game's free spins: once the board closes on its free spins field, its button stays locked as
        /// the free spins start and while they play (the board not to be opened in them), as its lock rules keep it in free spins.
        /// </summary>
        [Fact]
        public async Task Slot200_board_collect_of_free_spins_keeps_the_board_button_locked_through_them()
        {
            const int machine = 200;
            using var host = RangeHost();
            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(default, c => Slot200Board(c, ("FREE_SPINS", 2)), Slot200BoardFiles(), null), (server, game, bet) =>
            {
                var environment = (ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment;
                var popups = new Popups();
                var freeSpins = new FreeSpinsPopups();
                foreach (var listener in new object[] { popups, freeSpins, new Overlays() })
                    environment.EventAggregator.AddListener(listener);
                var stateMachine = environment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
                var button = ReelsEngine.V2ToV3Migration.GameComponentExtensions.FindById<Evtero.Components.GameComponent>(environment.SlotScene, "board_btn");
                var touchable = new List<bool>();
                stateMachine.MakeRequest.ParamedEntered += (_, _) => touchable.Add(ReelsEngine.V2ToV3Migration.GameComponentExtensions.GetIsTouchable(button));
                host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);

                Evtero.Scene.V3.Widgets.ButtonNode dice = null;
                host.RunUntil(() => (dice = popups.OfType<ContainerNode>().LastOrDefault()?.BfSearch<Evtero.Scene.V3.Widgets.ButtonNode>("dice_btn")) != null, "the board opens");
                // (Its free spins show no dice, which would open the board again: reels 1 and 3 the first one's strip.)
                var configuration = server.Configuration(machine);
                configuration.Reels[1] = configuration.Reels[3] = configuration.Reels[0];
                host.OnGameThread(dice.DoClick);
                host.RunUntil(() => freeSpins.Start != null && stateMachine.ActiveStateIs(stateMachine.Idle.Id), "the free spins start");
                Assert.False(ReelsEngine.V2ToV3Migration.GameComponentExtensions.GetIsTouchable(button), "the board's button is locked as its free spins start");
                host.OnGameThread(freeSpins.Start.Release);
                host.RunUntil(() => freeSpins.End != null, "the free spins end");
                host.OnGameThread(freeSpins.End.Awaiter.Release);
                host.RunUntil(() => stateMachine.ActiveStateIs(stateMachine.Idle.Id), "its free spins end in its idle state");
                // (As each free spin is asked: locked.)
                Assert.Equal(new[] { false, false }, touchable.Skip(1));
            });
        }

        /// <summary>
        /// Machine 200's board game's coins and quest fields: the dice's throw moves the token onto the field, whose win popup
        /// (the coins', or the quest's with its monster) shows what the server's collect paid (a quest's: its balance, which its
        /// tasks the spins finished filled, times the total bet); once the player closes it the win is told to the footer and
        /// paid into the balance, which stands as the server's.
        /// </summary>
        [Theory]
        [InlineData("COINS_MULTIPLIER", 3)]
        [InlineData("QUEST", 0)]
        public async Task Slot200_board_collect_of_coins_or_a_quest_pays_its_popups_win_into_the_balance(string type, double value)
        {
            const int machine = 200;
            using var host = RangeHost();
            // Its win popups (their coins' text and close button; the quest's monster, its states invented) and its quests' panels'
            // states (the task each shows, its win, the reel highlighted: invented).
            var files = Slot200BoardFiles();
            files["slot/popups/monopoly/popup_coins.object"] = "text coins_text\nbutton close_btn";
            files["slot/popups/monopoly/popup_quest.object"] = "text coins_text\nbutton close_btn\ncontrol monster monster_0 monster_1 monster_2";
            files["slot/scene.object"] = OwnFiles[machine]["slot/scene.object"].Replace("control quest_info", "control quest_info " + string.Join(" ",
                Enumerable.Range(1, 3).SelectMany(task => new[] { $"quest_{task}", $"quest_{task}_win" }))).Replace("control all_highs_reel", "control all_highs_reel reel_0");
            // Its three quests (its monsters, 3, 4 and 5), each to show all of them on one reel, as its first reel, their strip, does.
            void Configure(MachineConfiguration c)
            {
                Slot200Board(c, (type, value));
                c.QuestIcons = new List<int> { 3, 4, 5 };
                c.QuestTask = 3;
                c.Reels[0] = new List<int> { 3, 4, 5 };
            }

            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(default, Configure, files, null), (server, game, bet) =>
            {
                var environment = (ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment;
                var popups = new Popups();
                var overlays = new Overlays();
                foreach (var listener in new object[] { popups, overlays })
                    environment.EventAggregator.AddListener(listener);
                var stateMachine = environment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
                host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);

                ContainerNode board = null;
                host.RunUntil(() => (board = popups.OfType<ContainerNode>().LastOrDefault()) != null, "the board opens");
                // The first quest's panel shows its balance, its task done on the spin, as its main prize.
                var panel = ReelsEngine.V2ToV3Migration.GameComponentExtensions.FindById<Evtero.Scene.V3.ContainerNode>(environment.SlotScene, "progressive_prize_0");
                host.RunUntil(() => (5 * bet).ToString("N0") == panel.BfSearch<Evtero.Scene.V3.BitmapTextNode>("prize_pool").TextRenderer.Text, "the quest's panel shows its balance");
                var balance = server.Balance;
                host.OnGameThread(board.BfSearch<Evtero.Scene.V3.Widgets.ButtonNode>("dice_btn").DoClick);
                // The field's popup over the board (its close button the board's second), showing the collect's win.
                Evtero.Scene.V3.Widgets.ButtonNode close = null;
                host.RunUntil(() => (close = board.FindByType<Evtero.Scene.V3.Widgets.ButtonNode>().Where(button => button.Id == "close_btn").Skip(1).FirstOrDefault()) != null,
                    "the field's win popup shows");
                var won = server.Balance - balance;
                Assert.True(won > 0, "the field pays nothing");
                Assert.Equal(won.ToString("N0"), board.FindByType<Evtero.Scene.V3.BitmapTextNode>().Last(text => text.Id == "coins_text").TextRenderer.Text);
                host.OnGameThread(close.DoClick);
                host.RunUntil(() => overlays.Disposed == 1 && won.ToString("N0") == game.FooterComponent.Footer.SlotFooter.WinText.TextRenderer.Text
                    && stateMachine.ActiveStateIs(stateMachine.Idle.Id), "the board closes and its win is told");
                Assert.Equal(server.Balance, environment.GameSession.CurrentCoins);
            });
        }

        /// <summary>
        /// Machine 200's quest whose task is its monster on a hotspot (the first quest's, 3, on reels 1 and 3, where its hotspots
        /// stand): the monster lands on both hotspots, which light up and play its win, the quest's panel plays its task's win
        /// and shows its balance as its main prize, its next task (the wild on a hotspot) set, and the machine is back in idle.
        /// </summary>
        [Fact]
        public async Task Slot200_quest_of_its_monster_on_a_hotspot_lights_both_hotspots_and_fills_its_balance()
        {
            const int machine = 200;
            using var host = RangeHost();
            // Its monster's landing sound, its icon's (drawable 4) win animation, which its hotspots time, and its quests' panels'
            // states (the task each shows and its win: invented).
            var files = Slot200BoardFiles();
            files["slot/sounds.object"] += "\nsound icon_landing_3_sound";
            files["slot/icons.object"] = string.Join("\n", Enumerable.Range(1, 20).Select(icon => $"node icon_{icon}\ncontrol icon_{icon}_anim win" + (icon == 4 ? " anim" : "")));
            files["slot/scene.object"] = OwnFiles[machine]["slot/scene.object"].Replace("control quest_info", "control quest_info " + string.Join(" ",
                Enumerable.Range(1, 3).SelectMany(task => new[] { $"quest_{task}", $"quest_{task}_win" })));
            void Configure(MachineConfiguration c)
            {
                c.QuestIcons = new List<int> { 3, 4, 5 };
                c.QuestTask = 1;
                c.BoardDiceCells = new List<(int, int)> { (1, 1), (3, 1) };
                c.Reels[1] = c.Reels[3] = Enumerable.Repeat(3, c.Rows).ToList();
                // A bonus icon, 1, on reels 0 and 2 and none on 4: reel 3 anticipates the bonus, speeding up before it stops.
                c.Reels[0] = c.Reels[2] = new List<int> { 1, 6, 7 };
                c.Reels[4] = c.Reels[4].Where(icon => icon != 1).ToList();
            }

            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(default, Configure, files, null), (server, game, bet) =>
            {
                var environment = (ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment;
                var stateMachine = environment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
                var spins = 0;
                stateMachine.MakeRequest.ParamedEntered += (_, _) => spins++;
                string State(string id) => ReelsEngine.V2ToV3Migration.GameComponentExtensions.FindById<ControlNode>(environment.SlotScene, id).StateMachine.GetActiveStates().FirstOrDefault()?.Id;
                var panel = ReelsEngine.V2ToV3Migration.GameComponentExtensions.FindById<ContainerNode>(environment.SlotScene, "progressive_prize_0");
                host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
                host.RunUntil(() => spins == 1 && stateMachine.ActiveStateIs(stateMachine.Idle.Id) && (5 * bet).ToString("N0") == panel.BfSearch<BitmapTextNode>("prize_pool").TextRenderer.Text
                    && new[] { State("hotspot_left"), State("hotspot_right") }.All(state => state is "landing" or "loop"),
                    "the quest's panel shows its balance, both hotspots lit and the machine is idle");
                Assert.Equal("quest_2", panel.BfSearch<ControlNode>("quest_info").StateMachine.GetActiveStates().First().Id);
                Assert.Equal(server.Balance, environment.GameSession.CurrentCoins);
            });
        }

        /// <summary>
        /// Machine 200's board opened by its button between spins with no step to play: the game's state asked again, the board
        /// shows with its dice off, and the player closes it: its overlay taken away, the slot's scene back on and the button
        /// touchable again, nothing paid, the machine in its idle state.
        /// </summary>
        [Fact]
        public async Task Slot200_board_opened_with_no_step_shows_and_closes()
        {
            const int machine = 200;
            using var host = RangeHost();
            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(default, _ => { }, Slot200BoardFiles(), null), (server, game, bet) =>
            {
                var environment = (ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment;
                var popups = new Popups();
                var overlays = new Overlays();
                foreach (var listener in new object[] { popups, overlays })
                    environment.EventAggregator.AddListener(listener);
                var stateMachine = environment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
                var button = ReelsEngine.V2ToV3Migration.GameComponentExtensions.FindById<Evtero.Scene.V3.Widgets.ButtonNode>(environment.SlotScene, "board_btn");
                host.OnGameThread(button.DoClick);

                ContainerNode board = null;
                host.RunUntil(() => (board = popups.OfType<ContainerNode>().LastOrDefault()) != null, "the board opens");
                Assert.False(environment.GameScene.Active);
                Assert.Equal("empty", board.BfSearch<Evtero.Scene.V3.Widgets.ButtonNode>("dice_btn").StateMachine.GetActiveStates().First().Id);
                host.Click(() => board, "close_btn");
                host.RunUntil(() => overlays.Disposed == 1 && environment.GameScene.Active, "the board closes");
                Assert.False(button.Disabled);
                Assert.Equal(GameServer.StartingBalance, server.Balance);
                Assert.True(stateMachine.ActiveStateIs(stateMachine.Idle.Id));
            });
        }

        /// <summary>
        /// Machine 200's board with a step left when the player comes back (the dice's spin played before the player left): the
        /// board opens as the machine starts, with nothing asked first, its throw moves the token onto a coins field, whose popup
        /// the player closes, and its win is paid into the balance, which stands as the server's.
        /// </summary>
        [Fact]
        public async Task Slot200_board_with_a_step_left_opens_as_the_machine_starts_and_pays_its_throw()
        {
            const int machine = 200;
            using var host = RangeHost();
            var files = Slot200BoardFiles();
            files["slot/popups/monopoly/popup_coins.object"] = "text coins_text\nbutton close_btn";
            Task Played(GameServer server) => PlayedSpinsAsync(server, machine, Slots.Common.Network.ApiRequests.ApiRequest.Cheat.None);
            // (No overlay is asked for: the board opens directly.)
            var overlays = new Overlays();
            void Starting(GraphicsSlotGame<ReelsEngine.BaseGame.BaseReelsGame> game) => ((ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment).EventAggregator.AddListener(overlays);
            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(default, c => Slot200Board(c, ("COINS_MULTIPLIER", 3)), files, null, Played, Starting), (server, game, bet) =>
            {
                var environment = (ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment;
                ContainerNode board = null;
                host.RunUntil(() => (board = host.Game.Children.OfType<Evtero.Scene.V2ToV3Migration.SceneObject2Node>().Select(popup => popup.Node).OfType<ContainerNode>()
                    .SingleOrDefault(popup => popup.BfSearch<Evtero.Scene.V3.Widgets.ButtonNode>("dice_btn") != null)) != null, "the board opens");
                var balance = server.Balance;
                host.OnGameThread(board.BfSearch<Evtero.Scene.V3.Widgets.ButtonNode>("dice_btn").DoClick);
                Evtero.Scene.V3.Widgets.ButtonNode close = null;
                host.RunUntil(() => (close = board.FindByType<Evtero.Scene.V3.Widgets.ButtonNode>().Where(button => button.Id == "close_btn").Skip(1).FirstOrDefault()) != null,
                    "the field's win popup shows");
                var won = server.Balance - balance;
                Assert.True(won > 0, "the field pays nothing");
                host.OnGameThread(close.DoClick);
                host.RunUntil(() => won.ToString("N0") == game.FooterComponent.Footer.SlotFooter.WinText.TextRenderer.Text
                    && !host.Game.Children.OfType<Evtero.Scene.V2ToV3Migration.SceneObject2Node>().Any(popup => popup.Node == board), "the board closes and its win is told");
                Assert.Equal(server.Balance, environment.GameSession.CurrentCoins);
                Assert.Equal(0, overlays.Disposed);
            });
        }

        /// <summary>Machine 200's board game's scenes: the dice's landing sounds on the hotspots and its animation, which they time (the
        /// icon model's 13th from 0, icon_14); the board's popup: its sixteen fields (each its prize's text, its win and win animation),
        /// the token and its moves, the dice and its faces, its buttons.</summary>
        private static Dictionary<string, string> Slot200BoardFiles() => new Dictionary<string, string>
        {
            ["slot/sounds.object"] = OwnFiles[200]["slot/sounds.object"] + "\nsound icon_landing_13_sound\nsound icon_13_sound",
            ["slot/icons.object"] = string.Join("\n", Enumerable.Range(1, 20).Select(icon => $"node icon_{icon}\ncontrol icon_{icon}_anim win" + (icon == 14 ? " anim" : ""))),
            ["slot/popups/monopoly/scene.object"] = "control darkening off\nbutton close_btn dis\nbutton dice_btn empty dis\ncontrol dice_roll roll\n"
                + "control dice " + string.Join(" ", Enumerable.Range(1, 6).Select(face => $"dice_{face}")) + " @dice_roll\ncontrol cursor move win\n"
                + "control cursor_movement " + string.Join(" ", Enumerable.Range(0, 16).Select(field => $"move_{field}")) + "\nnode win_anims\nnode game_field\n"
                + string.Join("\n", Enumerable.Range(0, 16).Select(field => $"control win_{field} anim @win_anims\ncontrol field_{field} win @game_field\ntext prize_pool @field_{field}")),
        };

        /// <summary>Machine 200's board in the test (invented): its dice (13) fill reels 1 and 3, the field its token starts on pays
        /// coins and the six that its dice reach give this prize.</summary>
        private static void Slot200Board(MachineConfiguration c, (string Type, double Value) prize)
        {
            c.Board = Enumerable.Range(0, 16).Select(field => field is > 0 and <= 6 ? prize : ("COINS_MULTIPLIER", 2.0)).ToList();
            c.BoardDiceIcon = 13;
            c.BoardDiceCells = new List<(int, int)> { (1, 1), (3, 1) };
            c.Reels[1] = c.Reels[3] = Enumerable.Repeat(13, c.Rows).ToList();
        }

        private sealed class Overlays : IListener<ZALVETIA.Machines.Slot.Events.ShowGlobalOverlayEvent>
        {
            public int Disposed;

            /// <summary>Gives the overlay as the program's host of the machines would (its loading overlay).</summary>
            public void Handle(ZALVETIA.Machines.Slot.Events.ShowGlobalOverlayEvent message) => message.Overlay = new Overlay(this);

            private sealed class Overlay(Overlays overlays) : IDisposable
            {
                public void Dispose() => overlays.Disposed++;
            }
        }

        private sealed class Balances : List<ZALVETIA.Machines.Slot.Events.SlotEvents.UpdateUserBalance>, IListener<ZALVETIA.Machines.Slot.Events.SlotEvents.UpdateUserBalance>
        {
            public void Handle(ZALVETIA.Machines.Slot.Events.SlotEvents.UpdateUserBalance message) => Add(message);
        }

        /// <summary>
        /// Machine 197's wheel feature's mystery prize: a spin that wins a place of its wheel (the server's wheel icon on the
        /// reel under it) whose prize is a mystery plays its scoop and prize on the reel, its mystery mini game plays by itself
        /// and reveals the prize (coins), whose popup shows them; paid beside the spin's win, the machine is back in idle.
        /// </summary>
        [Fact]
        public async Task Slot197_wheel_mystery_prize_plays_its_mini_game_and_pays_the_revealed_coins()
        {
            const int machine = 197;
            using var host = RangeHost();
            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(default, c => Slot197Wheel(c, ("Coins", 5, true)), Slot197WheelFiles(), null), (server, game, bet) =>
            {
                var environment = (ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment;
                var games = new MysteryGames();
                environment.EventAggregator.AddListener(games);
                var stateMachine = environment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
                host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);

                // The revealed coins' popup shows once the mini game has shown its prize and ended; its back button closes it.
                Action back = null;
                host.RunUntil(() => (back = FindButton(host.Game, "back_button")) != null, "the revealed coins' popup shows");
                Assert.Equal(new[] { "received", "showed 1", "ended" }, games);
                host.OnGameThread(back);
                var result = game.ResponseWrapper.SpinResult;
                var coins = 5 * bet;
                host.RunUntil(() => stateMachine.ActiveStateIs(stateMachine.Idle.Id) && (result.winAmount + coins).ToString("N0") == game.FooterComponent.Footer.SlotFooter.WinText.TextRenderer.Text,
                    "its footer shows the spin's win and the coins in its idle state");
                Assert.Equal(GameServer.StartingBalance - bet + result.winAmount + coins, server.Balance);
            });
        }

        /// <summary>What 197's mystery mini game tells: its start, each prize shown (the wheel's place) and its end.</summary>
        private sealed class MysteryGames : List<string>, IListener<ZALVETIA.Machines.Slot.Slot.Slot197.Slot197Events.MysteryMiniGameReceived>,
            IListener<ZALVETIA.Machines.Slot.Slot.Slot197.Slot197Events.MysteryMiniGamePrizeShowed>, IListener<ZALVETIA.Machines.Slot.Slot.Slot197.Slot197Events.MysteryMiniGameEnded>
        {
            public void Handle(ZALVETIA.Machines.Slot.Slot.Slot197.Slot197Events.MysteryMiniGameReceived message) => Add("received");

            public void Handle(ZALVETIA.Machines.Slot.Slot.Slot197.Slot197Events.MysteryMiniGamePrizeShowed message) => Add("showed " + message.Index);

            public void Handle(ZALVETIA.Machines.Slot.Slot.Slot197.Slot197Events.MysteryMiniGameEnded message) => Add("ended");
        }

        /// <summary>
        /// Machine 197's wheel feature's free spins: a spin that wins a place of its wheel whose prize is free spins (the server's
        /// count, the spins asked next) plays the scoop and prize on the reel (a mystery's mini game revealing them first), their
        /// start, held by its popup, each free spin and their end, and the machine is back in idle, every spin's win paid.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task Slot197_wheel_free_spins_prize_plays_them_to_their_end(bool mystery)
        {
            const int machine = 197;
            using var host = RangeHost();
            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(default, c => Slot197Wheel(c, ("FreeSpins", 2, mystery)), Slot197WheelFiles(), null), (server, game, bet) =>
            {
                var environment = (ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment;
                var freeSpins = new FreeSpinsPopups();
                var games = new MysteryGames();
                environment.EventAggregator.AddListener(freeSpins);
                environment.EventAggregator.AddListener(games);
                var stateMachine = environment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
                var wins = new List<long>();
                stateMachine.MakeRequest.ParamedEntered += (answer, _) => wins.Add(answer.WinAmount);
                host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);

                host.RunUntil(() => freeSpins.Start != null, "the wheel's free spins start");
                Assert.Equal(mystery ? new[] { "received", "showed 1", "ended" } : new string[0], games);
                host.OnGameThread(freeSpins.Start.Release);
                host.RunUntil(() => freeSpins.End != null, "the wheel's free spins end");
                Assert.Equal(wins.Skip(1).Sum(), freeSpins.End.WinAmount);
                host.OnGameThread(freeSpins.End.Awaiter.Release);
                host.RunUntil(() => stateMachine.ActiveStateIs(stateMachine.Idle.Id), "its free spins end in its idle state");
                Assert.Equal(3, wins.Count);
                Assert.Equal(GameServer.StartingBalance - bet + wins.Sum(), server.Balance);
            });
        }

        /// <summary>
        /// Machine 197's wheel feature's jackpot: a spin that wins a place of its wheel whose prize is a jackpot (its value the
        /// minor's, 25) plays the scoop and prize on the reel (a mystery's mini game revealing it first), the jackpot panel's minor,
        /// whose popup shows it; paid and told on the footer, the machine is back in idle.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task Slot197_wheel_jackpot_prize_shows_the_panels_jackpot_and_pays_it(bool mystery)
        {
            const int machine = 197;
            using var host = RangeHost();
            // Its three jackpots' progressives, ids 0 to 2, their multipliers the wheel's jackpot values (their icon on no strip).
            void Configure(MachineConfiguration c)
            {
                Slot197Wheel(c, ("Jackpot", 25, mystery));
                // (No line wins: its first reel all ice cream, which pays nothing; the footer tells the jackpot.)
                c.Reels[0] = Enumerable.Repeat(15, c.Rows).ToList();
                c.ProgressiveIds = new List<int> { 0, 1, 2 };
                c.ProgressiveIcons = new List<int> { 20 };
                c.ProgressiveMultipliers = new Dictionary<int, double> { [0] = 25, [1] = 50, [2] = 250 };
            }

            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(default, Configure, Slot197WheelFiles(), null), (server, game, bet) =>
            {
                var stateMachine = game.ReelsGame.GameEnvironment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
                var games = new MysteryGames();
                ((ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment).EventAggregator.AddListener(games);
                host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);

                Action back = null;
                host.RunUntil(() => (back = FindButton(host.Game, "back_button")) != null, "the jackpot's popup shows");
                // (A mystery's mini game holds its end until the jackpot's popup closes.)
                Assert.Equal(mystery ? new[] { "received", "showed 1" } : new string[0], games);
                host.OnGameThread(back);
                var jackpot = 25 * bet;
                host.RunUntil(() => stateMachine.ActiveStateIs(stateMachine.Idle.Id), "the machine is idle once its jackpot is shown");
                Assert.Equal(0, game.ResponseWrapper.SpinResult.winAmount);
                Assert.Equal(GameServer.StartingBalance - bet + jackpot, server.Balance);
                Assert.Equal(jackpot.ToString("N0"), game.FooterComponent.Footer.SlotFooter.WinText.TextRenderer.Text);
                Assert.Equal(mystery ? new[] { "received", "showed 1", "ended" } : new string[0], games);
            });
        }

        /// <summary>
        /// Machine 197's falling ice creams: two that the answer tells falling down its third reel (its dynamic icons, rows 0
        /// and 1), with no sticky cell below them (its ice creams, sticky, stand on its first reel, whose wheel's coins the spin
        /// wins), both land on the reel's last row; the coins' popup shows and the machine is back in idle.
        /// </summary>
        [Fact]
        public async Task Slot197_two_ice_creams_falling_down_one_reel_land_on_its_last_row()
        {
            const int machine = 197;
            using var host = RangeHost();
            var reels = 0;
            var rows = 0;
            void Configure(MachineConfiguration c)
            {
                Slot197Wheel(c, ("Coins", 5, false));
                (c.StickyWildIcon, c.StickyWildsInPaidSpins) = (15, true);
                (reels, rows) = (c.Reels.Count, c.Rows);
                c.Features["DYNAMIC_ICONS"] = new List<object> { new { position = 2, value = 14 }, new { position = reels + 2, value = 14 } };
            }

            // (its falling ice creams' objects)
            var files = Slot197WheelFiles();
            files["slot/scene.object"] += "\ncontrol fallen_0 anim @ice_cream_holder\ncontrol fallen_1 anim @ice_cream_holder";
            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(default, Configure, files, null), (server, game, bet) =>
            {
                var environment = (ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment;
                var fallen = new FallenIcons();
                environment.EventAggregator.AddListener(fallen);
                var stateMachine = environment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
                host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);

                Action back = null;
                host.RunUntil(() => (back = FindButton(host.Game, "back_button")) != null || host.LoggedErrors.Count > 0, "the coins' popup shows");
                Assert.True(host.LoggedErrors.Count == 0, string.Join("\n", host.LoggedErrors));
                Assert.Equal(new[] { (2, (rows - 1) * reels + 2), (reels + 2, (rows - 1) * reels + 2) },
                    Assert.Single(fallen).Select(icon => (icon.PostionFrom, icon.PostionTo)));
                host.OnGameThread(back);
                host.RunUntil(() => stateMachine.ActiveStateIs(stateMachine.Idle.Id), "the machine is back in idle");
            });
        }

        /// <summary>What 197's falling ice creams tell: each answer's, from and to their cells.</summary>
        private sealed class FallenIcons : List<IList<ZALVETIA.Machines.Slot.Slot.Slot197.Scoops.Slot197FallenIcon>>, IListener<ZALVETIA.Machines.Slot.Slot.Slot197.Slot197Events.IconsReplaced>
        {
            public void Handle(ZALVETIA.Machines.Slot.Slot.Slot197.Slot197Events.IconsReplaced message) => Add(message.Icons);
        }

        /// <summary>
        /// A machine's free spins selector: a cheat's scatters open its choice of free spins (the server's, told as a mini game's
        /// scatter), the player's pick reveals each choice's free spins, the picked ones start (174's held by their popup), play
        /// with no input and end, and the machine is back in idle, every spin's win paid; a second scatter's choice plays the same.
        /// </summary>
        [Theory]
        [InlineData(174)]
        [InlineData(83)] // its magician's pick of two (no start button: the pick hands the choice on), which its girl plays
        [InlineData(92)] // (older scenes) its pick shows each choice's free spins
        [InlineData(93)] // its pick of four, the others dimmed, on its free-fall reels
        [InlineData(151)] // (older scenes) its pick of seven
        [InlineData(97)] // (older scenes) its pick of three in its game's scene, each revealing its free spins' mode
        public async Task A_free_spins_selector_plays_the_picked_free_spins_to_their_end_each_time(int machine)
        {
            static string State(Evtero.Scene.V2.SceneObject node) => node.StateMachine?.GetActiveStates().FirstOrDefault()?.Id;
            using var host = RangeHost();
            // Its popup's choices (each its free spins' text), each picked plays "win", the others "dim" (92's by the choice's id);
            // 83's girl plays the picked button, 92's instruction the pick, 151's boost opens.
            var items = machine switch { 83 => 2, 93 => 4, 151 => 7, _ => 3 };
            var scene = string.Join("\n", Enumerable.Range(0, items).Select(item => $"button item_{item} win dim up win_0 win_1 win_2 dim_0 dim_1 dim_2\n"
                + $"text freespin_text @item_{item}\ntext result @item_{item}"));
            var files = new Dictionary<string, string>
            {
                ["slot/popups/scatter/scene.object"] = scene + "\ncontrol girl item_0 item_1\ncontrol instruction anim\ncontrol boostOpen default show",
            };
            // (97's progress panel, which its free spins' end shows again.)
            if (machine == 97)
                files["slot/scene.object"] = OwnFiles[97]["slot/scene.object"] + "\ncontrol progress_bar_holder show lock hide";
            // Three scatters open the choice, which gives no free spins of its own: its choices 2, 3 or 4 free spins. No scatters
            // on the strips: the cheat's alone (three drawn in a free spin would open the choice again, which this picks once a round).
            void Configure(MachineConfiguration c)
            {
                c.MiniGameId = 1;
                c.ScattersForFreeSpins = 3;
                c.FreeSpinsWon = 0;
                c.ScatterChoices = new List<int[]> { new[] { 2, 1 }, new[] { 3, 1 }, new[] { 4, 1 } };
                // (83's magician, 3, on its middle reel clones a win's icons in a re-spin of its own, which takes one of the round's free spins,
                // as its show counts it: 4 in its place on the strips.)
                c.Reels = c.Reels.Select(strip => strip.Where(icon => icon != c.ScatterIcon).Select(icon => machine == 83 && icon == 3 ? 4 : icon).ToList()).ToList();
            }

            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(default, Configure, files, null), (server, game, bet) =>
            {
                var environment = (ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment;
                var stateMachine = environment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
                var wins = new List<long>();
                stateMachine.MakeRequest.ParamedEntered += (answer, _) => wins.Add(answer.WinAmount);
                // (93's free spin after a winning one is asked through its free-fall state machine's respin request.)
                if (stateMachine is ZALVETIA.Machines.Slot.SlotCommon.Slot57.FreeFallGameStateMachine<SpinResponse> freeFall)
                    freeFall.Respin.ParamedEntered += (answer, _) => wins.Add(answer.WinAmount);
                foreach (var round in new[] { "first", "second" })
                {
                    var freeSpins = new FreeSpinsPopups();
                    environment.EventAggregator.AddListener(freeSpins);
                    environment.CheatArea.LastCheat = Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Scatter;
                    host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
                    Action pick = null;
                    // (97's items, each its button, cycle once shown.)
                    var items = machine == 97 ? ReelsEngine.V2ToV3Migration.GameComponentExtensions.FindById<Evtero.Scene.V2.SceneObject>(environment.GameScene, "fs_minigame")
                        .Children.OfType<Evtero.Scene.V2.SceneObject>().ToList() : null;
                    host.RunUntil(() => items != null ? State(items[1]) == "cycle" && (pick = items[1].FindById<Evtero.Scene.V2.Widgets.Button>("pick_bonus").DoClick) != null
                        : (pick = FindButton(host.Game, "item_1")) != null, $"the {round} choice shows");
                    host.OnGameThread(pick);
                    if (items != null)
                    {
                        // The picked pumpkin wins, revealing its free spins' mode (the server's choice's id, 1: the sticky pumpkins), the others dim.
                        host.RunUntil(() => State(items[1]) == "win" && State(items[1].FindById<Evtero.Scene.V2.SceneObject>("labels")) == "sticky_pumpkin"
                            && State(items[0]) == "dim", $"the {round} pick shows its result");
                    }
                    if (machine == 174)
                    {
                        // (174's own selector holds the picked free spins by their start popup; the others begin them at once.)
                        host.RunUntil(() => freeSpins.Start != null, $"the {round} picked free spins start");
                        host.OnGameThread(freeSpins.Start.Release);
                    }
                    host.RunUntil(() => freeSpins.End != null, $"the {round} free spins end");
                    host.OnGameThread(freeSpins.End.Awaiter.Release);
                    host.RunUntil(() => stateMachine.ActiveStateIs(stateMachine.Idle.Id), $"the {round} free spins end in its idle state");
                    environment.EventAggregator.RemoveListener(freeSpins);
                }

                // Each time the scatter's spin and the three free spins of the second choice.
                Assert.Equal(8, wins.Count);
                Assert.Equal(GameServer.StartingBalance - 2 * bet + wins.Sum(), server.Balance);
                Assert.Equal(server.Balance, environment.GameSession.CurrentCoins);
            });
        }

        /// <summary>
        /// Machine 83's scatter spin that also wins on lines of its wild (2): the scatter's win plays the machine's action plan, as
        /// its regular spin's lines do: each winning wild plays its animation over the reels before its choice of free spins opens;
        /// the picked free spins play to their end and idle.
        /// </summary>
        [Fact]
        public async Task Slot83_scatter_spin_winning_on_its_wild_plays_the_wilds_animation_before_its_choice()
        {
            using var host = RangeHost();
            var wilds = new List<string>();
            var files = new Dictionary<string, string>
            {
                ["slot/scene.object"] = OwnFiles[83]["slot/scene.object"] + "\ncontrol anim_icons_holder",
                ["slot/popups/scatter/scene.object"] = string.Join("\n", Enumerable.Range(0, 2).Select(item => $"button item_{item} win dim\ntext freespin_text @item_{item}"))
                    + "\ncontrol girl item_0 item_1",
            };
            // Every cell its wild but the cheat's scatters (row 0 of reels 0 to 2): its rows 1 and 2 win on five wilds.
            void Configure(MachineConfiguration c)
            {
                (c.MiniGameId, c.ScattersForFreeSpins, c.FreeSpinsWon) = (1, 3, 0);
                c.ScatterChoices = new List<int[]> { new[] { 1, 1 }, new[] { 2, 1 } };
                c.Reels = c.Reels.Select(strip => strip.Select(_ => 2).ToList()).ToList();
            }

            await StartAndSpinAsync(host, 83, Builders[83], new Feature(default, Configure, files, null), (server, game, bet) =>
            {
                var environment = (ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment;
                var stateMachine = environment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
                // (The wild's animation, icon_3 of a reel's wild object, put in the holder as it first plays.)
                ReelsEngine.V2ToV3Migration.GameComponentExtensions.BfSearch<ControlNode>(environment.SlotScene, "anim_icons_holder").ComponentAdded += wild =>
                    ((ControlNode)ReelsEngine.V2ToV3Migration.GameComponentExtensions.FindById<Evtero.Components.GameComponent>(wild, "icon_3")).StateMachine.EventPosted += e => wilds.Add(((Evtero.Events.ParamEvent<string>)e).Param);
                var freeSpins = new FreeSpinsPopups();
                environment.EventAggregator.AddListener(freeSpins);
                environment.CheatArea.LastCheat = Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Scatter;
                host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
                Action pick = null;
                host.RunUntil(() => (pick = FindButton(host.Game, "item_1")) != null, "the choice shows");
                Assert.Contains(wilds, state => state.StartsWith("wild"));
                host.OnGameThread(pick);
                host.RunUntil(() => freeSpins.End != null, "the free spins end");
                host.OnGameThread(freeSpins.End.Awaiter.Release);
                host.RunUntil(() => stateMachine.ActiveStateIs(stateMachine.Idle.Id), "the free spins end in its idle state");
            });
        }

        /// <summary>Machine 197's mini game's items' states: each prize kind's shown, last and won.</summary>
        private static readonly string Slot197MiniGameStates = string.Join(" ", new[] { "coins", "freespins", "minor", "major", "grand" }
            .SelectMany(kind => new[] { kind + "_static", kind + "_last", kind + "_win" }));

        /// <summary>Machine 197's wheel in a test: its prizes all this one; its first reel shows the wheel's icon (its ice cream, 15) on one row.</summary>
        private static void Slot197Wheel(MachineConfiguration c, (string Type, double Value, bool Mystery) prize)
        {
            c.WheelPrizes.Clear();
            c.WheelPrizes.Add(prize);
            c.WheelIcon = 15;
            c.Reels[0] = new[] { 15 }.Concat(Enumerable.Range(1, c.Rows - 1)).ToList();
        }

        /// <summary>Machine 197's wheel's scenes: its reels' scoops and cones, cells' ice creams, prizes' animations (with their free
        /// spins' count), its mini game's nine items and its prize popup (coins and the three jackpots).</summary>
        private static Dictionary<string, string> Slot197WheelFiles() => new Dictionary<string, string>
        {
            ["slot/scene.object"] = OwnFiles[197]["slot/scene.object"] + "\n" + string.Join("\n", Enumerable.Range(0, 5).Select(reel =>
                    $"control scoop_{reel} default anim @ice_cream_holder\ncontrol cone_{reel} default anim @ice_cream_holder\n"
                    + $"control prize_animations_{reel} default mystery coins freespins minor major grand\ntext freespins_count @prize_animations_{reel}"))
                + "\n" + string.Join("\n", Enumerable.Range(0, 20).Select(cell => $"control back_{cell} @ice_cream_holder\ncontrol ice_cream_{cell} @ice_cream_holder"))
                + "\n" + string.Join("\n", Enumerable.Range(0, 9).Select(item => $"control item_{item} default hide {Slot197MiniGameStates} @field\ntext coins_value @item_{item}")),
            ["slot/popups/jackpot/scene.object"] = "control root coins jackpot_0 jackpot_1 jackpot_2\ntext total_win_text\nbutton back_button",
        };

        /// <summary>
        /// Machine 212's dance board's features that give a re-spin: the dice's throw moves the chip onto a point of the
        /// feature, the machine plays the re-spin the server gives through the feature's handler and is back in its idle
        /// state, the re-spin's win shown: its wild reel (the reel the server draws, told as the active game zone, shows the
        /// wild) or its multiplier (the popup stops on the multiplier won, the re-spin's lines paid that many times).
        /// </summary>
        [Theory]
        [InlineData(1)] // its wild reel (the wild, 9: invented, 212's parameters name none)
        [InlineData(2)] // its multiplier
        [InlineData(3)] // its re-spins of special icons (its cubes, 34 and 35, and blank, 36)
        public async Task Slot212_dance_board_throw_reaches_a_re_spin_feature_which_plays_to_idle(int feature)
        {
            const int machine = 212;
            using var host = RangeHost();

            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(default, c => Slot212ReSpinBoard(c, feature), Slot212BoardFiles(), null), (server, game, bet) =>
            {
                var environment = (ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment;
                var stateMachine = environment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
                var answers = new List<SpinResponse>();
                stateMachine.MakeRequest.ParamedEntered += (answer, _) => answers.Add(answer);
                var popups = new Popups();
                environment.EventAggregator.AddListener(popups);
                host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);

                Evtero.Scene.V3.Widgets.ButtonNode dice = null;
                host.RunUntil(() => (dice = popups.OfType<ContainerNode>().LastOrDefault()?.BfSearch<Evtero.Scene.V3.Widgets.ButtonNode>("dice_btn")) != null, "the dance board opens");
                // The re-spins' reels: eights, a win on every line (no chip's icon: no step after them).
                var configuration = server.Configuration(machine);
                configuration.Reels = configuration.Reels.Select(_ => Enumerable.Repeat(8, configuration.Rows).ToList()).ToList();
                var frames = 0;
                host.RunUntil(() => { if (++frames % 20 == 0 && !dice.Disabled) host.OnGameThread(dice.DoClick); return answers.Count == 2; }, "the dice's throw gives a re-spin");
                // (the special icons stuck over the re-spins' reels as they land, the most at once; the multiplier popup's states
                // as it shows over the game)
                var respinSlot = ReelsEngine.V2ToV3Migration.GameComponentExtensions.FindById<ContainerNode>(environment.SlotScene, "slot_1");
                var stuck = 0;
                var multipliers = new List<string>();
                IEnumerable<ControlNode> Popups() => ReelsEngine.V2ToV3Migration.GameComponentExtensions.GetChildren(environment.GameScene)
                    .OfType<Evtero.Scene.V2ToV3Migration.SceneObject2Node>().Select(bridge => bridge.Node.BfSearch<ControlNode>("multiplier")).Where(popup => popup != null);
                bool Watch()
                {
                    stuck = Math.Max(stuck, respinSlot.Children.OfType<ZALVETIA.Machines.Slot.Slot.Slot212.DanceBoard.DanceBoardFeatures.Slot212OverlayIcon>().Count());
                    multipliers.AddRange(Popups().Select(popup => Evtero.Ext.GameComponentExtensions.GetCurrentStateId(popup)));
                    return answers.Last().ReSpinCount == 0 && stateMachine.ActiveStateIs(stateMachine.Idle.Id);
                }

                host.RunUntil(Watch, "the re-spins end in their idle state");
                var reSpin = answers.Last();
                Assert.Equal(GameServer.StartingBalance - bet + answers.Sum(answer => answer.WinAmount), server.Balance);
                host.RunUntil(() => reSpin.WinAmount.ToString("N0") == game.FooterComponent.Footer.SlotFooter.WinText.TextRenderer.Text, "the footer shows the re-spin's win");
                Assert.Equal(server.Balance, environment.GameSession.CurrentCoins);
                if (feature == 1)
                {
                    // The wild reel: the reel the server drew (the active game zone) stopped on the wild.
                    var reel = Assert.Single(reSpin.ActiveGameZones);
                    Assert.All(Enumerable.Range(0, configuration.Rows), line => Assert.Equal(9, game.ReelsGame.ReelEngine.GetStopedIconIndex(reel, line)));
                }
                else if (feature == 2)
                {
                    // The multiplier: its popup showed over the game, stopped on the one won (the feature's last) and left.
                    Assert.Equal($"x{reSpin.GetFeatureValues<int>("WIN_MULTIPLIER").Last()}_win", multipliers.Last());
                    Assert.Empty(Popups());
                }
                else
                {
                    // The special icons: each stuck over the re-spins' reels where it landed (the server keeps them).
                    Assert.Equal(reSpin.StickyIndexes.Count, stuck);
                }
            });
        }

        /// <summary>
        /// Machine 212's dance board's feature under way when the machine opens: the player left it after the dice's throw
        /// moved the chip onto a point of the feature; the start's answer tells the feature (its board's), its handler
        /// restores it, the machine plays its re-spins the server keeps to their end and is back in its idle state, their
        /// win shown.
        /// </summary>
        [Theory]
        [InlineData(1)] // its wild reel
        [InlineData(2)] // its multiplier
        [InlineData(3)] // its re-spins of special icons
        public async Task Slot212_dance_board_feature_under_way_at_a_start_is_restored_and_plays_to_idle(int feature)
        {
            const int machine = 212;
            using var host = RangeHost();

            // (The spin that gave the chip its step, winning on every line, and the chip's throw, before the player left; the
            // re-spins' reels: eights.)
            long played = 0;
            async Task Played(GameServer server)
            {
                played = await Slot212ThrownAsync(server);
                var c = server.Configuration(machine);
                c.Reels = c.Reels.Select(_ => Enumerable.Repeat(8, c.Rows).ToList()).ToList();
            }

            // (The answers and the board features finished, watched from the machine's first frame.)
            var answers = new List<SpinResponse>();
            var finished = new BoardFeaturesFinished();
            void Starting(GraphicsSlotGame<ReelsEngine.BaseGame.BaseReelsGame> game)
            {
                game.ReelsGame.GameEnvironment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>()
                    .MakeRequest.ParamedEntered += (answer, _) => answers.Add(answer);
                ((ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment).EventAggregator.AddListener(finished);
            }

            void Configure(MachineConfiguration c)
            {
                Slot212ReSpinBoard(c, feature);
                c.Reels = c.Reels.Select(_ => Enumerable.Repeat(2, c.Rows).ToList()).ToList();
            }

            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(default, Configure, Slot212BoardFiles(), null, Played, Starting), (server, game, bet) =>
            {
                var stateMachine = game.ReelsGame.GameEnvironment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
                host.RunUntil(() => answers.Count > 0 && answers.Last().ReSpinCount == 0 && stateMachine.ActiveStateIs(stateMachine.Idle.Id), "the restored re-spins end in their idle state");
                // The feature's handler restored it and finished it once its re-spins were over.
                host.RunUntil(() => finished.Count > 0, "the restored feature finishes");
                Assert.Equal(feature, Assert.Single(finished));
                // (The special icons' re-spins end early where their icons fill the view.)
                Assert.InRange(answers.Count, 1, feature == 3 ? server.Configuration(machine).DanceBoardReSpinsWon : 1);
                Assert.Equal(GameServer.StartingBalance - bet + played + answers.Sum(answer => answer.WinAmount), server.Balance);
                var reSpin = answers.Last();
                host.RunUntil(() => reSpin.WinAmount.ToString("N0") == game.FooterComponent.Footer.SlotFooter.WinText.TextRenderer.Text, "the footer shows the re-spins' win");
                Assert.True(played > 0);
                Assert.Equal(server.Balance, ((ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment).GameSession.CurrentCoins);
            });
        }

        /// <summary>
        /// Machine 212's dance board's bonus under way when the machine opens: the player left it after the dice's throw moved
        /// the chip onto a bonus point; the start's answer tells the feature, whose handler starts the bonus as the start's
        /// recovery state is entered (the program's bonus host made before the machine loads); the bonus plays to its end
        /// (its picks paid, no bet taken again) and the machine is in its idle state, the feature finished.
        /// </summary>
        [Fact]
        public async Task Slot212_dance_board_bonus_under_way_at_a_start_plays_to_its_end_and_idle()
        {
            const int machine = 212;
            using var host = RangeHost();

            // (The spin that gave the chip its step and the chip's throw onto the bonus, before the player left.)
            long played = 0;
            async Task Played(GameServer server)
            {
                played = await Slot212ThrownAsync(server);
            }

            // (The program's bonus host, on the machine's event aggregator before it loads; the start held by the bonus it opens.)
            using var bonusHost = new BonusHost(host);
            var finished = new BoardFeaturesFinished();
            Func<bool> Loading(GameServer server, IEventAggregator events)
            {
                var opened = bonusHost.Make(server, events);
                events.AddListener(finished);
                return opened;
            }

            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(default, Slot212BonusBoard, Slot212BoardFiles(), null, Played, Loading: Loading), (server, game, bet) =>
            {
                var stateMachine = game.ReelsGame.GameEnvironment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
                var miniGame = bonusHost.MiniGame;
                Assert.NotNull(miniGame);
                ContainerNode Round() => (ContainerNode)((ContainerNode)miniGame.Scene).Children.LastOrDefault();
                host.RunUntil(() => host.Game.HasComponent(miniGame.Scene), "the restored bonus game is on the game");
                var balance = server.Balance;
                Assert.Equal(GameServer.StartingBalance - bet + played, balance);
                host.Click(Round, "item_0.item_btn");
                host.RunUntil(() => server.Balance > balance, "the first pick is paid");
                balance = server.Balance;
                host.Click(Round, "item_1.item_btn");
                host.RunUntil(() => server.Balance > balance, "the second pick is paid");
                host.Click(Round, "collect");
                host.RunUntil(() => bonusHost.MiniGame == null && stateMachine.ActiveStateIs(stateMachine.Idle.Id), "the restored bonus ends in its idle state");
                host.RunUntil(() => finished.Count > 0, "the restored feature finishes");
                Assert.Equal(0, Assert.Single(finished));
                Assert.Equal(server.Balance, ((ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment).GameSession.CurrentCoins);
            });
        }

        /// <summary>Machine 212's spin that gave its chip a step and the chip's throw, made before the player left: the spin's win.</summary>
        private static async Task<long> Slot212ThrownAsync(GameServer server)
        {
            var won = (await PlayedSpinsAsync(server, 212, Slots.Common.Network.ApiRequests.ApiRequest.Cheat.None)).winAmount;
            await new GameService(server.Url, () => new HttpClient()).BonusAsync<Newtonsoft.Json.Linq.JObject>(0, 212);
            return won;
        }

        /// <summary>Machine 212's board for its bonus: its chip steps on a spin that shows its icon (2, all the first reel); the
        /// board's six points are of its bonus feature (0), which opens in room 39 (its pick game's first level), two picks.</summary>
        private static void Slot212BonusBoard(MachineConfiguration c)
        {
            c.DanceBoard = new List<int> { -1, 0, 0, 0, 0, 0, 0 };
            c.DanceBoardStepIcons = new List<int> { 2 };
            c.DanceBoardBonuses = new List<int> { 0 };
            c.Reels[0] = Enumerable.Repeat(2, c.Rows).ToList();
            c.BonusRooms = new List<int> { 39 };
            c.BonusPrizeTable = true;
            c.BonusPicks = 2;
        }

        /// <summary>Machine 212's board for a re-spin feature: its chip steps on a spin that shows its icon (2, all the first reel);
        /// the board's six points are of the feature (1 its wild reel, the wild 9; 2 its multiplier; 3 its re-spins of special
        /// icons, its cubes 34 and 35 and blank 36).</summary>
        private static void Slot212ReSpinBoard(MachineConfiguration c, int feature)
        {
            c.DanceBoard = Enumerable.Repeat(feature, 6).Prepend(-1).ToList();
            c.DanceBoardStepIcons = new List<int> { 2 };
            c.DanceBoardWildReels = new List<int> { 1 };
            c.DanceBoardMultipliers = new List<int> { 2 };
            c.DanceBoardReSpins = new List<int> { 3 };
            c.SpecialIcons = new List<int> { 34, 35 };
            c.BlankIcon = 36;
            c.WildIcon = 9;
            c.Reels[0] = Enumerable.Repeat(2, c.Rows).ToList();
        }

        /// <summary>
        /// Machine 212's board of seven points round, on the preview and in the popup (the start, then six featured), its chip,
        /// its dice and the bonus's prize; its pick game's rounds (its first level's five items, each with its button); its
        /// multiplier's popup (the multipliers the stand-in draws of, each shown and won).
        /// </summary>
        private static Dictionary<string, string> Slot212BoardFiles()
        {
            const int machine = 212;
            string Points(string board) => string.Join("\n", Enumerable.Range(0, 7).Select(point => $"node point_{point}_pivot @{board}\ncontrol point_{point}_tile highlight_on highlight_off win @{board}"));
            var files = new Dictionary<string, string>
            {
                ["slot/scene.object"] = OwnFiles[machine]["slot/scene.object"].Replace("node point_0_pivot @board_preview\ncontrol point_0_tile @board_preview", Points("board_preview"))
                    .Replace("control board_anim", "control board_anim anim_0").Replace("control board\n", "control board show hide\n")
                    .Replace("control element_0 @elements\ntext prize @element_0\ntext amount @element_0", string.Join("\n", Enumerable.Range(0, 3)
                        .Select(element => $"control element_{element} win @elements\ntext prize @element_{element}\ntext amount @element_{element}"))),
                ["slot/popups/danceboard/scene.object"] = "control root show\ncontrol board\n" + Points("board") + "\ncontrol char_0 move_forward move_back @board\ncontrol light_circle anim @char_0\n"
                    + "control move_sound move @board\ncontrol dice_area show_area default\nbutton dice_btn @dice_area\ncontrol dice_btn_state show_0 hide_0 @dice_area\n"
                    + "control dice default " + string.Join(" ", Enumerable.Range(1, 6).Select(steps => $"finish_0_{steps}")) + "\ntext points_left_txt\ncontrol jackpot_preview default show_0\n"
                    + "control lighting win_0\ncontrol prize_0 win\ntext prize_txt @prize_0",
                ["bonus/config.xml"] = "<MiniGame name=\"pick\"><Rounds><Round name=\"pick\" scene=\"bonus/pick.object\"/>"
                    + "<Round name=\"win\" type=\"Popup\" scene=\"bonus/win.object\" isFinalRound=\"true\"><Components><Component type=\"ButtonSet\" sendValue=\"FinishGame\">"
                    + "<Template value=\"collect\" count=\"1\"/></Component></Components></Round></Rounds></MiniGame>",
                ["bonus/pick.object"] = string.Join("\n", Enumerable.Range(0, 10).Select(item => $"node item_{item}\nbutton item_btn @item_{item}").Append("sound item_click_sound")),
                ["bonus/win.object"] = "button collect",
                ["respins/icon_0/scene.object"] = "control root anim anticipation",
                ["respins/icon_1/scene.object"] = "control root anim anticipation",
                ["slot/popups/multiplier/scene.object"] = "control root default\ncontrol multiplier " + string.Join(" ", new[] { 2, 3, 5 }.Select(m => $"x{m} x{m}_win"))
                    + "\ncontrol effects show_effect show_effect_win hide",
            };
            return files;
        }

        private sealed class BoardFeaturesFinished : List<int>, IListener<ZALVETIA.Machines.Slot.Components.BoardGame.DanceBoardEvents.FeatureFinished>
        {
            public void Handle(ZALVETIA.Machines.Slot.Components.BoardGame.DanceBoardEvents.FeatureFinished message) => Add(message.FeatureId);
        }

        private sealed class Popups : List<Evtero.Components.GameComponent>, IListener<ZALVETIA.Machines.Slot.Events.SlotEvents.ShowNormalEvent>
        {
            public void Handle(ZALVETIA.Machines.Slot.Events.SlotEvents.ShowNormalEvent message) => Add(message.SceneObject);
        }

        private sealed class BonusStarts : List<MinigameStartParams>, IListener<ZALVETIA.Machines.Slot.Events.SlotEvents.OnBonus>
        {
            public void Handle(ZALVETIA.Machines.Slot.Events.SlotEvents.OnBonus message) => Add(message.StartParams);
        }

        /// <summary>
        /// Machine 97's orbs' free spins (its free spins' mode 2, a cheat's scatters): their panel (its progressive 2, its books'
        /// panel's told empty), which the orbs (12, down its first reel in the free spins) fill in the first free spin, plays its
        /// pumpkins' pick (its bonus 3): the picked pumpkin's free spins (the stand-in's choice, 3) are added to the one left and
        /// played, the free spins end and the machine is back in idle, each spin's win paid.
        /// </summary>
        [Fact]
        public async Task Slot97_orbs_filling_its_free_spins_panel_play_its_pumpkins_pick_whose_free_spins_are_added()
        {
            const int machine = 97;
            using var host = RangeHost();
            // Its books' panel, which its orbs' free spins hide; its orbs' panel's pictures' and flying orb's states; its pumpkins'
            // pick: three pumpkins, the light that flies, the free spins' and total win's texts.
            var files = new Dictionary<string, string>
            {
                ["slot/scene.object"] = OwnFiles[97]["slot/scene.object"].Replace("wild default @fs_panel", "wild default anim big_win @fs_panel")
                    .Replace("control magic_ball_fly\ncontrol magic_ball_collapse", "control magic_ball_fly show default\ncontrol magic_ball_collapse show default")
                    + "\ncontrol progress_bar_holder show lock hide",
                ["slot/popups/scatter/scene.object"] = string.Join("\n", Enumerable.Range(0, 3).Select(item => $"button item_{item} win dim\ntext count @item_{item}"))
                    + "\ncontrol light on off\ntext fs_txt\ntext total_win\ncontrol fly_sound\nsound fly_player fly_sound",
            };
            void Configure(MachineConfiguration c)
            {
                (c.ScattersForFreeSpins, c.FreeSpinsWon, c.ScatterGame, c.FreeSpinModeId) = (3, 2, false, 2);
                (c.ProgressiveIcons, c.ProgressiveEmptyIds, c.ProgressiveSize) = (new List<int> { 12 }, new List<int> { 1 }, c.Rows);
                (c.ProgressiveMiniGameId, c.ProgressivePanelBonus) = (3, true);
                c.ScatterChoices = new List<int[]> { new[] { 2, 1 }, new[] { 3, 1 }, new[] { 4, 1 } };
                // (No scatters but the cheat's: none won again in the free spins.)
                c.Reels = c.Reels.Select(strip => strip.Where(icon => icon != c.ScatterIcon).ToList()).ToList();
            }

            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(default, Configure, files, null), (server, game, bet) =>
            {
                var environment = (ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment;
                var stateMachine = environment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
                var freeSpins = new FreeSpinsPopups();
                environment.EventAggregator.AddListener(freeSpins);
                var wins = new List<long>();
                stateMachine.MakeRequest.ParamedEntered += (answer, _) => wins.Add(answer.WinAmount);
                environment.CheatArea.LastCheat = Slots.Common.Network.ApiRequests.ApiRequest.Cheat.FreeSpin;
                host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
                host.RunUntil(() => freeSpins.Start != null, "the orbs' free spins start");
                // (Their orbs: the first free spin's fill the bar.)
                var configuration = server.Configuration(machine);
                var plain = configuration.Reels[0];
                configuration.Reels[0] = Enumerable.Repeat(12, configuration.Rows).ToList();
                host.OnGameThread(freeSpins.Start.Release);
                Action pick = null;
                host.RunUntil(() => (pick = FindButton(host.Game, "item_1")) != null, "the pumpkins' pick shows");
                // (No more orbs: the panel fills no more.)
                configuration.Reels[0] = plain;
                host.OnGameThread(pick);
                host.RunUntil(() => freeSpins.End != null, "the free spins end");
                host.OnGameThread(freeSpins.End.Awaiter.Release);
                host.RunUntil(() => stateMachine.ActiveStateIs(stateMachine.Idle.Id), "the free spins end in idle");
                // The spin that won them, their two and the three the pick added.
                Assert.Equal(6, wins.Count);
                Assert.Equal(GameServer.StartingBalance - bet + wins.Sum(), server.Balance);
                Assert.Equal(server.Balance, environment.GameSession.CurrentCoins);
            });
        }

        /// <summary>
        /// Sticky wilds that the answers keep (their restored icons): the wilds of the spin that wins free spins are drawn over
        /// their cells as the reels stop, each where its cell's icon stops.
        /// </summary>
        [Theory]
        [InlineData(52, 15)]
        [InlineData(115, 12)]
        [InlineData(97, 20)]
        [InlineData(134, 2)]
        [InlineData(62, 2)]
        [InlineData(158, 32)]
        public async Task Sticky_wilds_that_the_answers_keep_are_drawn_over_their_cells(int machine, int wild)
        {
            using var host = RangeHost();
            await StartAndSpinAsync(host, machine, Builders[machine], play: (server, game, bet) =>
            {
                var configuration = server.Configuration(machine);
                configuration.ScattersForFreeSpins = 3;
                configuration.FreeSpinsWon = 2;
                configuration.ScatterGame = false;
                configuration.StickyWildIcon = wild;
                // The last reel all wilds (the cheat's scatters stand on the first row of the first reels): its cells stay sticky,
                // the only ones (where the wild stands on the strips, the next icon shows on the other reels).
                // (158's stand on its base game's field, its first engine's 5x3 at the view's top left: the fifth reel of three rows.)
                var wildReel = machine == 158 ? 4 : configuration.Reels.Count - 1;
                configuration.Rows = machine == 158 ? 3 : configuration.Rows;
                configuration.Reels = configuration.Reels.Select(strip => strip.Select(icon => icon == wild ? wild + 1 : icon).ToList()).ToList();
                configuration.Reels[wildReel] = configuration.Reels[wildReel].Select(_ => wild).ToList();
                var environment = (ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment;
                environment.CheatArea.LastCheat = Slots.Common.Network.ApiRequests.ApiRequest.Cheat.FreeSpin;
                var engine = game.ReelsGame.ReelEngine;
                var answered = game.ResponseWrapper.SpinResult;
                host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
                host.RunUntil(() => game.ResponseWrapper.SpinResult != answered && engine.IsStopped
                    && engine.EntitiesEngine.GetStickyEntities().Array.Length == configuration.Rows, $"machine {machine}'s sticky wilds drawn");
                var result = game.ResponseWrapper.SpinResult;
                var reels = result.viewReels[0].Count;
                Assert.Equal(Enumerable.Range(0, configuration.Rows).Select(row => row * reels + wildReel), result.restoredIconsIndexes);
                var position = engine.EntitiesEngine.GetComponentIndex(ReelsEngine.Components.ComponentNames.Position);
                foreach (var cell in result.restoredIconsIndexes)
                {
                    // Drawn as the stop began, each stands where its cell's icon stopped.
                    var sticky = engine.GetStickyIconEntity(cell % reels, cell / reels, wild);
                    Assert.Equal(engine.GetStopedEntity(cell % reels, cell / reels).Get<Vector2D>(position), sticky.Get<Vector2D>(position));
                }
            });
        }

        /// <summary>
        /// Sticky wilds of free spins under way as the machine starts (the player left it after their first free spin: the
        /// server's last spin tells the one left and the sticky wilds' cells): the machine draws them over their cells as it
        /// recovers the free spins, before it asks the last one, plays that to the free spins' end and is back in its idle state.
        /// </summary>
        [Theory]
        [InlineData(97, 20)]
        [InlineData(134, 2)]
        [InlineData(92, 15, 29)] // its sticky free spins (its mode 1), their wilds drawn as its sticky wild
        public async Task Sticky_wilds_of_free_spins_under_way_are_drawn_as_the_machine_recovers_them(int machine, int wild, int drawnAs = 0)
        {
            using var host = RangeHost();
            List<int> kept = null;
            List<int> drawn = null;
            var spins = 0;
            var reels = 0;
            var stickies = 0;
            // The last reel all wilds, no wild or scatter elsewhere (no free spins won again).
            void Configure(MachineConfiguration c)
            {
                c.ScattersForFreeSpins = 3;
                c.FreeSpinsWon = 2;
                c.ScatterGame = false;
                c.StickyWildIcon = wild;
                c.FreeSpinModeId = machine == 92 ? 1 : 0;
                c.Reels = c.Reels.Select(strip => strip.Select(icon => icon == wild || icon == c.ScatterIcon ? wild + 1 : icon).ToList()).ToList();
                c.Reels[c.Reels.Count - 1] = c.Reels[c.Reels.Count - 1].Select(_ => wild).ToList();
            }

            // (The spins the player made before leaving the machine: the one that won the free spins and the first of them.)
            async Task Played(GameServer server)
            {
                reels = server.Configuration(machine).Reels.Count;
                kept = (await PlayedSpinsAsync(server, machine, Slots.Common.Network.ApiRequests.ApiRequest.Cheat.FreeSpin, Slots.Common.Network.ApiRequests.ApiRequest.Cheat.None)).restoredIconsIndexes;
            }

            // The sticky wilds standing as the machine asks its first spin (the free spin left).
            void Starting(GraphicsSlotGame<ReelsEngine.BaseGame.BaseReelsGame> game)
            {
                var stateMachine = game.ReelsGame.GameEnvironment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
                var engine = game.ReelsGame.ReelEngine;
                stateMachine.FreeSpin.Entered += () =>
                {
                    if (spins++ > 0)
                        return;
                    drawn = kept.Where(cell => engine.GetStickyIconEntity(cell % reels, cell / reels, drawnAs == 0 ? wild : drawnAs) != null).ToList();
                    stickies = engine.EntitiesEngine.GetStickyEntities().Array.Length;
                };
            }

            // (97's progress panel, which its free spins' end shows again.)
            var files = machine == 97 ? new Dictionary<string, string> { ["slot/scene.object"] = OwnFiles[97]["slot/scene.object"] + "\ncontrol progress_bar_holder show lock hide" } : null;
            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(default, Configure, files, null, Played, Starting), (server, game, bet) =>
            {
                Assert.Equal(Enumerable.Range(0, server.Configuration(machine).Rows).Select(row => row * reels + reels - 1), kept);
                Assert.Equal(kept, drawn);
                Assert.Equal(kept.Count, stickies);
                // The free spin left was asked, the free spins are over and their sticky wilds gone.
                Assert.Equal(1, spins);
                Assert.Empty(game.ReelsGame.ReelEngine.EntitiesEngine.GetStickyEntities().Array);
                Assert.Equal(0, game.ResponseWrapper.SpinResult.freeSpins);
            });
        }

        /// <summary>
        /// 122's free spins under way as it starts (the player left it after the spin that won them, and lines): its progress panel is
        /// locked as it recovers them (its start tells them before its components initialize), its reels stand still until the
        /// free spin left is played with the panel locked, and the panel is shown again as they end, the machine back in its idle state.
        /// </summary>
        [Fact]
        public async Task Slot122_free_spins_under_way_lock_its_progress_panel_until_they_end()
        {
            const int machine = 122;
            using var host = RangeHost();
            string locked = null;
            ControlNode panel = null;
            var stopped = false;
            // (The spin the player made before leaving the machine: the one that won the free spins.)
            Task Played(GameServer server) => PlayedSpinsAsync(server, machine, Slots.Common.Network.ApiRequests.ApiRequest.Cheat.FreeSpin);

            // Its reels as it has opened, and the panel's state as the free spin left is asked (its recovery, told as the machine
            // loads, is over by then).
            void Starting(GraphicsSlotGame<ReelsEngine.BaseGame.BaseReelsGame> game)
            {
                stopped = game.ReelsGame.ReelEngine.IsStopped;
                var environment = (ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment;
                environment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>().MakeRequest.Entered += () => locked ??=
                    (panel = ReelsEngine.V2ToV3Migration.GameComponentExtensions.FindById<ControlNode>(environment.GameScene, "progress_bar_holder")).StateMachine.GetActiveStates().FirstOrDefault()?.Id;
            }

            var files = new Dictionary<string, string> { ["slot/scene.object"] = OwnFiles[machine]["slot/scene.object"].Replace("control progress_bar_holder\n", "control progress_bar_holder show lock\n") };
            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(default, c =>
            {
                c.ScattersForFreeSpins = 3;
                c.FreeSpinsWon = 1;
                c.ScatterGame = false;
                // The spin that won them won lines too (the machine opens on them): its first three reels all one paying
                // icon, its fourth none of it.
                var icon = c.Prizes.Keys.Where(i => i != c.ScatterIcon).Max();
                for (var reel = 0; reel < 3; reel++)
                    c.Reels[reel] = c.Reels[reel].Select(_ => icon).ToList();
                c.Reels[3] = c.Reels[3].Where(i => i != icon).ToList();
            }, files, null, Played, Starting), (server, game, bet) =>
            {
                Assert.True(stopped);
                Assert.Equal("lock", locked);
                Assert.Equal("show", panel.StateMachine.GetActiveStates().FirstOrDefault()?.Id);
                Assert.Equal(0, game.ResponseWrapper.SpinResult.freeSpins);
            });
        }

        /// <summary>
        /// Sticky wilds of re-spins under way as the machine starts (the player left it after the spin that began them: the
        /// server's last spin tells the re-spin left and the sticky wilds' cells): the machine draws them as it recovers the
        /// re-spins, before it asks the re-spin (104 its expanded wild over each of their reels, 106 the wilds on the reels it
        /// re-spins, 200 those off its tall wild's reel over its re-spins' rows), plays it to the re-spins' end and is idle.
        /// </summary>
        [Theory]
        [InlineData(104, 4)]
        [InlineData(106, 0)]
        [InlineData(200, 4)]
        public async Task Sticky_wilds_of_re_spins_under_way_are_drawn_as_the_machine_recovers_them(int machine, int wildReel)
        {
            const int wild = 2;
            using var host = RangeHost();
            List<int> kept = null;
            List<(int Reel, int Line, int Icon)> drawn = null;
            var reels = 0;
            var spins = 0;
            // (200's win popup of the re-spins, closed by its back button as it shows)
            var closed = new ClosedPopups();
            // A reel all wilds, no wild elsewhere; the Respin cheat begins one re-spin.
            void Configure(MachineConfiguration c)
            {
                c.CheatReSpins = 1;
                c.StickyWildIcon = wild;
                c.Reels = c.Reels.Select(strip => strip.Select(icon => icon == wild ? wild + 1 : icon).ToList()).ToList();
                c.Reels[wildReel] = c.Reels[wildReel].Select(_ => wild).ToList();
            }

            // (The spin that began the re-spins, played before the player left the machine.)
            async Task Played(GameServer server)
            {
                reels = server.Configuration(machine).Reels.Count;
                kept = (await PlayedSpinsAsync(server, machine, Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Respin)).restoredIconsIndexes;
            }

            // The sticky wilds standing as the machine asks the re-spin left: its engine's sticky entities (200's: the wilds
            // drawn in its sticky wilds' holder, from its tall wild's reel, 2, one symbol a cell).
            void Starting(GraphicsSlotGame<ReelsEngine.BaseGame.BaseReelsGame> game)
            {
                var stateMachine = game.ReelsGame.GameEnvironment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
                var engine = game.ReelsGame.ReelEngine;
                var components = engine.EntitiesEngine;
                ((ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment).EventAggregator.AddListener(closed);
                stateMachine.MakeRequest.Entered += () =>
                {
                    if (spins++ > 0)
                        return;
                    var size = engine.ReelConfig.SymbolSize;
                    drawn = machine == 200
                        ? ReelsEngine.V2ToV3Migration.GameComponentExtensions.GetChildren(ReelsEngine.V2ToV3Migration.GameComponentExtensions.FindById(((ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment).SlotScene, "anim_12_3x1")).OfType<ReelsEngine.ReelsSceneObjects.IconsNode>()
                            .SelectMany(node => node.DrawableIcons).Where(icon => icon.Id == 16)
                            .Select(icon => ((int)(icon.Position.X / size.X) + 2, (int)(icon.Position.Y / size.Y), icon.Id)).ToList()
                        : components.GetStickyEntities().Array.Select(entity => (entity.Get<int>(components.GetComponentIndex(ReelsEngine.Components.ComponentNames.ReelIndex)),
                            entity.Get<int>(components.GetComponentIndex(ReelsEngine.Components.ComponentNames.LineIndex)),
                            entity.Get<int>(components.GetComponentIndex(ReelsEngine.Components.ComponentNames.DrawableIndex)))).ToList();
                };
            }

            // (106's videos of the re-spins, its characters' and their split, and its re-spins' reels' sounds; 200's win popup of the re-spins.)
            var files = machine == 106 ? Enumerable.Range(3, 4).ToDictionary(character => $"slot/big_video_{character}/scene.object", _ => "control root show hide")
                : new Dictionary<string, string> { ["slot/popups/endrespins/scene.object"] = "control root win\ntext total_win_text\nbutton back_button" };
            if (machine == 106)
            {
                files["slot/big_video_disappear/scene.object"] = "control root show";
                files["slot/sounds.object"] = "sound speed_up\nsound stop_reel";
            }
            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(default, Configure, files, null, Played, Starting), (server, game, bet) =>
            {
                var rows = server.Configuration(machine).Rows;
                Assert.Equal(Enumerable.Range(0, rows).Select(row => row * reels + wildReel), kept);
                var expected = machine switch
                {
                    // (104's: its expanded wild, 200, on the reel's first cell; 106's: the wild, which its re-spins' sticky icons leave
                    // where it stands; 200's: its sticky wild, 16)
                    104 => new List<(int, int, int)> { (wildReel, 0, 200) },
                    106 => kept.Select(cell => (cell % reels, cell / reels, wild)).ToList(),
                    _ => kept.Select(cell => (cell % reels, cell / reels, 16)).ToList(),
                };
                Assert.Equal(expected.OrderBy(cell => cell), drawn.OrderBy(cell => cell));
                // The re-spin left was asked, the re-spins are over and their sticky wilds gone.
                var stateMachine = game.ReelsGame.GameEnvironment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
                Assert.Equal(machine == 200 ? 1 : 0, closed.Count);
                host.RunUntil(() => spins == 1 && game.ResponseWrapper.SpinResult.reSpinCount == 0 && stateMachine.ActiveStateIs(stateMachine.Idle.Id), $"machine {machine}'s re-spins end in its idle state");
                Assert.Empty(game.ReelsGame.ReelEngine.EntitiesEngine.GetStickyEntities().Array);
            });
        }

        /// <summary>
        /// Re-spins that the Respin cheat's spin begins (two), every spin winning: each answer tells the win since that spin,
        /// its own included, the last their whole win, which the machine's re-spins' footer tells the slot once: the footer
        /// shows it and the session's coins are the server's balance (200's live re-spins, no wild landing on them: its tall
        /// wild hidden, its re-spins' win popup closed by its back button, nothing logged).
        /// </summary>
        [Theory]
        [InlineData(104)]
        [InlineData(106)]
        [InlineData(200)]
        public async Task Re_spins_that_win_on_each_spin_pay_their_whole_win_once(int machine)
        {
            using var host = RangeHost();
            // (106's videos of the re-spins and its re-spins' reels' sounds, as above; 200's win popup of the re-spins)
            var files = machine == 106 ? Enumerable.Range(3, 4).ToDictionary(character => $"slot/big_video_{character}/scene.object", _ => "control root show hide")
                : new Dictionary<string, string> { ["slot/popups/endrespins/scene.object"] = "control root win\ntext total_win_text\nbutton back_button" };
            if (machine == 106)
            {
                files["slot/big_video_disappear/scene.object"] = "control root show";
                files["slot/sounds.object"] = "sound speed_up\nsound stop_reel";
            }

            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(default, c => c.CheatReSpins = 2, files, null), (server, game, bet) =>
            {
                var configuration = server.Configuration(machine);
                configuration.Reels = configuration.Reels.Select(strip => strip.Select(_ => configuration.Prizes.Keys.Max()).ToList()).ToList();
                var environment = (ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment;
                var closed = new ClosedPopups();
                environment.EventAggregator.AddListener(closed);
                environment.CheatArea.LastCheat = Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Respin;
                var stateMachine = environment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
                var answers = new List<SpinResponse>();
                stateMachine.MakeRequest.ParamedEntered += (answer, _) => answers.Add(answer);
                host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);

                host.RunUntil(() => answers.Count == 3 && answers.Last().ReSpinCount == 0 && stateMachine.ActiveStateIs(stateMachine.Idle.Id), $"machine {machine}'s re-spins end in its idle state");
                Assert.Equal(machine == 200 ? 1 : 0, closed.Count);
                var won = answers.Last().WinAmount;
                host.RunUntil(() => won.ToString("N0") == game.FooterComponent.Footer.SlotFooter.WinText.TextRenderer.Text, $"machine {machine}'s footer shows the re-spins' win");
                Assert.Equal(server.Balance, environment.GameSession.CurrentCoins);
                Assert.Equal(GameServer.StartingBalance - bet + won, server.Balance);
                Assert.True(host.LoggedErrors.Count == 0, string.Join("\n", host.LoggedErrors));
            });
        }

        /// <summary>
        /// 200's live re-spins (three, the Respin cheat's) whose first (or last, on its last reel) lands a wild down a reel off
        /// its tall wild's: the wild sticks once the game's clock has passed its delay after the reel's stop, and is drawn (its
        /// sticky wild, 16, one a row) as each later re-spin is asked, where the stand-in keeps it on its cells (each later
        /// answer blanks it on the reels, as not new); at the re-spins' end, idle, none is drawn (the last re-spin's wild stuck before the end takes
        /// the wilds off), their win popup closed once, and the session's coins are the server's balance. A second round,
        /// landing none, draws none of the first's wilds and one tall wild (12) as each of its re-spins is asked, to idle (its
        /// start popup's animation played again: the test scene's goes back once played).
        /// </summary>
        [Theory]
        [InlineData(1, 0)]
        [InlineData(3, 4)]
        public async Task Slot200_re_spin_landing_a_wild_sticks_it_through_the_later_re_spins_and_takes_it_off_at_their_end(int landing, int wildReel)
        {
            const int wild = 2;
            using var host = RangeHost();
            void Configure(MachineConfiguration c)
            {
                c.CheatReSpins = 3;
                c.StickyWildIcon = wild;
                c.Reels = c.Reels.Select(strip => strip.Select(icon => icon == wild ? wild + 1 : icon).ToList()).ToList();
            }

            var files = new Dictionary<string, string> { ["slot/popups/endrespins/scene.object"] = "control root win\ntext total_win_text\nbutton back_button" };
            await StartAndSpinAsync(host, 200, Builders[200], new Feature(default, Configure, files, null), (server, game, bet) =>
            {
                var configuration = server.Configuration(200);
                var strips = configuration.Reels;
                var environment = (ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment;
                var closed = new ClosedPopups();
                environment.EventAggregator.AddListener(closed);
                environment.CheatArea.LastCheat = Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Respin;
                var size = game.ReelsGame.ReelEngine.ReelConfig.SymbolSize;
                // The icons drawn in its wilds' holder (its sticky wilds, 16, unless named), by their cells (from its tall wild's reel, 2).
                List<(int Reel, int Line)> Drawn(int id = 16) => ReelsEngine.V2ToV3Migration.GameComponentExtensions.GetChildren(
                        ReelsEngine.V2ToV3Migration.GameComponentExtensions.FindById(environment.SlotScene, "anim_12_3x1")).OfType<ReelsEngine.ReelsSceneObjects.IconsNode>()
                    .SelectMany(node => node.DrawableIcons).Where(icon => icon.Id == id)
                    .Select(icon => ((int)(icon.Position.X / size.X) + 2, (int)(icon.Position.Y / size.Y))).OrderBy(cell => cell).ToList();
                var stateMachine = environment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
                var answers = new List<SpinResponse>();
                var asked = new List<List<(int, int)>>();
                var witches = new List<int>();
                stateMachine.MakeRequest.Entered += () =>
                {
                    asked.Add(Drawn());
                    witches.Add(Drawn(12).Count);
                };
                stateMachine.MakeRequest.ParamedEntered += (answer, _) =>
                {
                    answers.Add(answer);
                    // The re-spin lands the wild down its reel; the others none (the stand-in keeps it there).
                    configuration.Reels = answers.Count == landing ? strips.Select((strip, reel) => reel == wildReel ? strip.Select(_ => wild).ToList() : strip).ToList() : strips;
                };
                host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);

                host.RunUntil(() => answers.Count == 4 && answers.Last().ReSpinCount == 0 && stateMachine.ActiveStateIs(stateMachine.Idle.Id), "machine 200's re-spins end in its idle state");
                var stuck = Enumerable.Range(0, 3).Select(line => (wildReel, line)).ToList();
                Assert.Equal(Enumerable.Range(0, 4).Select(asking => asking > landing ? stuck : new List<(int, int)>()), asked);
                // The wilds land on its reels once: each later re-spin's reels blank them, as not new.
                Assert.Equal(Enumerable.Range(0, 4).Select(answer => answer == landing ? 3 : 0), answers.Select(answer => answer.ViewReels[wildReel].Count(icon => icon == wild)));
                Assert.Empty(Drawn());
                Assert.Single(closed);
                var won = answers.Last().WinAmount;
                Assert.Equal(GameServer.StartingBalance - bet + won, server.Balance);
                host.RunUntil(() => won.ToString("N0") == game.FooterComponent.Footer.SlotFooter.WinText.TextRenderer.Text, "machine 200's footer shows the re-spins' win");
                Assert.Equal(server.Balance, environment.GameSession.CurrentCoins);

                environment.CheatArea.LastCheat = Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Respin;
                host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
                host.RunUntil(() => answers.Count == 8 && answers.Last().ReSpinCount == 0 && stateMachine.ActiveStateIs(stateMachine.Idle.Id), "machine 200's second re-spins end in its idle state");
                Assert.All(asked.Skip(4), Assert.Empty);
                Assert.Equal(new[] { 0, 1, 1, 1, 0, 1, 1, 1 }, witches);
                Assert.Empty(Drawn());
                Assert.Equal(2, closed.Count);
                Assert.True(host.LoggedErrors.Count == 0, string.Join("\n", host.LoggedErrors));
            });
        }

        /// <summary>
        /// Re-spins under way as the machine starts pay their whole win once: the Respin cheat's spin began three (178's: its
        /// scatter's pick gave them) and the first was played before the player left, both winning (the start's balance holds
        /// their wins, which the answers after it tell again in the re-spins' win so far); the machine recovers the two left (200's, on its common footer
        /// sender, stick its wilds at once, where a re-spin's landed wilds stick after a delay of the clock, which its
        /// re-spins' end needs), each winning, then idle: the footer shows the re-spins' whole win and the session's coins are
        /// the server's balance.
        /// </summary>
        [Theory]
        [InlineData(104)]
        [InlineData(106)]
        [InlineData(200)]
        [InlineData(178)]
        public async Task Re_spins_under_way_at_a_start_pay_their_whole_win_once(int machine)
        {
            using var host = RangeHost();
            var answers = new List<SpinResponse>();
            var closed = new ClosedPopups();
            // Every spin wins on every line (200's sticky wild, 2, down its last reel).
            void Configure(MachineConfiguration c)
            {
                c.CheatReSpins = machine == 178 ? 0 : 3;
                c.StickyWildIcon = machine == 200 ? 2 : 0;
                c.Reels = c.Reels.Select((strip, reel) => strip.Select(_ => machine == 200 && reel == 4 ? 2 : c.Prizes.Keys.Max()).ToList()).ToList();
                // (178's pick game, 1, whose pick gives the re-spins: the Scatter cheat's scatters open it.)
                (c.ScatterReSpins, c.MiniGameId, c.ScattersForFreeSpins, c.FreeSpinsWon) = machine == 178 ? (3, 1, 3, 0) : (0, 0, c.ScattersForFreeSpins, c.FreeSpinsWon);
            }

            long played = 0;
            async Task Played(GameServer server)
            {
                if (machine == 178)
                {
                    await PlayedSpinsAsync(server, machine, Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Scatter);
                    await new GameService(server.Url, () => new HttpClient()).BonusAsync<Newtonsoft.Json.Linq.JObject>(1, machine);
                }
                played = (await PlayedSpinsAsync(server, machine, (machine == 178 ? new Slots.Common.Network.ApiRequests.ApiRequest.Cheat[0]
                    : new[] { Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Respin }).Append(Slots.Common.Network.ApiRequests.ApiRequest.Cheat.None).ToArray())).winAmount;
            }

            void Starting(GraphicsSlotGame<ReelsEngine.BaseGame.BaseReelsGame> game)
            {
                game.ReelsGame.GameEnvironment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>()
                    .MakeRequest.ParamedEntered += (answer, _) => answers.Add(answer);
                ((ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment).EventAggregator.AddListener(closed);
            }

            // (106's videos of the re-spins and its re-spins' reels' sounds; 200's win popup of the re-spins.)
            var files = machine == 106 ? Enumerable.Range(3, 4).ToDictionary(character => $"slot/big_video_{character}/scene.object", _ => "control root show hide")
                : new Dictionary<string, string> { ["slot/popups/endrespins/scene.object"] = "control root win\ntext total_win_text\nbutton back_button" };
            if (machine == 106)
            {
                files["slot/big_video_disappear/scene.object"] = "control root show";
                files["slot/sounds.object"] = "sound speed_up\nsound stop_reel";
            }
            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(default, Configure, files, null, Played, Starting), (server, game, bet) =>
            {
                var environment = (ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment;
                var stateMachine = environment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
                host.RunUntil(() => answers.Count == 2 && answers.Last().ReSpinCount == 0 && stateMachine.ActiveStateIs(stateMachine.Idle.Id), $"machine {machine}'s re-spins end in its idle state");
                Assert.Equal(machine == 200 ? 1 : 0, closed.Count);
                Assert.True(played > 0);
                var won = answers.Last().WinAmount;
                Assert.Equal(GameServer.StartingBalance - bet + won, server.Balance);
                host.RunUntil(() => won.ToString("N0") == game.FooterComponent.Footer.SlotFooter.WinText.TextRenderer.Text, $"machine {machine}'s footer shows the re-spins' win");
                Assert.Equal(server.Balance, environment.GameSession.CurrentCoins);
            });
        }

        /// <summary>The popups shown with a back button, each closed by it as it shows.</summary>
        private sealed class ClosedPopups : List<Evtero.Components.GameComponent>, IListener<ZALVETIA.Machines.Slot.Events.SlotEvents.ShowNormalEvent>
        {
            public void Handle(ZALVETIA.Machines.Slot.Events.SlotEvents.ShowNormalEvent message)
            {
                if ((message.SceneObject as ContainerNode)?.BfSearch<Evtero.Scene.V3.Widgets.ButtonNode>("back_button") is { } back)
                {
                    Add(message.SceneObject);
                    SynchronizationContext.Current.Post(_ => back.DoClick(), null);
                }
            }
        }

        /// <summary>The free spins' start and end popups: each holds the slot until it closes.</summary>
        private sealed class FreeSpinsPopups : IListener<ReelsEngine.EventArgs.FreeSpins.Start>, IListener<ReelsEngine.EventArgs.FreeSpins.End>
        {
            public ReelsEngine.Awaiter Start;
            public ReelsEngine.EventArgs.FreeSpins.End End;

            public void Handle(ReelsEngine.EventArgs.FreeSpins.Start message)
            {
                message.Awaiter.AddRef();
                Start = message.Awaiter;
            }

            public void Handle(ReelsEngine.EventArgs.FreeSpins.End message)
            {
                message.Awaiter.AddRef();
                End = message;
            }
        }

        /// <summary>The click of the game's button of that id, in a scene of the older form or a popup of the newer one (178's),
        /// once it may be clicked.</summary>
        private static Action FindButton(Game game, string id)
        {
            var scenes = game.Children.OfType<Evtero.Scene.V2.SceneObject>().ToList();
            var button = scenes.SelectMany(scene => scene.FindByType<Evtero.Scene.V2.Widgets.Button>()).FirstOrDefault(button => button.Id == id && button.IsTouchable);
            var node = scenes.SelectMany(scene => scene.FindByType<Evtero.Scene.V2ToV3Migration.SceneObject2Node>())
                .Select(popup => popup.Node.BfSearch<Evtero.Scene.V3.Widgets.ButtonNode>(id)).FirstOrDefault(node => node != null && !node.Disabled);
            return button != null ? button.DoClick : node == null ? null : node.DoClick;
        }

        /// <summary>The game that opens the range's machines, with the games' common packages.</summary>
        private static MiniGameHost RangeHost()
        {
            var host = new MiniGameHost();
            host.Game.ScreenManager = new ScreenManager();
            host.Game.MediaProviders.AddProvider(typeof(IResourceProvider), new DefaultResourceProvider());
            var common = new Dictionary<string, string> { ["slot/nre/default_config.json"] = "{}" };
            foreach (var machine in Builders.Keys)
            {
                common[$"slot/nre/game_config_{machine}.json"] = "{}";
            }
            host.WritePackage("game_common", common);
            // The games' shared content (nothing of it is looked up here).
            host.WritePackage("game", new Dictionary<string, string>());
            return host;
        }

        /// <summary>
        /// A feature that the stand-in sends on a test build's cheat where the machine's configuration has it: the
        /// configuration and files it needs, and what watches the spin (made before it) and checks its end in idle;
        /// what the player played on the server before the machine opens, where given.
        /// </summary>
        private sealed record Feature(Slots.Common.Network.ApiRequests.ApiRequest.Cheat Cheat, Action<MachineConfiguration> Configure,
            Dictionary<string, string> Files, Func<GraphicsSlotGame<ReelsEngine.BaseGame.BaseReelsGame>, Action<GameServer, long>> Watch,
            Func<GameServer, Task> Played = null, Action<GraphicsSlotGame<ReelsEngine.BaseGame.BaseReelsGame>> Starting = null,
            Func<GameServer, IEventAggregator, Func<bool>> Loading = null);

        /// <summary>Opens the machine alone (as the range test opens each) and spins once with the feature's cheat.</summary>
        private static async Task PlayFeatureAsync(int machine, Feature feature)
        {
            using var host = new MiniGameHost();
            host.Game.ScreenManager = new ScreenManager();
            host.Game.MediaProviders.AddProvider(typeof(IResourceProvider), new DefaultResourceProvider());
            host.WritePackage("game_common", new Dictionary<string, string> { ["slot/nre/default_config.json"] = "{}", [$"slot/nre/game_config_{machine}.json"] = "{}" });
            host.WritePackage("game", new Dictionary<string, string>());
            await StartAndSpinAsync(host, machine, Builders[machine], feature);
        }

        [Fact]
        public async Task Slot190_lock_it_link_answer_starts_its_feature_and_the_machine_goes_on_to_idle()
        {
            // Its link icon (11, invented: on no strip) three times on the first row: each a locked stack of the feature.
            // The start's listener lets its awaiter go, as 190's in-game bonus (in no file) would once played.
            await PlayFeatureAsync(190, new Feature(Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Respin, c => c.LockItLinkIcon = 11, null, game =>
            {
                var starts = new LockItLinkStarts();
                ((ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment).EventAggregator.AddListener(starts);
                return (server, bet) =>
                {
                    var start = Assert.Single(starts);
                    Assert.False(start.IsMaxStackSize);
                    Assert.Equal(3, game.ReelsGame.GameEnvironment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>().Stop.CurrentResponse.GetLockItLink().Count);
                };
            }));
        }

        private sealed class LockItLinkStarts : List<ZALVETIA.Machines.Slot.Components.LockItLink.Events.LockItLinkEvents.Start>,
            IListener<ZALVETIA.Machines.Slot.Components.LockItLink.Events.LockItLinkEvents.Start>
        {
            public void Handle(ZALVETIA.Machines.Slot.Components.LockItLink.Events.LockItLinkEvents.Start message)
            {
                Add(message);
                message.Awaiter.Release();
            }
        }

        /// <summary>105's surprise wilds: its scatter (1) and wild (19); the tower's scene and holder.</summary>
        private static Feature Slot105SurpriseWilds(Func<GraphicsSlotGame<ReelsEngine.BaseGame.BaseReelsGame>, Action<GameServer, long>> watch) =>
            new Feature(Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Wild, c => { c.ScatterIcon = 1; c.WildIcon = 19; c.SurpriseWilds = 3; },
                new Dictionary<string, string>
                {
                    ["slot/scene.object"] = "node icons_holder 500x300\ncontrol anim_icons_holder\nsound wild_stop\ncontrol feature_holder",
                    ["slot/feature/scene.object"] = "control tower show\ncontrol oil show",
                }, watch);

        [Fact]
        public async Task Slot105_surprise_wilds_answer_plays_its_oil_tower_and_turns_them_into_wilds()
        {
            await PlayFeatureAsync(105, Slot105SurpriseWilds(game => (server, bet) =>
                {
                    var result = game.ResponseWrapper.SpinResult;
                    Assert.Equal(3, result.wildPositions.Count);
                    var reels = result.viewReels[0].Count;
                    Assert.All(result.wildPositions, cell => Assert.Equal(19, game.ReelsGame.ReelEngine.GetStopedIconIndex(cell % reels, cell / reels)));
                    Assert.Equal(GameServer.StartingBalance - bet + result.winAmount, server.Balance);
                }));
        }

        [Fact]
        public async Task Slot105_surprise_wilds_oil_comes_into_its_holder_alive()
        {
            // The oil is taken out of the tower's scene to play in the holder: it arrives there as it was, not disposed.
            var arrived = new List<bool>();
            await PlayFeatureAsync(105, Slot105SurpriseWilds(game =>
                {
                    var scene = ((ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment).SlotScene;
                    ReelsEngine.V2ToV3Migration.GameComponentExtensions.BfSearch<ContainerNode>(scene, "feature_holder").ComponentAdded += oil => arrived.Add(oil.IsDisposed);
                    return (server, bet) => Assert.Equal(new[] { false }, arrived);
                }));
        }

        [Fact]
        public async Task Slot105_surprise_wilds_scene_and_its_oil_are_disposed_once_played()
        {
            // The tower's scene, loaded anew for each feature, and its oil, moved into the holder, are let go as it ends.
            var loaded = new List<Evtero.Components.GameComponent>();
            await PlayFeatureAsync(105, Slot105SurpriseWilds(game =>
                {
                    var scene = ((ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment).SlotScene;
                    ReelsEngine.V2ToV3Migration.GameComponentExtensions.BfSearch<ContainerNode>(scene, "feature_holder").ComponentAdded += loaded.Add;
                    foreach (var bridge in ReelsEngine.V2ToV3Migration.GameComponentExtensions.GetChildren(scene).OfType<Evtero.Scene.V2ToV3Migration.SceneObject2Node>())
                        if (bridge.Node is ContainerNode container)
                            container.ComponentAdded += loaded.Add;
                    return (server, bet) =>
                    {
                        Assert.Equal(new[] { "oil", "root" }, loaded.Select(node => node.Id).Order());
                        Assert.All(loaded, node => Assert.True(node.IsDisposed, node.Id));
                    };
                }));
        }

        [Fact]
        public async Task Slot98_super_stack_answer_shows_its_multiplier_over_the_stack()
        {
            // Its first reel all nines, under the line cheat's nines: a stack of multiplier 2.
            await PlayFeatureAsync(98, new Feature(Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Line, c => { c.SuperStackMultiplier = 2; c.Reels[0] = Enumerable.Repeat(9, 3).ToList(); },
                new Dictionary<string, string> { ["slot/scene.object"] = "node icons_holder 500x300\ntext stacked_animation" }, game => (server, bet) =>
                {
                    var stack = Assert.Single(game.ResponseWrapper.SpinResult.superStacks);
                    Assert.Equal(2, stack.Multiplier);
                    // (The placeholder shows "x2" while the stack plays, then hides.)
                    var placeholder = game.BfSearch<Evtero.Components.GameComponent>("stacked_animation");
                    Assert.Equal("x2", (placeholder as Evtero.Scene.V2.BitmapTextSceneObject)?.Text ?? ((Evtero.Scene.V3.BitmapTextNode)placeholder).TextRenderer.Text);
                    Assert.False(placeholder.Visible);
                }));
        }

        [Fact]
        public async Task Slot58_phoenix_icon_on_its_last_reel_plays_its_phoenix_and_the_machine_goes_on_to_idle()
        {
            // Its phoenix's icon (2) down its last reel, under the line cheat's nines: the phoenix over the reel plays, the
            // spin's end waiting on it; the next spin empties it.
            await PlayFeatureAsync(58, new Feature(Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Line, c => c.Reels[4] = Enumerable.Repeat(2, 4).ToList(),
                null, game => (server, bet) =>
                {
                    Assert.Contains(game.ResponseWrapper.SpinResult.viewReels, row => row[4] == 2);
                    var scene = ((ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment).SlotScene;
                    Assert.Equal("anim", ReelsEngine.V2ToV3Migration.GameComponentExtensions.FindById<ControlNode>(scene, "wild_phoenix").StateMachine.GetActiveStates().FirstOrDefault()?.Id);
                    Assert.Equal(GameServer.StartingBalance - bet + game.ResponseWrapper.SpinResult.winAmount, server.Balance);
                }));
        }

        [Theory]
        [InlineData(false, false)]
        [InlineData(true, false)]
        [InlineData(false, true)]
        public async Task Slot114_stack_of_one_icon_plays_its_big_video_over_the_stack_before_its_lines(bool autoSpins, bool freeSpins)
        {
            // Its reels 1 to 3 all nines, under the line cheat's nines: a stack of 3 by 3 at reel 1, whose video ("3_3" of icon 9)
            // plays over it, then is taken off (in auto spins too, and on the scatter's spin that wins one free spin, on reel 0,
            // and in that free spin).
            using var host = RangeHost();
            var videos = new List<ControlNode>();
            var states = new List<string>();
            await StartAndSpinAsync(host, 114, Builders[114], new Feature(freeSpins ? Slots.Common.Network.ApiRequests.ApiRequest.Cheat.FreeSpin : Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Line, c =>
                {
                    for (var reel = 1; reel <= 3; reel++) c.Reels[reel] = Enumerable.Repeat(9, 3).ToList();
                    // (No nine or scatter on reels 0 and 4 but the cheat's: no other win, stack or free spin.)
                    foreach (var reel in new[] { 0, 4 }) c.Reels[reel].RemoveAll(icon => icon == 9 || icon == c.ScatterIcon);
                    (c.ScattersForFreeSpins, c.FreeSpinsWon, c.ScatterGame) = freeSpins ? (1, 1, false) : (c.ScattersForFreeSpins, c.FreeSpinsWon, c.ScatterGame);
                },
                new Dictionary<string, string> { ["slot/scene.object"] = "node icons_holder 500x300\nnode big_video_holder", ["slot/icons/icon_9/3_3.object"] = "control root play default" }, game =>
                {
                    var environment = (ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment;
                    environment.SlotState.SetAutospins(autoSpins);
                    var holder = ReelsEngine.V2ToV3Migration.GameComponentExtensions.BfSearch<ContainerNode>(environment.SlotScene, "big_video_holder");
                    holder.ComponentAdded += video =>
                    {
                        videos.Add((ControlNode)video);
                        ((ControlNode)video).StateMachine.EventPosted += e => states.Add(((Evtero.Events.ParamEvent<string>)e).Param);
                    };
                    return (server, bet) =>
                    {
                        host.RunUntil(() => holder.Children.Count == 0, "the big video is taken off");
                        Assert.Equal(freeSpins ? 2 : 1, videos.Count);
                        Assert.All(videos, video => Assert.Equal(game.ReelsGame.ReelEngine.InternalConfig.SymbolSize.X, Evtero.Ext.GameComponentExtensions.GetTransformModel(video).Position.X));
                        Assert.Equal(new[] { "play", "default" }, states.Distinct());
                        Assert.Equal(GameServer.StartingBalance - bet + game.ResponseWrapper.SpinResult.winAmount, server.Balance);
                    };
                }));
        }

        [Fact]
        public async Task Slot107_free_spins_icons_across_its_row_hold_its_stop_until_their_anticipation_sound_ends()
        {
            // Its free spins' icon (1) on every cell of its three reels: three across its free spins engine's row, the last one's
            // anticipation sound waited on as the reels stop.
            await PlayFeatureAsync(107, new Feature(default, c => c.Reels = c.Reels.Select(strip => strip.Select(_ => 1).ToList()).ToList(), null, game =>
            {
                var ended = 0;
                var sound = ReelsEngine.V2ToV3Migration.GameComponentExtensions.BfSearch<Evtero.Scene.V2.SoundPlayerSceneObject>(
                    ((ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment).SoundsScene, "anticipationSound_1_2");
                sound.Player.PlayingFinished += () => ended++;
                return (server, bet) => Assert.Equal(1, ended);
            }));
        }

        /// <summary>Machine 51's anticipation: a reel that shows the icon its config anticipates plays its frame and the frame's video.</summary>
        [Fact]
        public async Task Slot51_reels_that_show_its_anticipated_scatter_play_their_frame_and_its_video()
        {
            // (The reels engine's configs are kept by machine for the process: 51's, which other tests give none of its
            // anticipation, is read anew for this one and after it.)
            var configs = (System.Collections.IDictionary)typeof(ZALVETIA.Machines.VideoSlot.VideoSlot.ReelsEngineConfigManager)
                .GetField("sm_configs", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            configs.Remove(51);
            try
            {
                // Its first two reels all scatters (10), the others none: each of the two anticipates the third.
                await PlayFeatureAsync(51, new Feature(default, c => c.Reels = c.Reels.Select((strip, reel) => reel < 2 ? strip.Select(_ => 10).ToList()
                    : strip.Where(icon => icon != 10).ToList()).ToList(), null, game =>
                {
                    var started = new List<string>();
                    foreach (var frame in new[] { "reel_1_anticipation_0", "reel_1_anticipation_0_video" })
                    {
                        var scene = ((ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment).SlotScene;
                        ReelsEngine.V2ToV3Migration.GameComponentExtensions.FindById<ControlNode>(scene, frame).StateMachine
                            .FindStateById<Evtero.Fsm.BaseState>("start").Entered += () => started.Add(frame);
                    }
                    return (server, bet) => Assert.Equal(new[] { "reel_1_anticipation_0", "reel_1_anticipation_0_video" }, started.Distinct().OrderBy(frame => frame));
                }));
            }
            finally
            {
                configs.Remove(51);
            }
        }

        /// <summary>
        /// Machine 175's anticipation: its first two reels all its anticipated scatter (10), the others none, the reels that may
        /// still bring the third (2 and 3) speed up to the anticipated speed before they stop (its own velocity action); the others keep theirs.
        /// </summary>
        [Fact]
        public async Task Slot175_reels_that_may_bring_its_anticipated_scatter_speed_up_before_their_stop()
        {
            var configs = (System.Collections.IDictionary)typeof(ZALVETIA.Machines.VideoSlot.VideoSlot.ReelsEngineConfigManager)
                .GetField("sm_configs", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            configs.Remove(175);
            try
            {
                await PlayFeatureAsync(175, new Feature(default, c => c.Reels = c.Reels.Select((strip, reel) => reel < 2 ? strip.Select(_ => 10).ToList()
                    : strip.Where(icon => icon != 10).ToList()).ToList(), null, game =>
                {
                    // (each reel's speeds its symbols reach, in the engine's units a frame)
                    var engine = game.ReelsGame.ReelEngine;
                    var reels = engine.EntitiesEngine.GetComponentIndex(ReelsEngine.Components.ComponentNames.ReelIndex);
                    var velocities = engine.EntitiesEngine.GetComponentIndex(ReelsEngine.Components.ComponentNames.Velocity);
                    var speeds = new List<(int Reel, float Speed)>();
                    engine.EntityAccelerated += entity => speeds.Add((entity.Get<int>(reels), entity.Get<Evtero.Vector2D>(velocities).Y));
                    return (server, bet) =>
                    {
                        var fastest = speeds.Max(speed => speed.Speed);
                        Assert.Equal(new[] { 2, 3 }, speeds.Where(speed => speed.Speed == fastest).Select(speed => speed.Reel).Distinct().Order());
                    };
                }));
            }
            finally
            {
                configs.Remove(175);
            }
        }

        /// <summary>A win's random multiplier (the server's): the machine plays it over the win, pays the multiplied win and tells it.</summary>
        [Theory]
        [InlineData(113)] // its character shoots the multipliers up to it, which flies to the footer
        [InlineData(184)] // its multipliers' panel shows it before the win
        [InlineData(146)] // its popup shows it (its scene starts in its default state), then flies to the footer
        public async Task A_wins_random_multiplier_plays_over_it_and_the_machine_returns_to_idle(int machine)
        {
            using var host = RangeHost();
            // (146's big and mega win popups too, which a multiplied win may call)
            var popup = machine == 146 ? new Dictionary<string, string> { ["slot/popups/multiplayer/scene.object"] = "control root *default hide\ncontrol mult_fly\ntext multiplier @mult_fly",
                ["slot/popups/bigwin/scene.object"] = "control root show", ["slot/popups/megawin/scene.object"] = "control root show" } : null;
            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Line, c => c.RandomMultiplier = 3, popup, game =>
            {
                var popups = new ShownPopups();
                ((ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment).EventAggregator.AddListener(popups);
                return (server, bet) =>
                {
                    var result = game.ResponseWrapper.SpinResult;
                    Assert.Equal(3, result.randomEventMultiplier);
                    if (machine == 146)
                        Assert.Equal("x3", Assert.Single(popups));
                    // (113's character runs in behind its door as the reels stop, the controls held as over a popup.)
                    if (machine == 113)
                        Assert.Equal(1, popups.Opened);
                    if (machine == 184)
                        Assert.Equal("winx3", ReelsEngine.V2ToV3Migration.GameComponentExtensions.FindById<Evtero.Scene.V2.SceneObject>(
                            ((ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment).SlotScene, "multiplayers").StateMachine.GetActiveStates().First().Id);
                    Assert.Equal(GameServer.StartingBalance - bet + result.winAmount, server.Balance);
                    host.RunUntil(() => result.winAmount.ToString("N0") == game.FooterComponent.Footer.SlotFooter.WinText.TextRenderer.Text, $"machine {machine}'s footer shows the multiplied win");
                    // (and goes on showing it: nothing told after puts the win without the multiplier back)
                    var frames = 0;
                    host.RunUntil(() => ++frames > 10, "the frames after");
                    Assert.Equal(result.winAmount.ToString("N0"), game.FooterComponent.Footer.SlotFooter.WinText.TextRenderer.Text);
                };
            }));
        }

        /// <summary>
        /// Machine 184's game stage (the server's, moved on as its progressive's bar fills): its jackpot panel shows the
        /// stage's own jackpots (its config's ids for the stage), counted up to them after the spin that moves it on, and the
        /// machine is back in idle.
        /// </summary>
        [Fact]
        public async Task Slot184_game_stage_shows_its_jackpots_on_the_panel_and_the_machine_returns_to_idle()
        {
            using var host = RangeHost();
            // Two stages of four jackpots (1 to 4 and 5 to 8, its test config's), each its id's ten times the total bet; its
            // fifth reel all progressive icons (20) under the line cheat's row: the two shown fill a bar of two.
            await StartAndSpinAsync(host, 184, Builders[184], new Feature(Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Line, c =>
            {
                c.GameStages = 2;
                c.ProgressiveSize = 2;
                c.ProgressiveIds = Enumerable.Range(1, 8).ToList();
                c.ProgressiveMultipliers = c.ProgressiveIds.ToDictionary(id => id, id => 10.0 * id);
                c.Reels[4] = Enumerable.Repeat(20, 3).ToList();
            }, null, game =>
            {
                string[] Shown() => Enumerable.Range(0, 4).Select(jackpot => game.BfSearch<Evtero.Scene.V2.SceneObject>($"jackpot_{jackpot}")
                    .FindById<Evtero.Scene.V2.BitmapTextSceneObject>("text").TextRenderer.Text).ToArray();
                var start = Shown();
                return (server, bet) =>
                {
                    string[] Jackpots(int first) => Enumerable.Range(first, 4).Select(id => (bet * 10 * id).ToString("N0")).ToArray();
                    Assert.Equal(Jackpots(1), start);
                    Assert.Equal(1, game.ResponseWrapper.SpinResult.gameStage);
                    host.RunUntil(() => Shown().SequenceEqual(Jackpots(5)), "184's panel shows its second stage's jackpots");
                };
            }));
        }

        /// <summary>
        /// A machine's jackpot icons win its jackpot (113's doubloons, 13): a spin that shows enough of them (the stand-in's
        /// JackpotIconsToWin, 113's config's least, five: two reels of three) tells its first jackpot won (its checkpoints: ten
        /// times the total bet and the prize pool); its counter and the icons play, then its popup shows the jackpot and the count
        /// its panel gives until its back button, the slot is told the jackpot and the spin's win once, and the machine is back in
        /// idle, its footer showing both.
        /// </summary>
        [Theory]
        [InlineData(113, 13, 5, 2, "6")] // its doubloons, counted
        [InlineData(141, 13, 4, 2, "12")] // its doubloons over its engines' view (two reels of six), counted
        [InlineData(151, 5, 5, 3, "1")] // no jackpot icons of its own (its helper's): the server's icon, 5, on three reels, its lines' big (or mega) win too; its popup names the jackpot's id
        [InlineData(177, 13, 6, 2, "1")] // its platinum rapid fire icons; its popup names the jackpot's id
        public async Task Jackpot_icons_win_the_machines_jackpot_shown_in_its_popup_and_paid_once(int machine, int icon, int jackpots, int reels, string count)
        {
            using var host = RangeHost();
            var files = new Dictionary<string, string> { ["slot/popups/doubloon_jackpot/scene.object"] = "button back_button\ntext total_win_text\ntext doubloon_count",
                ["slot/popups/bigwin/scene.object"] = "control root show", ["slot/popups/megawin/scene.object"] = "control root show" };
            void Configure(MachineConfiguration c)
            {
                c.ProgressiveIds = Enumerable.Range(1, jackpots).ToList();
                c.ProgressiveIcons = new List<int> { icon };
                c.ProgressiveMultipliers = new Dictionary<int, double> { [1] = 10 };
                c.JackpotIconsToWin = 5;
                for (var reel = 0; reel < reels; reel++)
                {
                    c.Reels[reel] = Enumerable.Repeat(icon, c.Rows).ToList();
                }
            }

            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(default, Configure, files, null), (server, game, bet) =>
            {
                var environment = (ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment;
                var popups = new Popups();
                environment.EventAggregator.AddListener(popups);
                var stateMachine = environment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
                host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
                Action back = null;
                host.RunUntil(() => popups.Count == 1 && (back = FindButton(host.Game, "back_button")) != null, "the jackpot's popup shows");
                // (The jackpot: what the server paid beyond the spin's lines.)
                var win = game.ResponseWrapper.SpinResult.winAmount;
                var jackpot = server.Balance - (GameServer.StartingBalance - bet + win);
                Assert.True(jackpot > 10 * bet, $"the jackpot paid {jackpot:N0}");
                string Text(string id) => ReelsEngine.V2ToV3Migration.GameComponentExtensions.GetFormattedTextLine(ReelsEngine.V2ToV3Migration.GameComponentExtensions.BfSearch(popups[0], id)).Text;
                Assert.Equal(jackpot.ToString("#,0", System.Globalization.CultureInfo.InvariantCulture), Text("total_win_text"));
                Assert.Equal(count, Text("doubloon_count"));
                host.OnGameThread(back);
                host.RunUntil(() => stateMachine.ActiveStateIs(stateMachine.Idle.Id) && (jackpot + win).ToString("N0") == game.FooterComponent.Footer.SlotFooter.WinText.TextRenderer.Text,
                    "the machine is back in idle, its footer showing the jackpot and the spin's win");
                Assert.Equal(server.Balance, environment.GameSession.CurrentCoins);
            });
        }

        /// <summary>
        /// Machine 177's wheel's jackpot sector (the stand-in's WheelJackpot: its platinum jackpot, 6, fifty times the total bet):
        /// a cheat's scatters open its wheel, turned by its start button, which stops on the jackpot; its popup shows the platinum
        /// counter's value until its back button, the scatter ends with the jackpot and the spin's win told once, and the machine is
        /// back in idle.
        /// </summary>
        [Fact]
        public async Task Slot177_wheels_jackpot_sector_wins_its_platinum_jackpot_shown_in_its_popup_and_paid_once()
        {
            const int machine = 177;
            using var host = RangeHost();
            var files = new Dictionary<string, string> { ["slot/popups/doubloon_jackpot/scene.object"] = "button back_button\ntext total_win_text\ntext doubloon_count" };
            void Configure(MachineConfiguration c)
            {
                c.ProgressiveIds = Enumerable.Range(1, 6).ToList();
                c.ProgressiveIcons = new List<int> { 13 };
                c.ProgressiveMultipliers = new Dictionary<int, double> { [6] = 50 };
                c.WheelJackpot = 6;
                c.MiniGameId = 14;
                c.ScattersForFreeSpins = 3;
                c.FreeSpinsWon = 0;
                c.BonusPrizes = c.BonusDrawnFrom = 8;
                c.Reels = c.Reels.Select(strip => Enumerable.Repeat(1, strip.Count).ToList()).ToList();
            }

            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(default, Configure, files, null), (server, game, bet) =>
            {
                var environment = (ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment;
                var popups = new Popups();
                environment.EventAggregator.AddListener(popups);
                var stateMachine = environment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
                environment.CheatArea.LastCheat = Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Scatter;
                host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
                Action start = null;
                host.RunUntil(() => (start = FindButton(host.Game, "start_button")) != null, "the wheel's start button shows");
                host.OnGameThread(start);
                Action back = null;
                host.RunUntil(() => popups.Count == 2 && (back = FindButton(host.Game, "back_button")) != null, "the jackpot's popup shows over the wheel's");
                var jackpot = 50 * bet;
                string Text(string id) => ReelsEngine.V2ToV3Migration.GameComponentExtensions.GetFormattedTextLine(ReelsEngine.V2ToV3Migration.GameComponentExtensions.BfSearch(popups[1], id)).Text;
                Assert.Equal(jackpot.ToString("#,0", System.Globalization.CultureInfo.InvariantCulture), Text("total_win_text"));
                host.OnGameThread(back);
                var win = game.ResponseWrapper.SpinResult.winAmount + jackpot;
                Assert.Equal(GameServer.StartingBalance - bet + win, server.Balance);
                host.RunUntil(() => stateMachine.ActiveStateIs(stateMachine.Idle.Id) && win.ToString("N0") == game.FooterComponent.Footer.SlotFooter.WinText.TextRenderer.Text,
                    "the machine is back in idle, its footer showing the jackpot and the spin's win");
                Assert.Equal(server.Balance, environment.GameSession.CurrentCoins);
            });
        }

        /// <summary>
        /// Machine 182's bet change with bugs on its reels (a spin's bugs on a wild, 13, down its last reel, which stay for the next
        /// spin: the stand-in's sticky wilds after paid spins): the footer's bet increase, or its feature blast's button (the blast's
        /// bet, its second), first asks in its change-bet popup (on its jackpot popup): cancelled, the bet stays; asked again and
        /// confirmed by its back button, the bet changes.
        /// </summary>
        [Theory]
        [InlineData("increase_button")]
        [InlineData("featureBlastButton")]
        public async Task Slot182_bet_change_with_bugs_on_its_reels_asks_first_in_its_popup(string button)
        {
            const int machine = 182;
            using var host = RangeHost();
            var files = new Dictionary<string, string> { ["slot/popups/change_bet/scene.object"] = "button back_button\nbutton cancel_button\ntext total_win_text" };
            void Configure(MachineConfiguration c)
            {
                c.StickyWildIcon = 13;
                c.StickyWildsInPaidSpins = true;
                c.Reels[4] = Enumerable.Repeat(13, c.Rows).ToList();
            }

            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(default, Configure, files, null), (server, game, bet) =>
            {
                var environment = (ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment;
                var popups = new Popups();
                environment.EventAggregator.AddListener(popups);
                var stateMachine = environment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
                var spins = 0;
                stateMachine.MakeRequest.ParamedEntered += (_, _) => spins++;
                host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
                host.RunUntil(() => spins == 1 && stateMachine.ActiveStateIs(stateMachine.Idle.Id), "the spin leaves its bugs and the machine is idle");
                Assert.Equal(server.Configuration(machine).Rows, game.ResponseWrapper.SpinResult.restoredIconsIndexes.Count);
                foreach (var (answer, shown) in new[] { ("cancel_button", 1), ("back_button", 2) })
                {
                    Action press = null;
                    host.RunUntil(() => (press = button == "increase_button" ? game.FooterComponent.Footer.SlotFooter.IncreaseButton.DoClick : FindButton(host.Game, button)) != null,
                        $"the {button} shows");
                    host.OnGameThread(press);
                    Action found = null;
                    host.RunUntil(() => popups.Count == shown && (found = FindButton(host.Game, answer)) != null, "the change-bet popup shows");
                    Assert.Equal(bet, game.FooterComponent.Footer.TotalBet);
                    host.OnGameThread(found);
                }
                host.RunUntil(() => game.FooterComponent.Footer.TotalBet > bet, "the bet changes once confirmed");
                Assert.Equal(2, popups.Count);
            });
        }

        /// <summary>
        /// Machine 213's bet change: the footer's bet increase first asks in its change-bet popup, once: cancelled, the bet stays;
        /// asked again, the popup having been shown, the bet changes at once.
        /// </summary>
        [Fact]
        public async Task Slot213_bet_change_asks_once_in_its_change_bet_popup()
        {
            const int machine = 213;
            using var host = RangeHost();
            // (its start popup, which plays as it starts)
            var files = new Dictionary<string, string> { ["slot/popups/change_bet/scene.object"] = "button ok_button\nbutton cancel_button",
                ["slot/popups/start-slot/scene.object"] = "control root anim" };
            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(default, _ => { }, files, null), (server, game, bet) =>
            {
                Action cancel = null;
                host.OnGameThread(game.FooterComponent.Footer.SlotFooter.IncreaseButton.DoClick);
                host.RunUntil(() => (cancel = FindButton(host.Game, "cancel_button")) != null, "the change-bet popup shows");
                Assert.Equal(bet, game.FooterComponent.Footer.TotalBet);
                host.OnGameThread(cancel);
                host.RunUntil(() => FindButton(host.Game, "cancel_button") == null, "the popup closes");
                Assert.Equal(bet, game.FooterComponent.Footer.TotalBet);
                host.OnGameThread(game.FooterComponent.Footer.SlotFooter.IncreaseButton.DoClick);
                host.RunUntil(() => game.FooterComponent.Footer.TotalBet > bet, "the bet changes at once");
                Assert.Null(FindButton(host.Game, "cancel_button"));
            });
        }

        /// <summary>
        /// Machine 213's rocks (the answer's sticky states, `STICKY_STATES`, of cell 0): a spin's new rock lands over its cell as reel
        /// 0 stops; the next spin's answer breaks it fully (its delete state), and as the spin after begins it blows and goes, its
        /// particle flying to the bag, which collects it and shows the answer's rocks in it.
        /// </summary>
        [Fact]
        public async Task Slot213_rocks_land_break_and_blow_their_particles_into_the_bag()
        {
            const int machine = 213;
            using var host = RangeHost();
            // (its start popup, which plays as it starts; its rocks' scene, the landing, state and blow states theirs; its particle's)
            var files = new Dictionary<string, string> { ["slot/popups/start-slot/scene.object"] = "control root anim",
                ["slot/overlay_icons/icon_13.object"] = "control root landing state_13 state_14 state_15 blow", ["slot/particles/particle.object"] = "control root show hide" };
            static List<object> Rock(string state) => new List<object> { new Dictionary<string, object> { ["PositionId"] = 0, ["RockState"] = state } };
            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(default, _ => { }, files, null), (server, game, bet) =>
            {
                var environment = (ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment;
                var stateMachine = environment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
                var rocks = ReelsEngine.V2ToV3Migration.GameComponentExtensions.FindById<Evtero.Scene.V3.AbstractNode>(environment.SlotScene, "icons_additional_regular_holder");
                var bag = ReelsEngine.V2ToV3Migration.GameComponentExtensions.GetStateMachine(
                    ReelsEngine.V2ToV3Migration.GameComponentExtensions.FindById<Evtero.Components.GameComponent>(environment.SlotScene, "bag"));
                var collected = 0;
                foreach (var state in bag.FindAllStatesById<Evtero.Fsm.AbstractState>("collect"))
                    state.Entering += () => collected++;
                var spins = 0;
                stateMachine.MakeRequest.ParamedEntered += (_, _) => spins++;
                void Spin(string what)
                {
                    var spin = spins + 1;
                    host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
                    host.RunUntil(() => spins == spin && stateMachine.ActiveStateIs(stateMachine.Idle.Id), what);
                }
                server.Configuration(machine).Features["STICKY_STATES"] = Rock("JUST_ADDED");
                Spin("the rock lands and the machine is idle");
                var rock = Assert.Single(rocks.Children);
                Assert.True(rock.Visible);
                Assert.Equal("landing", ReelsEngine.V2ToV3Migration.GameComponentExtensions.GetStateMachine(rock).GetActiveStates().First().Id);
                server.Configuration(machine).Features["STICKY_STATES"] = Rock("FULL_BROKEN");
                Spin("the rock breaks and the machine is idle");
                Assert.Same(rock, Assert.Single(rocks.Children));
                Assert.Equal("state_15", ReelsEngine.V2ToV3Migration.GameComponentExtensions.GetStateMachine(rock).GetActiveStates().First().Id);
                Assert.Equal(0, collected);
                (server.Configuration(machine).Features["STICKY_STATES"], server.Configuration(machine).Features[SpinResponseExtensions.CountFeatureType]) =
                    (new List<object>(), new List<object> { new Dictionary<string, object> { ["count"] = 1 } });
                Spin("the rock blows as the spin begins and the machine is idle");
                host.RunUntil(() => collected == 1, "the bag collects the rock's particle");
                Assert.Empty(rocks.Children);
                Assert.Equal("size_1", bag.GetActiveStates().First().Id);
            });
        }

        /// <summary>
        /// Machine 222's flying icons (its multiplier, scatter and jackpot landing icons): a spin that shows its scatter (11) down
        /// its first reel flies each one's particle from its cell to the flights' end, in the flights' holder, which they leave
        /// once all have landed, and tells the landing.
        /// </summary>
        [Fact]
        public async Task Slot222_landed_scatters_fly_their_particles_to_the_flights_end()
        {
            const int machine = 222;
            using var host = RangeHost();
            var files = new Dictionary<string, string>
            {
                ["slot/scene.object"] = OwnFiles[machine]["slot/scene.object"] + "\ncontrol fly_end_holder",
                ["slot/particles/particle.object"] = "control root show hide",
                ["slot/popups/start-slot/scene.object"] = "control root anim",
            };
            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(default, c => c.Reels[0] = Enumerable.Repeat(11, 5).ToList(), files, null), (server, game, bet) =>
            {
                var environment = (ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment;
                var stateMachine = environment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
                var holder = ReelsEngine.V2ToV3Migration.GameComponentExtensions.FindById<Evtero.Scene.V3.AbstractNode>(environment.SlotScene, "fly_holder");
                var landed = new RockCollects();
                environment.EventAggregator.AddListener(landed);
                var flying = 0;
                host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
                host.RunUntil(() => (flying = Math.Max(flying, holder.Children.Count)) > 0 && landed.Count == 1 && stateMachine.ActiveStateIs(stateMachine.Idle.Id),
                    "the scatters' particles fly and land, and the machine is idle");
                Assert.Equal(game.ResponseWrapper.SpinResult.viewReels.Count(row => row[0] == 11), flying);
                Assert.Empty(holder.Children);
                Assert.Equal(GameServer.StartingBalance - bet + game.ResponseWrapper.SpinResult.winAmount, server.Balance);
            });
        }

        /// <summary>
        /// Machine 222's wild reel: a spin that shows its wild (20) down its middle reel turns each of its replaceable icons (5,
        /// its config's) into its normal landing icon (19) with its transition, and the machine goes on to idle.
        /// </summary>
        [Fact]
        public async Task Slot222_wild_middle_reel_turns_its_replaceable_icons_into_its_normal_icon()
        {
            // (The wild cheat, of no surprise wilds, leaves the dealt view whole.)
            await PlayFeatureAsync(222, new Feature(Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Wild, c =>
            {
                c.Reels[2] = Enumerable.Repeat(20, 5).ToList();
                c.Reels[4] = Enumerable.Repeat(5, 5).ToList();
            }, new Dictionary<string, string> { ["slot/popups/start-slot/scene.object"] = "control root anim" }, game => (server, bet) =>
            {
                var rows = game.ResponseWrapper.SpinResult.viewReels;
                Assert.Contains(rows, row => row[4] == 5);
                for (var row = 0; row < rows.Count; row++)
                    Assert.Equal(rows[row][4] == 5 ? 19 : rows[row][4], game.ReelsGame.ReelEngine.GetStopedIconIndex(4, row));
                Assert.Equal(GameServer.StartingBalance - bet + game.ResponseWrapper.SpinResult.winAmount, server.Balance);
            }));
        }

        private sealed class RockCollects : List<ZALVETIA.Machines.Slot.Slot.Slot213.Events.CollectRockAnimationEvent>,
            IListener<ZALVETIA.Machines.Slot.Slot.Slot213.Events.CollectRockAnimationEvent>
        {
            public void Handle(ZALVETIA.Machines.Slot.Slot.Slot213.Events.CollectRockAnimationEvent message) => Add(message);
        }

        /// <summary>
        /// Machine 151's feature blast button raises the bet to the blast's (the stand-in's second denomination feature, bet 1)
        /// on its lines at once, as the common feature blast panel changes it.
        /// </summary>
        [Fact]
        public async Task Slot151_feature_blast_button_raises_the_bet_to_the_blasts()
        {
            const int machine = 151;
            using var host = RangeHost();
            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(default, _ => { }, null, null), (server, game, bet) =>
            {
                var betManager = ((ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment).BetManager;
                Action press = null;
                host.RunUntil(() => (press = FindButton(host.Game, "featureBlastButton")) != null, "the blast button shows");
                host.OnGameThread(press);
                host.RunUntil(() => game.FooterComponent.Footer.TotalBet != bet, "the bet changes");
                Assert.Equal(betManager.GetBetValue(1) * betManager.LinesCount, game.FooterComponent.Footer.TotalBet);
            });
        }

        /// <summary>
        /// 237's key indicator: below its denomination's bet the character shows with its start bubble; its button raises the
        /// bet to the denomination's and the tooltip turns to the key counter, which tells the start's keys.
        /// </summary>
        [Fact]
        public async Task Slot237_key_indicators_button_raises_the_bet_to_the_denominations_and_shows_the_keys()
        {
            const int machine = 237;
            using var host = RangeHost();
            await StartAndSpinAsync(host, machine, Builders[machine], play: (server, game, bet) =>
            {
                var nodes = game.Children.OfType<Evtero.Scene.V2.SceneObject>().SelectMany(scene => scene.FindByType<Evtero.Scene.V2ToV3Migration.SceneObject2Node>()).ToList();
                T Node<T>(string id) where T : Evtero.Scene.V3.AbstractNode => nodes.Select(scene => scene.Node.BfSearch<T>(id)).First(node => node != null);
                var toKeys = false;
                foreach (var state in Node<Evtero.Scene.V3.ControlNode>("keys_tooltip").StateMachine.FindAllStatesById<Evtero.Fsm.AbstractState>("transition_to_key_counter"))
                    state.Entering += () => toKeys = true;
                var betManager = ((ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment).BetManager;
                var keys = game.ResponseWrapper.REStartGameResponse.SpinResponse.GetProgressiveState(0);
                Action press = null;
                host.RunUntil(() => (press = FindButton(host.Game, "key_tooltip_btn")) != null, "the key button shows");
                host.OnGameThread(press);
                host.RunUntil(() => game.FooterComponent.Footer.TotalBet != bet && toKeys, "the bet changes and the key counter shows");
                Assert.Equal(betManager.GetBetValue(1) * betManager.LinesCount, game.FooterComponent.Footer.TotalBet);
                Assert.Equal($"{keys.currentProgress}/{keys.progressiveSize}", Node<Evtero.Scene.V3.AbstractTextRendererNode>("key_counter_txt").TextRenderer.Text);
            });
        }

        /// <summary>
        /// 163's monster book: its button opens the popup on the game's fresh state (the test's book told by the stand-in, one page of two cards,
        /// the second bought and showing its item, and the gems), each card's price and state shown; its close button closes it,
        /// the button is back and the machine in idle.
        /// </summary>
        [Fact]
        public async Task Slot163_monster_book_button_shows_the_book_and_the_gems_until_closed()
        {
            const int machine = 163;
            using var host = RangeHost();
            void Configure(MachineConfiguration c)
            {
                c.Features["BOOK"] = new List<object> { new Dictionary<string, object> { ["currentPage"] = 0, ["pages"] = new[] { new Dictionary<string, object>
                    { ["locked"] = false, ["cardPrices"] = new[] { 10, 30 }, ["selectedCardIndexes"] = new[] { 1 }, ["selectedCardIds"] = new[] { 7 } } } } };
                c.Features["ADDITIONAL_ITEMS"] = new List<object> { 25 };
            }
            // (One page: the placeholder's book state machine counts its resting state as a page.)
            var files = new Dictionary<string, string>
            {
                ["slot/popups/monstersbook/scene.object"] = "control book_main\ntext gems_count_txt @book_main\ntext win_text @book_main\nsound album_locked @book_main\n"
                    + "control start_fs show @book_main\ncontrol anim_win_box show @book_main\ncontrol no_gems_popup show hide @book_main\nbutton cont_button @no_gems_popup\n"
                    + "control tutorial_arrow show hide @book_main\nbutton btn_close_book @book_main\nbutton back_button up dis @book_main\nbutton next_button up dis @book_main\n"
                    + "control page0 active dis @book_main\ncontrol monster default static ~anim @page0\n"
                    + string.Join("\n", Enumerable.Range(0, 2).Select(card => $"button card_{card} static up dis win @page0\ntext card_gem_txt @card_{card}\n"
                        + $"control card_side monster_7 @card_{card}\nnode card_bounds 200x300 @card_{card}")),
            };
            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(default, Configure, files, null), (server, game, bet) =>
            {
                var environment = (ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment;
                var stateMachine = environment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
                var popups = new Popups();
                environment.EventAggregator.AddListener(popups);
                Action open = null;
                host.RunUntil(() => (open = FindButton(host.Game, "btn_book")) != null, "the book's button shows");
                host.OnGameThread(open);
                Action close = null;
                host.RunUntil(() => popups.Count == 1 && (close = FindButton(host.Game, "btn_close_book")) != null, "the book shows");
                Assert.Null(FindButton(host.Game, "btn_book"));
                var book = (ContainerNode)popups[0];
                string Text(string id, string card = null) => (card == null ? book : book.BfSearch<ContainerNode>(card)).BfSearch<Evtero.Scene.V3.AbstractTextRendererNode>(id).TextRenderer.Text;
                string State(string id, string card = null) => (card == null ? book : book.BfSearch<ContainerNode>(card)).BfSearch<ControlNode>(id).StateMachine.GetActiveStates().First().Id;
                Assert.Equal(("25", "10", "30", "0"), (Text("gems_count_txt"), Text("card_gem_txt", "card_0"), Text("card_gem_txt", "card_1"), Text("win_text")));
                Assert.Equal(("up", "static", "monster_7", "active"), (State("card_0"), State("card_1"), State("card_side", "card_1"), State("page0")));
                host.OnGameThread(close);
                host.RunUntil(() => FindButton(host.Game, "btn_close_book") == null && FindButton(host.Game, "btn_book") != null, "the book closes and its button is back");
                Assert.True(stateMachine.ActiveStateIs(stateMachine.Idle.Id));
            });
        }

        /// <summary>The multiplier texts of the popups shown (older scenes) as they show.</summary>
        private sealed class ShownPopups : List<string>, IListener<ZALVETIA.Machines.Slot.Events.SlotEvents.ShowNormalEvent>,
            IListener<ZALVETIA.Machines.Slot.Events.SlotEvents.PopupIsOpened>
        {
            public int Opened;

            public void Handle(ZALVETIA.Machines.Slot.Events.SlotEvents.PopupIsOpened message) => Opened++;

            public void Handle(ZALVETIA.Machines.Slot.Events.SlotEvents.ShowNormalEvent message)
            {
                if ((message.SceneObject as Evtero.Scene.V2.SceneObject)?.BfSearch<Evtero.Scene.V2.BitmapTextSceneObject>("multiplier") is { } text)
                    Add(text.TextRenderer.Text);
            }
        }

        /// <summary>A spin's random wilds (the Wild cheat's, told as the spin's wild icon info): the machine plays them and is back in idle with the win paid and told.</summary>
        [Theory]
        [InlineData(55)] // its mammoth shows over the game and the slot's sides shake
        [InlineData(236)] // its random wilds stand on their cells until the next spin
        [InlineData(142)] // its random wilds (its wilds 15 to 23, told in the view: 17) take the frog's falling coins and turn into its wild, 12
        public async Task A_spins_random_wilds_play_and_the_machine_returns_to_idle(int machine)
        {
            using var host = RangeHost();
            // (142's: two on a view of its best paying icon, 9, which wins on a straight line that neither stands on, a big win; its
            // coins' scene, each coin falling on its cell's row, then its bang; its start and win popups.)
            var wilds = machine == 142 ? 2 : 3;
            var files = machine == 142 ? new Dictionary<string, string> { ["slot/wildCoins.object"] = "control root empty "
                + string.Join(" ", Enumerable.Range(0, 3).SelectMany(line => Enumerable.Range(1, 3).Select(fall => $"line{line}_{fall}").Append($"bang{line}"))),
                ["slot/popups/start-slot/scene.object"] = "control root start", ["slot/popups/bigwin/scene.object"] = "control root show",
                ["slot/popups/megawin/scene.object"] = "control root show" } : null;
            await StartAndSpinAsync(host, machine, Builders[machine], new Feature(Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Wild, c =>
            {
                c.SurpriseWilds = wilds;
                c.WildIcon = machine == 142 ? 17 : 1;
                c.RandomWilds = machine == 142;
                c.Reels = machine == 142 ? c.Reels.Select(strip => strip.Select(_ => 9).ToList()).ToList() : c.Reels;
            }, files, game =>
            {
                var shakes = 0;
                foreach (var id in machine == 55 ? new[] { "slot_side_shake", "slot_bot_shake" } : new string[0])
                    foreach (var state in game.Children.OfType<Evtero.Scene.V2.SceneObject>().SelectMany(scene => scene.FindByType<Evtero.Scene.V2ToV3Migration.SceneObject2Node>()).Select(scene => scene.Node.BfSearch<Evtero.Scene.V3.ControlNode>(id)).First(node => node != null).StateMachine.FindAllStatesById<Evtero.Fsm.AbstractState>("shake"))
                        state.Entering += () => shakes++;
                return (server, bet) =>
                {
                    var result = game.ResponseWrapper.SpinResult;
                    Assert.Equal(wilds, result.wildIconInfo.wildIds.Count);
                    Assert.Equal(machine == 55 ? 2 : 0, shakes);
                    if (machine == 142)
                    {
                        // Each random wild's cell shows the wild it turned into.
                        var engine = game.ReelsGame.ReelEngine;
                        var drawn = engine.EntitiesEngine.GetComponentIndex(ReelsEngine.Components.ComponentNames.DrawableIndex);
                        Assert.All(result.wildIconInfo.wildIds, cell => Assert.Equal(12, engine.GetStopedEntity(cell % 5, cell / 5).Get<int>(drawn)));
                    }
                    Assert.Equal(GameServer.StartingBalance - bet + result.winAmount, server.Balance);
                    host.RunUntil(() => result.winAmount.ToString("N0") == game.FooterComponent.Footer.SlotFooter.WinText.TextRenderer.Text, $"machine {machine}'s footer shows the win");
                };
            }));
        }

        [Fact]
        public async Task Slot112_answer_whose_evaluation_goes_on_asks_its_silent_respin_for_free()
        {
            await PlayFeatureAsync(112, new Feature(Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Respin, c => { }, null, game =>
            {
                var stateMachine = game.ReelsGame.GameEnvironment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
                var answers = new List<SpinResponse>();
                stateMachine.Stop.Entered += () => answers.Add(stateMachine.Stop.CurrentResponse);
                return (server, bet) =>
                {
                    Assert.Equal(new[] { true, false }, answers.Select(answer => answer.ProceedEvaluation));
                    Assert.Equal(GameServer.StartingBalance - bet + answers.Sum(answer => answer.WinAmount), server.Balance);
                };
            }));
        }

        /// <summary>
        /// A free-fall machine's reels game plays its falls: an answer whose evaluation goes on explodes its wins, and the next
        /// answer's icons fall into their places (every cell wins here, so the reels end on that answer's view).
        /// </summary>
        [Theory]
        [InlineData(93)] // its own free-fall plans
        [InlineData(99)] // the free-fall plans, on the free-fall reels game its state machine component names
        [InlineData(99, 7)] // an icon with no explosion sound (its content names 5's alone)
        public async Task A_free_fall_answer_whose_evaluation_goes_on_explodes_its_wins_and_the_next_answers_icons_fall_in(int machine, int winning = 5)
        {
            MachineConfiguration configuration = null;
            List<List<int>> Strips(int icon) => Enumerable.Repeat(Enumerable.Repeat(icon, 10).ToList(), 5).ToList();
            await PlayFeatureAsync(machine, new Feature(Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Respin, c => (configuration = c).Reels = Strips(winning), null, game =>
            {
                var stateMachine = game.ReelsGame.GameEnvironment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
                // (the fall's answer: other icons)
                stateMachine.Stop.Exited += () => configuration.Reels = stateMachine.Stop.CurrentResponse.ProceedEvaluation ? Strips(6) : configuration.Reels;
                return (server, bet) =>
                {
                    var view = game.ResponseWrapper.SpinResult.viewReels;
                    Assert.All(view.Take(3).SelectMany(row => row), icon => Assert.Equal(6, icon));
                    Assert.Equal(view.Take(3), Enumerable.Range(0, 3).Select(row => Enumerable.Range(0, 5).Select(reel => game.ReelsGame.ReelEngine.GetStopedIconIndex(reel, row)).ToList()));
                };
            }));
        }

        /// <summary>
        /// 93's game restored in the middle of its falls (the spin played before the player left told its evaluation goes on):
        /// as it starts it asks the next fall, whose icons fall in, and it ends in idle, the fall's win paid and told.
        /// </summary>
        [Fact]
        public async Task Slot93_game_restored_in_the_middle_of_its_falls_asks_the_next_fall_and_ends_in_idle()
        {
            using var host = RangeHost();
            List<List<int>> Strips(int icon) => Enumerable.Repeat(Enumerable.Repeat(icon, 10).ToList(), 5).ToList();
            long balance = 0;
            async Task Played(GameServer server)
            {
                await PlayedSpinsAsync(server, 93, Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Respin);
                (balance, server.Configuration(93).Reels) = (server.Balance, Strips(6));
            }

            var answers = new List<SpinResponse>();
            void Starting(GraphicsSlotGame<ReelsEngine.BaseGame.BaseReelsGame> game)
            {
                var stateMachine = game.ReelsGame.GameEnvironment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
                stateMachine.Stop.Entered += () => answers.Add(stateMachine.Stop.CurrentResponse);
            }

            await StartAndSpinAsync(host, 93, Builders[93], new Feature(default, c => c.Reels = Strips(5), null, null, Played, Starting), (server, game, bet) =>
            {
                var fall = Assert.Single(answers);
                Assert.False(fall.ProceedEvaluation);
                Assert.All(Enumerable.Range(0, 5).SelectMany(reel => Enumerable.Range(0, 3).Select(row => game.ReelsGame.ReelEngine.GetStopedIconIndex(reel, row))), icon => Assert.Equal(6, icon));
                Assert.Equal(balance + fall.WinAmount, server.Balance);
                Assert.Equal(server.Balance, ((ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment).GameSession.CurrentCoins);
            });
        }

        /// <summary>
        /// Machine 83's magician plays once a spin asks it: a line win with its cloning wild (3) on its middle reel is followed by
        /// the magician's re-spin and show, and the next line win, with another icon there, is a spin alone, its win paid.
        /// </summary>
        [Fact]
        public async Task Slot83_line_win_after_the_magicians_show_asks_no_re_spin_of_its_own()
        {
            using var host = RangeHost();
            await StartAndSpinAsync(host, 83, Builders[83], play: (server, game, bet) =>
            {
                var configuration = server.Configuration(83);
                var environment = (ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment;
                var stateMachine = environment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
                var spins = 0;
                stateMachine.MakeRequest.Entered += () => spins++;
                long won = 0;
                foreach (var (icon, spin) in new[] { (3, 1), (4, 2) })
                {
                    configuration.Reels[2] = Enumerable.Repeat(icon, configuration.Rows).ToList();
                    environment.CheatArea.LastCheat = Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Line;
                    host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
                    host.RunUntil(() => spins == spin && stateMachine.ActiveStateIs(stateMachine.Idle.Id), $"the spin with {icon} on the middle reel ends in idle");
                    won += stateMachine.Stop.CurrentResponse.WinAmount;
                }

                Assert.Equal(GameServer.StartingBalance - 2 * bet + won, server.Balance);
                Assert.Equal(server.Balance, environment.GameSession.CurrentCoins);
            });
        }

        /// <summary>
        /// Machine 83's game restored after the magician's re-spin (the player left as its show began): as it starts the show
        /// plays from the start's last spin, the magician back to the cloning wild, the re-spin's win shown, idle, the win paid once.
        /// </summary>
        [Fact]
        public async Task Slot83_game_restored_after_the_magicians_re_spin_replays_its_show_and_ends_in_idle()
        {
            using var host = RangeHost();
            long balance = 0;
            async Task Played(GameServer server)
            {
                await PlayedSpinsAsync(server, 83, Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Line, Slots.Common.Network.ApiRequests.ApiRequest.Cheat.None);
                balance = server.Balance;
            }

            await StartAndSpinAsync(host, 83, Builders[83], new Feature(default, _ => { }, null, null, Played), (server, game, bet) =>
            {
                var start = game.ResponseWrapper.REStartGameResponse.SpinResponse;
                Assert.Equal(3, game.ReelsGame.ReelEngine.GetStopedIconIndex(2, start.ViewReels[2].IndexOf(15)));
                Assert.Equal(start.WinAmount.ToString("N0"), game.FooterComponent.Footer.SlotFooter.WinText.TextRenderer.Text);
                Assert.Equal(balance, server.Balance);
                Assert.Equal(server.Balance, ((ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment).GameSession.CurrentCoins);
            });
        }

        /// <summary>The spins the player made on the server before leaving the machine, as its game asks them: the last one's result.</summary>
        internal static async Task<Slots.Common.API.Model.Machine.SpinResult> PlayedSpinsAsync(GameServer server, int machine, params Slots.Common.Network.ApiRequests.ApiRequest.Cheat[] cheats)
        {
            var service = new GameService(server.Url, () => new HttpClient());
            var start = await service.StartGameAsync(machine);
            var bet = start.gameFeatures.First(f => f.type == "Bet");
            Slots.Common.API.Model.Machine.SpinResult last = null;
            foreach (var cheat in cheats)
                last = (await service.SpinAsync<Slots.Common.API.Model.Machine.SpinResult>(machine, bet.id, (long)bet.value, start.linesCount, null, cheat)).spinResult;
            return last;
        }

        /// <summary>The program's host of the machines' bonus games, as its machines' module registers it, in a container
        /// of its own (the host's game outlives it), made once: on the loaded machine's events, or on them before it loads
        /// where its start restores a bonus (a Feature's Loading, the load held until the host's game opens).</summary>
        private sealed class BonusHost(MiniGameHost host) : IDisposable
        {
            private IContainer container;
            private ZALVETIA.Machines.Minigame.BonusGameHost bonusHost;

            public BonusHost(MiniGameHost host, ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment environment, GameServer server) : this(host)
                => Make(server, environment.EventAggregator);

            public ZALVETIA.Machines.Minigame.IBonusGamePlugin MiniGame => bonusHost.MiniGame;

            /// <summary>Made on the loaded machine's events, then its spin with the test build's bonus cheat.</summary>
            public void Spin(GraphicsSlotGame<ReelsEngine.BaseGame.BaseReelsGame> game, GameServer server)
            {
                var environment = (ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment;
                Make(server, environment.EventAggregator);
                environment.CheatArea.LastCheat = Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Bonus;
                host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
            }

            public Func<bool> Make(GameServer server, IEventAggregator events)
            {
                var builder = new ContainerBuilder();
                builder.RegisterModule<ZALVETIA.Machines.Minigame.MiniGamesModule>();
                builder.RegisterInstance(host.Game).ExternallyOwned();
                builder.RegisterInstance(host.Requests);
                builder.RegisterInstance(events).As<IEventAggregator>();
                builder.RegisterInstance(new GameService(server.Url, () => new HttpClient())).As<IGameService>();
                container = builder.Build();
                bonusHost = container.Resolve<ZALVETIA.Machines.Minigame.BonusGameHost>();
                return () => bonusHost.MiniGame != null;
            }

            public void Dispose() => container?.Dispose();
        }

        /// <summary>
        /// Builds the machine through the factory from its package and the game server, loads it and spins once: the
        /// reels stop, the balance the server keeps is the bet less and the win more, and the footer shows the win.
        /// </summary>
        private static async Task StartAndSpinAsync(MiniGameHost host, int machine, Type builder, Feature feature = null,
            Action<GameServer, GraphicsSlotGame<ReelsEngine.BaseGame.BaseReelsGame>, long> play = null)
        {
            // The machine's reels engine config in its own common package (read from the game that opens it).
            // (Machine 110's and 111's anticipated stops read their config's anticipation icons, which an empty config has none of;
            // 113's jackpot icon's anticipation stands on its config's first anticipation.)
            host.WritePackage($"game{machine}_common", new Dictionary<string, string>
            {
                ["slot/game_config.json"] = machine == 110 || machine == 111 ? "{\"regularSpinConfig\": {\"useAnticipation\": false}}"
                    // (62's stop, re-spin or not, stops its re-spins' anticipation of its first anticipated icon on each reel.)
                    : machine == 62 ? "{\"anticipationConfig\": {\"anticipationIcons\": [10], \"anticipationReels\": [[0, 1, 2, 3, 4]], \"minIconsForWin\": [3]}}"
                    // (122's anticipation counts its two scatters on the reels 0, 2 and 4 of both its engines.)
                    // (197's stops take the anticipators of its ice cream (15), which its regular spin does not show.)
                    : machine == 197 ? "{\"regularSpinConfig\": {\"useAnticipation\": false}, \"anticipationConfig\": {\"anticipationIcons\": [15], \"anticipationReels\": [[0, 1, 2, 3, 4]], \"minIconsForWin\": [3]}}"
                    : machine == 122 ? "{\"anticipationConfig\": {\"anticipationIcons\": [1, 26], \"anticipationReels\": [[0, 2, 4], [0, 2, 4]], \"minIconsForWin\": [3]}}"
                    // (142's stop takes its engine's anticipator from the config's first anticipation: its scatters.)
                    : machine == 142 ? "{\"anticipationConfig\": {\"anticipationIcons\": [1, 14], \"anticipationReels\": [[0, 1, 2, 3, 4], [0, 1, 2, 3, 4]], \"minIconsForWin\": [3, 3]}}"
                    // (163's stop takes its engine's anticipator from the config's first anticipation: its scatters.)
                    : machine == 163 ? "{\"anticipationConfig\": {\"anticipationIcons\": [1, 2], \"anticipationReels\": [[0, 1, 2, 3, 4], [0, 1, 2, 3, 4]], \"minIconsForWin\": [3, 3]}}"
                    // (200's regular stop takes its regular engine's anticipator from the config's first anticipation: its bonus icon, 1.)
                    : machine == 200 ? "{\"anticipationConfig\": {\"anticipationIcons\": [1], \"anticipationReels\": [[0, 1, 2, 3, 4]], \"minIconsForWin\": [3]}}"
                    // (162's stops, as 163's, take each engine's anticipator; its config anticipates its scatter, 0, twice.)
                    : machine == 162 ? "{\"anticipationConfig\": {\"anticipationIcons\": [0, 0], \"anticipationReels\": [[0, 1, 2, 3, 4], [0, 1, 2, 3, 4]], \"minIconsForWin\": [3, 3]}}"
                    // (51's anticipates its scatter, 10.)
                    : machine == 51 || machine == 175 ? "{\"anticipationConfig\": {\"anticipationIcons\": [10], \"anticipationReels\": [[0, 1, 2, 3, 4]], \"minIconsForWin\": [3]}}"
                    // (158's anticipation counts its sevens, 1 and 13, on its reels 0, 2 and 4.)
                    // (94's and 96's anticipators are their config's, one for each anticipation icon: their scatters, 1; 94's
                    // anticipated stop reads its first, a composite with its icon's anticipation.)
                    : machine == 94 || machine == 96 ? "{\"anticipationConfig\": {\"anticipationIcons\": [1], \"anticipationReels\": [[0, 1, 2, 3, 4]], \"minIconsForWin\": [3]}}"
                    // (153's regular stop takes its engine's anticipator from the config's first anticipation: its scatter, 1, on its
                    // middle reels.)
                    // (107's free spins' icon stop reads the config's first win count; its engines' stops count its anticipation icons.)
                    : machine == 107 ? "{\"anticipationConfig\": {\"anticipationIcons\": [1], \"anticipationReels\": [[0, 1, 2]], \"minIconsForWin\": [3]}}"
                    // (213's and 222's stops take their engine's anticipator from the config's first anticipation: a scatter, 1.)
                    : machine == 213 || machine == 222 ? "{\"anticipationConfig\": {\"anticipationIcons\": [1], \"anticipationReels\": [[0, 1, 2, 3, 4]], \"minIconsForWin\": [3]}}"
                    : machine == 153 ? "{\"anticipationConfig\": {\"anticipationIcons\": [1], \"anticipationReels\": [[1, 2, 3]], \"minIconsForWin\": [3]}}"
                    // (174's stops take its engine's anticipator from the config's first anticipation: its scatter, 10.)
                    : machine == 174 ? "{\"anticipationConfig\": {\"anticipationIcons\": [10], \"anticipationReels\": [[0, 1, 2, 3, 4]], \"minIconsForWin\": [3]}}"
                    : machine == 158 ? "{\"anticipationConfig\": {\"anticipationIcons\": [1, 13], \"anticipationReels\": [[0, 2, 4], [0, 2, 4]], \"minIconsForWin\": [3]}}"
                    : machine == 113 ? "{\"regularSpinConfig\": {\"useAnticipation\": false}, \"anticipationConfig\": {\"anticipationIcons\": [13], \"anticipationReels\": [[0, 1, 2, 3, 4]]}}"
                    // (340's fake reels are its config's strips, a mystery icon, 19, among them.)
                    : machine == 340 ? "{\"regularSpinConfig\": {\"spinedReels\": [" + string.Join(", ", Enumerable.Repeat("[3, 19, 5, 6, 7, 8]", 5)) + "]}}"
                    // (97's reels spin on its config's strips, where its start's reels are its rows: plain icons, longer than its rows
                    // and tall symbols' overflow.)
                    : machine == 97 ? "{\"regularSpinConfig\": {\"spinedReels\": [" + string.Join(", ", Enumerable.Repeat("[" + string.Join(", ", Enumerable.Range(0, 20).Select(cell => 5 + cell % 9)) + "]", 5)) + "]}}" : "{}",
                // Its own settings (a machine's custom config, as 113's jackpots' landing limits: their defaults).
                ["slot/custom_config.json"] = machine == 163 ? Slot163CustomConfig : machine == 162 ? Slot162CustomConfig : machine == 153 ? Slot153CustomConfig : machine == 174 ? Slot174CustomConfig : machine == 147 ? Slot147CustomConfig : machine == 222 ? Slot222CustomConfig : machine == 184 ? Slot184CustomConfig
                    : machine == 237 ? Slot237CustomConfig : machine == 290 ? Slot290CustomConfig : machine == 340 ? Slot340CustomConfig : machine == 212 ? Slot212CustomConfig : "{}",
            });
            var files = new Dictionary<string, string>
            {
                ["loading/scene.object"] = "",
                ["slot/sounds.object"] = "",
                ["slot/start_slot.object"] = "control start_slot anim",
                ["slot/scene.object"] = "node icons_holder 500x300",
                ["slot/frame_lines.polyline"] = Lines(20),
                ["slot/icons.object"] = string.Join("\n", Enumerable.Range(1, 20).Select(icon => $"node icon_{icon}\ncontrol icon_{icon}_anim win")),
                // The wild activator's objects (a win line's wild plays its animation in them).
                ["slot/wild.object"] = string.Join("\n", Enumerable.Range(1, 20).Select(icon => $"control icon_{icon} wild0 wild1 wild2 cycle")),
                ["Footer/sceneFooter.object"] = FooterScene,
            };
            if (feature == null && play == null)
            {
                // (A plain start and spin, which checks that nothing was logged: the start popup and the big and mega win popups
                // that machines play over the game, their states as their builders name them.)
                files["slot/popups/start-slot/scene.object"] = "control root anim start default";
                files["slot/popups/bigwin/scene.object"] = files["slot/popups/megawin/scene.object"] = "control root show";
            }
            // (178 plays on 137's engines, slots and panels; 204 stands on 137's scene; 231's builder is 214's: its scene too.)
            foreach (var (file, text) in (OwnFiles.GetValueOrDefault(machine == 178 || machine == 204 ? 137 : machine == 231 ? 214 : machine) ?? new Dictionary<string, string>())
                .Concat(machine == 178 ? OwnFiles[178] : new Dictionary<string, string>()))
            {
                files[file] = text;
            }
            foreach (var (file, text) in feature?.Files ?? new Dictionary<string, string>())
            {
                files[file] = text;
            }
            host.WritePackage(machine, files);
            await using var server = await GameServer.StartAsync(0, machine);
            var containerBuilder = new ContainerBuilder();
            containerBuilder.RegisterModule<CommonComponentsBuilderModule>();
            var registration = containerBuilder.RegisterType(builder).AsSelf().ExternallyOwned();
            if (builder.DeclaringType == typeof(SlotRangeFactoryTests))
            {
                // A machine's builder on this test's scenes: the factory finds it under the machine's builder.
                registration.As(builder.BaseType);
            }
            using var container = containerBuilder.Build();
            // The stand-in deals the machine's reels and rows (its strips repeated for more than its five reels).
            // (A container-built builder takes the machine's scope as the factory hands it.)
            var gridBuilder = (ICommonComponentsBuilder)container.Resolve(builder, new TypedParameter(typeof(SlotBootstrapper), new SlotBootstrapper(container)));
            if (machine == 163 || machine == 153 || machine == 174)
                gridBuilder.BuildCustomGameConfig(machine); // (163's, 153's and 174's parameters read their config's icons)
            var grid = gridBuilder.GetSlotParameters();
            var configuration = server.Configuration(machine);
            // A multi-engine slot's engines share one view, each reading its part of it (122's: 10 reels by 9 rows).
            var engines = grid as ZALVETIA.Machines.Slot.MultiEngine.IMultiEngineReelMapping;
            var columns = engines?.ReelMappings[0].ViewReelsSize.Width ?? grid.SlotColumns;
            configuration.Rows = engines?.ReelMappings[0].ViewReelsSize.Height ?? grid.SlotRows;
            // No free spins: a random scatter's free spins would hold the spin's end (not what this checks).
            configuration.ScattersForFreeSpins = int.MaxValue;
            configuration.Reels.AddRange(configuration.Reels.Take(columns - configuration.Reels.Count).ToList());
            // (A view of fewer reels, as 107's three, is dealt only its own.)
            configuration.Reels.RemoveRange(Math.Min(columns, configuration.Reels.Count), configuration.Reels.Count - Math.Min(columns, configuration.Reels.Count));
            if (machine == 182 || machine == 151 || machine == 164 || machine == 237)
            {
                // Its feature blast's bets (the second, bet 1, is the blast's; 164's domino upgrade's; 237's keys' denomination).
                configuration.Features["DENOMINATION"] = new List<object> { 0, 1 };
            }
            if (machine == 237)
            {
                // Its keys' progressive (its config's, the stand-in's first, 0) told by the start, as its key indicator reads it.
                configuration.ProgressiveIcons = new List<int> { 3 };
            }
            if (machine == 163)
            {
                // Its jackpots' and chests' progressives, and its chests' bets (one a chest).
                configuration.ProgressiveIds = new List<int> { 1, 2, 3, 4, 5 };
                configuration.ProgressiveIcons = new List<int> { 3 };
                // No keys (its progressive icon, 3) on the reels: the host's loader hands one fly object to every key
                // that lands, and the first key's end takes it from the others' flights.
                configuration.Reels = configuration.Reels.Select(strip => strip.Where(icon => icon != 3).ToList()).ToList();
                configuration.Features["DENOMINATION"] = new List<object> { 0, 1 };
            }
            if (machine == 106 || machine == 97)
            {
                // Its enumerator reads the start's reels (the strips the server deals) as its rows: strips as long as its rows.
                // No bonus icons (1): on every reel they start the reels' anticipation, which the empty game config has none of
                // (97's scatters start its pick game).
                configuration.Reels = configuration.Reels.Select(strip => strip.Where(icon => icon != 1).ToList())
                    .Select(strip => Enumerable.Range(0, grid.SlotRows).Select(row => strip[row % strip.Count]).ToList()).ToList();
            }
            if (machine == 174)
            {
                // Its jackpots' progressives and its wilds' (moved on by its collected wild, 15), and its boost's level and
                // multipliers, which each answer tells.
                configuration.ProgressiveIds = new List<int> { 1, 2, 3, 4 };
                configuration.ProgressiveIcons = new List<int> { 15 };
                configuration.Features["JACKPOT_BOOST"] = new List<object> { new Dictionary<string, object> { ["jackpotId"] = 0, ["currentBoostLevel"] = 0,
                    // (a group a level: its teasers show levels 2 and 3 and step one more)
                    ["jackpotBoostGroups"] = Enumerable.Range(1, 4).Select(level => new Dictionary<string, object> { ["jackpotBoostMultipliers"] = new[] { 10 * level, 25 * level, 100 * level } }).ToArray() } };
            }
            if (machine == 134)
            {
                // Its collectable free spins' prizes, a sticky wilds' count each, in the pay table's 22nd entry (icons off its strips).
                foreach (var icon in Enumerable.Range(11, 13))
                    configuration.Prizes[icon] = new[] { 1, 2, 5, 10, 20 };
            }
            if (machine == 125 || machine == 224)
            {
                // Its jackpot panel's four progressives.
                configuration.ProgressiveIds = new List<int> { 1, 2, 3, 4 };
            }
            if (machine == 122)
            {
                // Its progress panel's progressive: its left and right panels' bats (its helper's progressive icons).
                configuration.ProgressiveIcons = new List<int> { 32, 33, 34, 35, 39, 40, 41, 42 };
            }
            if (machine == 213)
            {
                // Its jackpot's three progressives (it shows the first, 1; their icon, 20, on no strip), and its denominations' bets.
                configuration.ProgressiveIds = new List<int> { 1, 2, 3 };
                configuration.ProgressiveIcons = new List<int> { 20 };
                configuration.Features["DENOMINATION"] = new List<object> { 0, 1 };
                // Its bag's rocks (none yet), which each answer tells.
                configuration.Features[SpinResponseExtensions.CountFeatureType] = new List<object> { new Dictionary<string, object> { ["count"] = 0 } };
            }
            if (machine == 222)
            {
                // Its wheel a bet (the first bet's): a coins' and a multiplier's sector.
                configuration.Features["MULTI_WHEEL"] = new List<object> { new List<object> { new Dictionary<string, object>
                {
                    ["BetId"] = 0, ["WheelUpgradesCount"] = 0, ["WheelFeatureMessages"] = new List<object>
                    {
                        new Dictionary<string, object> { ["Type"] = "Cash", ["Value"] = 5 }, new Dictionary<string, object> { ["Type"] = "Multiplier", ["Value"] = 2 },
                    },
                } } };
            }
            if (machine == 184)
            {
                // Its four jackpots' progressives (their icon, 20, on no strip).
                configuration.ProgressiveIds = new List<int> { 1, 2, 3, 4 };
                configuration.ProgressiveIcons = new List<int> { 20 };
            }
            if (machine == 153)
            {
                // Its jackpots' progressives (1 to 3; the third is its free spins' progress too, moved on by its coin, 26).
                configuration.ProgressiveIds = new List<int> { 1, 2, 3 };
                configuration.ProgressiveIcons = new List<int> { 26 };
            }
            if (machine == 158)
            {
                // Its progression's three states (the panel's, its loop's and its main one), moved on by its progress icon.
                configuration.ProgressiveIds = new List<int> { 0, 1, 2 };
                configuration.ProgressiveIcons = new List<int> { 16 };
            }
            if (machine == 197)
            {
                // Its wheel feature's prizes, of which the server draws its six places (the leaving one and one a reel): coins, free
                // spins and a jackpot; no reel shows its icon (none set), so none is won.
                configuration.WheelPrizes.AddRange(new[] { ("Coins", 2.0, false), ("FreeSpins", 10, false), ("Coins", 5, false), ("Jackpot", 25, false) });
            }
            if (machine == 200)
            {
                // Its board game's sixteen fields (the book's first page), coins on each; no step to play.
                configuration.Board = Enumerable.Repeat(("COINS_MULTIPLIER", 2.0), 16).ToList();
            }
            if (machine == 212)
            {
                // Its dance board (each answer holds it; its state machine leaves the start through it): a bet's board, its
                // one chip on the first point with no step to play.
                configuration.Features["DANCE_BOARD"] = new List<object>
                {
                    new Dictionary<string, object> { ["BetId"] = 0, ["ChipDanceBoardGameMessages"] = new[] { new Dictionary<string, object>
                        { ["ChipId"] = 0, ["currentPosition"] = 0, ["availableStep"] = false, ["Priority"] = 0 } } },
                };
            }
            if (machine == 97)
            {
                // Its progress panel's progressive (1, moved on by its progress icon, 18) and its free spins' panel's (2).
                configuration.ProgressiveIds = new List<int> { 1, 2 };
                configuration.ProgressiveIcons = new List<int> { 18 };
            }
            if (machine == 83)
            {
                // Its cloning wild (3) under the line win on the middle reel: the win is followed by the magician's re-spin.
                configuration.Reels[2] = Enumerable.Repeat(3, 3).ToList();
            }
            // Its lines run across all its reels (on their last row after the fifth) and its icons pay for every length.
            configuration.Lines = configuration.Lines.Select(line => Enumerable.Range(0, columns).Select(reel => line[Math.Min(reel, 4)]).ToArray()).ToList();
            foreach (var (icon, prizes) in configuration.Prizes.ToList())
            {
                configuration.Prizes[icon] = Enumerable.Range(0, columns).Select(count => prizes[Math.Min(count, 4)]).ToArray();
            }
            if (feature == null && play == null)
            {
                // A plain spin's cells off its line are drawn from the strips, where three of a bonus icon (45's) or of the scatter
                // would open a bonus or free spins that this spin does not play: it opens neither.
                (configuration.BonusForIcons, configuration.ScattersForFreeSpins) = (int.MaxValue, int.MaxValue);
            }
            feature?.Configure(configuration);
            if (feature?.Played != null)
                await feature.Played(server);
            var services = new Host { Service = new GameService(server.Url, () => new HttpClient()), Providers = new ProviderFactory(), Controls = new SlotUiControlFactory(host.Game),
                Game = host.Game };
            // (What the machine's start plays before its idle state, on its event aggregator before it loads: while it holds the start.)
            var events = new EventAggregator();
            var held = feature?.Loading?.Invoke(server, events);
            var factory = new SlotGameFactory(container, () => new GraphicsSlotGameParams
            {
                SlotsGame = host.Game,
                Dispatcher = services,
                EventAggregator = events,
                GameSession = new GameSession { ExperienceController = services },
                GameService = services.Service,
                ServiceFacade = services,
                RequestProviderFactory = services,
                ProviderFactory = services.Providers,
                UiControlFactory = services.Controls,
            });

            var game = (GraphicsSlotGame<ReelsEngine.BaseGame.BaseReelsGame>)factory.CreateSlotGame(new GameSubType { gameSubTypeId = machine }, host.Requests);
            Assert.Equal(OwnGames.GetValueOrDefault(machine, typeof(GraphicsSlotGame<ReelsEngine.BaseGame.BaseReelsGame>)), game.GetType());
            // (with the features that the program's machines' module hands: auto spins, big and mega wins)
            game.SetParameters(new PluginFeatures { IsAutoSpinEnabled = true, IsBigWinEnabled = true, IsMegaWinEnabled = true }, null, null, services, default, services);
            // It stays paused until it has loaded, as the program's host holds it.
            game.Pause(true);
            game.GetPreloader();
            // (from the game thread, as the program's host loads it, the frames running)
            host.Load(() => game.LoadAsync(CancellationToken.None), $"machine {machine} loads");
            // A multi-engine slot's stops take each engine's anticipator by the engine's index (153's free spins' slots, 1 to 8).
            if (game.ReelsGame.GameEnvironment is ZALVETIA.Machines.Slot.MultiEngine.MultiEngineMachineEnvironment multiEngine)
                Assert.InRange(multiEngine.AnticipatorActivator.Count, multiEngine.EnginesCount, int.MaxValue);
            // The machine's footer shows the bet the start response offers.
            // (205's footer shows its bet, or its free spins' average bet, in its text only.)
            var bet = machine == 205 ? long.Parse(game.FooterComponent.Footer.SlotFooter.TotalBetText.TextRenderer.Text, System.Globalization.NumberStyles.AllowThousands)
                : game.FooterComponent.Footer.TotalBet;
            Assert.True(bet > 0, $"machine {machine} shows no bet");

            // (What its start plays is watched from its first frame.)
            feature?.Starting?.Invoke(game);
            // The plugin screen shows the game's scene, which the game's frames then update.
            host.Game.AddChild(game);
            game.Pause(false);
            try
            {
                // A machine on a game state machine spins through it, another on its reels game; the spin is asked in its
                // idle state (212's start goes through its features' recovery first).
                var stateMachine = game.ReelsGame.GameEnvironment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>();
                host.RunUntil(() => (stateMachine?.ActiveStateIs(stateMachine.Idle.Id) ?? true) || held?.Invoke() == true, $"machine {machine}'s start ends in its idle state");
                // Nothing failed on the way that the code caught and logged.
                void NothingLogged() => Assert.True(host.LoggedErrors.Count == 0, $"machine {machine} logged: " + string.Join("\n", host.LoggedErrors));
                if (play != null)
                {
                    play(server, game, bet);
                    NothingLogged();
                    return;
                }
                // A test build's cheat: a tap on the first reel asks the server for a line win.
                host.OnGameThread(() => game.SendEvent(new TapEvent(new Touch(TouchDeviceType.Touch, true, 0, new Point(10, 10), 0))));
                // (A feature's cheat in its place.)
                var check = feature?.Watch(game);
                if (feature != null)
                    ((ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment).CheatArea.LastCheat = feature.Cheat;
                host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
                host.RunUntil(() => (stateMachine?.ActiveStateIs(stateMachine.Idle.Id) ?? ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle))
                    && game.ReelsGame.ReelEngine.GetStopedEntity(0, 0) != null, $"machine {machine}'s reels stop after a spin");
                if (check != null)
                {
                    check(server, bet);
                    NothingLogged();
                    return;
                }

                var result = game.ResponseWrapper.SpinResult;
                // (Machine 83's win is its magician's re-spin's, which its show puts on the stop's answer: the spin's and the clones'.)
                var win = machine == 83 ? stateMachine.Stop.CurrentResponse.WinAmount : result.winAmount;
                Assert.Equal(GameServer.StartingBalance - bet + win, server.Balance);
                // The reels stop on the server's view, read row by row (viewReels[row][reel]): its first row (machine 210's
                // last: its short reels' first cell is no real position, where its spin request puts a filler icon).
                var row = machine == 210 ? grid.SlotRows - 1 : 0;
                // (A multi-engine slot's engines redraw their parts of the view with their tall symbols: not compared.)
                if (engines == null)
                    Assert.Equal(result.viewReels[row], Enumerable.Range(0, grid.SlotColumns).Select(reel => game.ReelsGame.ReelEngine.GetStopedIconIndex(reel, row)).ToList());
                if (machine == 83)
                {
                    // The magician threw copies of the line's icon (the cheat's, 9) onto cells of the spin that showed others.
                    var engine = game.ReelsGame.ReelEngine;
                    var clones = Enumerable.Range(0, grid.SlotColumns).SelectMany(reel => Enumerable.Range(0, grid.SlotRows)
                        .Where(line => engine.GetStopedIconIndex(reel, line) != result.viewReels[line][reel]).Select(line => engine.GetStopedIconIndex(reel, line))).ToList();
                    Assert.NotEmpty(clones);
                    Assert.All(clones, icon => Assert.Equal(9, icon));
                }
                // The footer shows the spin's win (the machines' long and super symbols redraw the server's view, so the
                // reels are not compared cell by cell), told apart from the spin (the state machine's senders send it so).
                host.RunUntil(() => win.ToString("N0") == game.FooterComponent.Footer.SlotFooter.WinText.TextRenderer.Text,
                    $"machine {machine}'s footer shows the win");
                // The session's coins are the server's balance: the spin's win told to the slot once (a panel's Win after it
                // tells only its own bonus's prize).
                var coins = ((ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)game.ReelsGame.GameEnvironment).GameSession.CurrentCoins;
                Assert.True(server.Balance == coins, $"machine {machine}'s session has {coins:N0} coins, the server {server.Balance:N0}");
                NothingLogged();
            }
            finally
            {
                host.Game.RemoveChild(game);
            }
        }

        /// <summary>The footer's scene: its texts, holders and buttons.</summary>
        private const string FooterScene = "text win_text\ntext total_bet_text\ntext freespins_text\ncontrol win_holder\ncontrol freespin_holder\n"
            + "control collectibles_holder\ncontrol upgrade_btn_info_tooltip_holder\nbutton spin_button\nbutton stop_button\n"
            + "button increase_button\nbutton decrease_button\ncontrol border_indicator";

        /// <summary>The files of machine 125 and those built on it, with a machine's own nodes after.</summary>
        private static Dictionary<string, string> Slot125Files(string ownNodes) => new Dictionary<string, string>
        {
            ["slot/scene.object"] = "node icons_holder_0 500x300\ncontrol jackpot\n"
                + string.Join("\n", Enumerable.Range(0, 4).Select(jackpot => $"control jackpot_{jackpot} @jackpot\nnode symbol_holder 300x40 @jackpot_{jackpot}\n"
                    + $"text symbol_txt @jackpot_{jackpot}")) + "\nbutton btn_jackpot\ncontrol tooltip show hide show_without_mega hide_without_mega"
                + "\nnode fly_wild_icon\nnode fly_target_wild_icon" + ownNodes,
            ["slot/frame_lines_0.polyline"] = Lines(30),
            ["slot/sounds.object"] = "sound stop_reel",
        };

        /// <summary>A line sheet of that many lines, each straight across the five reels.</summary>
        private static string Lines(int count)
        {
            var lines = Enumerable.Range(0, count).Select(line => "{\"points\":[" + string.Join(",", Enumerable.Range(0, 5)
                .Select(reel => $"{{\"point\":{{\"x\":{reel * 100},\"y\":{line * 10}}},\"color\":{{\"r\":255,\"g\":255,\"b\":255,\"a\":255}}}}")) + "]}");
            return "{\"lines\":[" + string.Join(",", lines) + "]}";
        }
    }
}
