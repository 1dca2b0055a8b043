namespace ZALVETIA.Common.UI.UserInterface.Popups
{
    /// <summary>
    /// Default popup asset identifiers.
    /// </summary>
    public static class DefaultPopupIds
    {
        /// <summary>
        /// default state identifier
        /// </summary>
        public const string Default = "default";

        /// <summary>
        /// static state identifier
        /// </summary>
        public const string Static = "static";

        /// <summary>
        /// active state identifier
        /// </summary>
        public const string Active = "active";

        /// <summary>
        /// inactive state identifier
        /// </summary>
        public const string Inactive = "inactive";

        /// <summary>
        /// empty state identifier
        /// </summary>
        public const string Empty = "empty";

        /// <summary>
        /// start state identifier
        /// </summary>
        public const string Start = "start";

        /// <summary>
        /// stop state identifier
        /// </summary>
        public const string Stop = "stop";

        /// <summary>
        /// play state identifier
        /// </summary>
        public const string Play = "play";

        /// <summary>
        /// show state identifier
        /// </summary>
        public const string Show = "show";

        /// <summary>
        /// animation state identifier
        /// </summary>
        public const string Anim = "anim";

        /// <summary>
        /// hide state identifier
        /// </summary>
        public const string Hide = "hide";

        /// <summary>
        /// dim state identifier
        /// </summary>
        public const string Dim = "dim";

        /// <summary>
        /// dimmed state identifier
        /// </summary>
        public const string Dimmed = "dimmed";

        /// <summary>
        /// win state identifier
        /// </summary>
        public const string Win = "win";

        /// <summary>
        /// lose state identifier
        /// </summary>
        public const string Lose = "lose";

        /// <summary>
        /// zero identifier
        /// </summary>
        public const string Zero = "0";

        /// <summary>
        /// page node identifier
        /// </summary>
        public const string Page = "page";

        /// <summary>
        /// pages node identifier
        /// </summary>
        public const string Pages = "pages";

        /// <summary>
        /// page{i} node identifier, must be formatted with the page index to get real identifier
        /// </summary>
        public const string PagePattern = "page{0}";

        /// <summary>
        /// prize container identifier
        /// </summary>
        public const string Prize = "prize";

        /// <summary>
        /// prize minimum amount identifier
        /// </summary>
        public const string PrizeMin = "prize_min";

        /// <summary>
        /// prize maximum amount identifier
        /// </summary>
        public const string PrizeMax = "prize_max";

        /// <summary>
        /// prize_{i} amount identifier
        /// </summary>
        public const string PrizePattern = "prize_{0}";

        /// <summary>
        /// title_{i} identifier, for Roller Derby machine essentially
        /// </summary>
        public const string TitlePattern = "title_{0}";

        /// <summary>
        /// down state identifier
        /// </summary>
        public const string Down = "down";

        /// <summary>
        /// press state identifier
        /// </summary>
        public const string Press = "press";

        /// <summary>
        /// click state identifier
        /// </summary>
        public const string Click = "click";

        /// <summary>
        /// text field node identifier
        /// </summary>
        public const string TextField = "text";

        /// <summary>
        /// idle state identifier
        /// </summary>
        public const string Idle = "idle";

        /// <summary>
        /// fly container identifier
        /// </summary>
        public const string Fly = "fly";

        /// <summary>
        /// flying sound container identifier
        /// </summary>
        public const string FlySound = "fly_sound";

        /// <summary>
        /// flying holder container identifier
        /// </summary>
        public const string FlyHolder = "fly_holder";

        /// <summary>
        /// flying target identifier
        /// </summary>
        public const string FlyTarget = "fly_target";

        /// <summary>
        /// on state identifier
        /// </summary>
        public const string On = "on";

        /// <summary>
        /// off identifier
        /// </summary>
        public const string Off = "off";

        /// <summary>
        /// enable button state identifier
        /// </summary>
        public const string EnableStateId = "up";

        /// <summary>
        /// disable button state identifier
        /// </summary>
        public const string DisableStateId = "dis";

        /// <summary>
        /// multiplier container identifier
        /// </summary>
        public const string Multiplier = "multiplier";

        /// <summary>
        /// free spin container identifier
        /// </summary>
        public const string FreeSpin = "freespin";

        /// <summary>
        /// free spins container identifier
        /// </summary>
        public const string FreeSpins = "freespins";

        /// <summary>
        /// free spins add container identifier
        /// </summary>
        public const string FreeSpinsAdd = "freespins_add";

        /// <summary>
        /// free spin text identifier
        /// </summary>
        public const string FreeSpinText = "freespin_text";

        /// <summary>
        /// free spins super identifier
        /// </summary>
        public const string FreeSpinSuper = "freespins_super";

        /// <summary>
        /// free spins animation identifier
        /// </summary>
        public const string FreeSpinsAnimation = "start_fs";

        /// <summary>
        /// start button container identifier
        /// </summary>
        public const string StartButton = "start_button";

        /// <summary>
        /// skip button container identifier
        /// </summary>
        public const string SkipButton = "skip_button";

        /// <summary>
        /// back button container identifier
        /// </summary>
        public const string BackButton = "back_button";

        /// <summary>
        /// next button container identifier
        /// </summary>
        public const string NextButton = "next_button";

        /// <summary>
        /// back to game button container identifier
        /// </summary>
        public const string BackToGameButton = "backtogame_button";

        /// <summary>
        /// close book button container identifier
        /// </summary>
        public const string CloseBookButton = "btn_close_book";

        /// <summary>
        /// spin count text container identifier
        /// </summary>
        public const string SpinCountText = "spin_count_text";

        /// <summary>
        /// total win object identifier
        /// </summary>
        public const string TotalWinObject = "total_win";

        /// <summary>
        /// total win text identifier
        /// </summary>
        public const string TotalWinText = "totalwin_text";

        /// <summary>
        /// total win text node identifier
        /// </summary>
        public const string TotalWinTextNode = "total_win_text";

        /// <summary>
        /// win text identifier
        /// </summary>
        public const string WinTextField = "win_text";

        /// <summary>
        /// multiplier text container identifier
        /// </summary>
        public const string MultiplierText = "multiplier_text";

        /// <summary>
        /// formula text container identifier
        /// </summary>
        public const string FormulaText = "formula_text";

        /// <summary>
        /// scatter pay container identifier
        /// </summary>
        public const string ScatterPay = "scatter_pay";

        /// <summary>
        /// scatter pay text node identifier
        /// </summary>
        public const string ScatterPayTextField = "scatter_pay_txt";

        /// <summary>
        /// average bet text value identifier
        /// </summary>
        public const string AverageBetText = "average_bet_txt";

        /// <summary>
        /// different states for skins base prize slot container identifier
        /// </summary>
        public const string Skins = "skins";

        /// <summary>
        /// different states for dynamic jackpot prize container identifier
        /// </summary>
        public const string SkinsPattern = "skins_{0}";

        /// <summary>
        /// Jackpot slot id
        /// </summary>
        public const string Jackpot = "jackpot";

        /// <summary>
        /// jackpot_{i} identifier
        /// </summary>
        public const string JackpotPattern = "jackpot_{0}";

        /// <summary>
        /// Item id
        /// </summary>
        public const string Item = "item";

        /// <summary>
        /// Item_{X} id
        /// </summary>
        public const string ItemPattern = "item_{0}";

        /// <summary>
        /// coins identifier
        /// </summary>
        public const string CoinsPattern = "coins_{0}";

        /// <summary>
        /// background sounds container identifier
        /// </summary>
        public const string BgSounds = "bg_sounds";

        /// <summary>
        /// no gems popup container identifier
        /// </summary>
        public const string NoGemsPopup = "no_gems_popup";

        /// <summary>
        /// tutorial arrow identifier
        /// </summary>
        public const string TutorialArrow = "tutorial_arrow";

        /// <summary>
        /// wheel container identifier
        /// </summary>
        public const string Wheel = "wheel";

        /// <summary>
        /// indicator container identifier
        /// </summary>
        public const string Indicator = "indicator";

        /// <summary>
        /// sector animation container identifier
        /// </summary>
        public const string SectorAnimation = "sectror_anim";

        /// <summary>
        /// lines around container identifier
        /// </summary>
        public const string LinesAround = "lines_around";

        /// <summary>
        /// click sound container identifier
        /// </summary>
        public const string ClickSound = "click_sound";

        /// <summary>
        /// win sound container identifier
        /// </summary>
        public const string WinSound = "win_sound";

        /// <summary>
        /// background sound container identifier
        /// </summary>
        public const string BackgroundSound = "sound_background";

        /// <summary>
        /// start button sound identifier
        /// </summary>
        public const string StartButtonSound = "sound_btn_start";

        /// <summary>
        /// wheel spinning sound identifier
        /// </summary>
        public const string RotatingWheelSound = "sound_wheel_spin_full";

        /// <summary>
        /// counter button enabled state identifier
        /// </summary>
        public const string UltimateWinCounterEnabledState = "counter";

        /// <summary>
        /// counter button disabled state identifier
        /// </summary>
        public const string UltimateWinCounterDisabledState = "counter_dis";

        /// <summary>
        /// frames remains identifier
        /// </summary>
        public const string FramesCountText = "frames_count_text";
    }
}
