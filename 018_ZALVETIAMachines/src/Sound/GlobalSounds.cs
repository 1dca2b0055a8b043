/*
 * Gathers sound names as public string constants, roughly grouped into coin, button, contest, spin
 * and reel, paytable, icon, free spin, bet change, win, music, bonus item, ship and other effect
 * sounds. Most values are full lowercase names, while two are composite format masks that need
 * string.Format with a number before they give a usable name.
 */
namespace ZALVETIA.Machines.Sound
{
    public static class GlobalSounds
    {
        public const string COINS_ANIMATIONS_EFFECT = "coins_animations";
        public const string COLLECT_BONUS_BIG_EFFECT = "collect_bonus_big";

        public const string BUTTON_OVER_EFFECT = "button_over";
        public const string BUTTON_DOWN_EFFECT = "button_down";

        public const string CONTEST_END_EFFECT = "contest_end";
        public const string IN_THE_MONEY_EFFECT = "in_the_money";
        public const string NICE_TO_HAVE_EFFECT = "nice_to_have";
        public const string NOTIFACATION_EFFECT = "notification";
        public const string ARENA_ANIMATION_EFFECT = "arena_animation";

        public const string WHEL_A_EFFECT = "wheel";

        public const string START_BUTTON_SOUND = "start_button";

        public const string START_SLOT_SOUND = "start_slot";

        public const string SPIN_SOUND = "reels_spin";
        
        public const string PAYTABLE_CLICK_SOUND = "paytable_click";
        public const string PAYTABLE_BG_MUSIC = "paytable_bg_music";


        public const string SPIN_CLICK_SOUND = "spin_click";
        
		public const string SPIN_CLICK_STOP = "spin_stop";
        /// <summary>
        /// Holds the same value "spin_stop" as SPIN_CLICK_STOP, so both constants address one and
        /// the same sound name.
        /// </summary>
        public const string REEL_START_BOUNCE = "spin_stop";
        /// <summary>
        /// Composite format mask with one placeholder: string.Format(REEL_START_BOUNCE_MASK, 2)
        /// gives "stop2", so each index gives its own name.
        /// </summary>
        public const string REEL_START_BOUNCE_MASK = "stop{0}";
        
        
        public const string ITEM_SOUND = "item";

        /// <summary>
        /// Composite format mask that pads the number to at least two digits: 7 gives "_i_07", 12
        /// gives "_i_12", and 123 stays "_i_123" since padding never truncates.
        /// </summary>
        public const string ICON_SOUND_MASK = "_i_{0:00}";
        public const string BONUS_SOUND = "bonus";
        public const string SCATTER_SOUND = "scatter";

        public const string FREE_SPIN_SOUND = "reels_free_spin";
        public const string FREE_SPIN_LOOPING_SOUND = "reels_free_spin_looping";
        public const string FREE_SPIN_START = "free_spins_welcome_screen";
        public const string FREE_SPIN_BG_MUSIC = "free_spins_result_bg";
        public const string FREE_SPIN_RESULT_SOUND = "free_spin_result";

		public const string INCREASE_PRESSED_SOUND = "increase";
		public const string DECREASE_PRESSED_SOUND = "decrease";

        public const string WIN_SOUND = "general_win";
        public const string FORTUNE_SOUND = "fortune";
        
		public const string BG_MUSIC = "bg_music";        
		public const string BG_MUSIC_POPUP_LOSE = "bg_music_popup_lose";
		public const string BG_MUSIC_POPUP_WIN  = "bg_music_popup_win";
		public const string BG_MUSIC_MOVIE = "video_clip";
        public const string STONE_SOUND = "stone";
        public const string BOX_SOUND = "box";
        public const string ITEM_WIN_SOUND = "item_win";
		public const string FINAL_ITEM_WIN_SOUND = "final_item_win";
		public const string ITEM_LOSE_SOUND = "item_lose";

        public const string FUEL_SHIP_WIN_SOUND = "fuel_ship_win";

        public const string SHIP_WIN_SOUND = "ship_win";
        public const string SHIP_ATTACK = "ship_attack";
        public const string SHIP_SHOT = "ship_shot";

        public const string END_WIN = "end_win";				
		/// <summary>
		/// Uses camel case, unlike the snake case values around it; default string comparison in
		/// .NET is case-sensitive, so lookups must match this exact casing.
		/// </summary>
		public const string MOVE_TO_WIN_SCREEN = "moveToWinScreen";

		/// <summary>
		/// Mixed case with a trailing underscore; any name built by concatenation follows the
		/// underscore directly, so appending "1" gives "DressUp_1".
		/// </summary>
		public const string DRESS_UP = "DressUp_";
		public const string TORNADO = "tornado";
		public const string FLIP_CARD = "flipcard";
		public const string START_BONUS_SOUND = "start_bonus";
		public const string START_BONUS_SONG = "start_bonus_song";
		public const string DIMMED_SHIPS_SOUND = "dimmed_ships";
		public const string SCATTER_WELCOME_SOUND = "scatter_welcome";
		public const string SCATTER_FINISH_SOUND = "scatter_finish";
		public const string VIDEO_ANIMATION_SOUND = "video_animation";
		public const string CREAK_DOOR = "creak_door";
        
		public const string LIGHTNING_WIN_SOUND = "lightning_win";
		public const string LIGHTNING_LOSE_SOUND = "lightning_lose";
    }
}
