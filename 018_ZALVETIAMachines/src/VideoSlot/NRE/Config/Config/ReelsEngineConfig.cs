using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ReelsEngine.BaseGame.Config;

namespace ZALVETIA.Machines.VideoSlot.NRE.Config.Config
{
    /// <summary>
    /// A slot's reels engine settings from its game config file, the reels game's config: the reels' strips and
    /// heights (staticConfig), the stop effect, the anticipation, the popups, and the spins of regular play, free
    /// spins and respins. Each section's values are read by their names; a game's file is loaded over a clone of the
    /// default one, so it keeps what it does not set.
    /// </summary>
    public class ReelsEngineConfig : IGameConfig
    {
        public StaticSection staticConfig = new StaticSection();

        public StopConfig stopConfig;

        public AnticipationSection anticipationConfig = new AnticipationSection();

        public PopupsSection popupsSlotConfig = new PopupsSection();

        public SpinSection regularSpinConfig = new SpinSection();

        public SpinSection freeSpinConfig = new SpinSection();

        public SpinSection reSpinConfig = new SpinSection();

        IStaticConfig IGameConfig.StaticConfig => staticConfig;

        IAnticipationConfig IGameConfig.AnticipationConfig => anticipationConfig;

        IPopupsSlotConfig IGameConfig.PopupsSlotConfig => popupsSlotConfig;

        ISpinConfig IGameConfig.RegularSpinConfig => regularSpinConfig;

        ISpinConfig IGameConfig.FreeSpinConfig => freeSpinConfig;

        ISpinConfig IGameConfig.ReSpinConfig => reSpinConfig;

        /// <summary>Sets the values the file's sections hold; the rest keep theirs.</summary>
        public void Load(JObject json)
        {
            if (json != null)
            {
                JsonConvert.PopulateObject(json.ToString(), this);
            }
        }

        public ReelsEngineConfig Clone()
        {
            var clone = new ReelsEngineConfig();
            JsonConvert.PopulateObject(JsonConvert.SerializeObject(this), clone,
                new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
            return clone;
        }

        /// <summary>The reels' strips (reels[reel]) and each reel's height in icons.</summary>
        public class StaticSection : IStaticConfig
        {
            public int[][] reels;

            public int[] reelsHeight;

            int[][] IStaticConfig.SpinedReels => reels;

            int[] IStaticConfig.ReelsHeight => reelsHeight;
        }

        /// <summary>How reels waiting for an anticipated icon spin on.</summary>
        public class AnticipationSection : IAnticipationConfig
        {
            public int anticipatedSpinSpeed = 3000;
            public int acceleratedDuration = 300;
            public int[][] anticipationReels = new int[0][];
            public int[] anticipationIcons = new int[0];
            public int[][] additionalAnticipationIcons = new int[0][];
            public int[] minIconsForWin = new int[0];
            public int continueDurationAnticipating = 1500;
            public int continueDurationNotAnticipating = 0;

            int IAnticipationConfig.AnticipatedSpinSpeed => anticipatedSpinSpeed;
            int IAnticipationConfig.AcceleratedDuration => acceleratedDuration;
            int[][] IAnticipationConfig.AnticipationReels => anticipationReels;
            int[] IAnticipationConfig.AnticipationIcons => anticipationIcons;
            int[][] IAnticipationConfig.AdditionalAnticipationIcons => additionalAnticipationIcons;
            int[] IAnticipationConfig.MinIconsForWin => minIconsForWin;
            int IAnticipationConfig.ContinueDurationAnticipating => continueDurationAnticipating;
            int IAnticipationConfig.ContinueDurationNotAnticipating => continueDurationNotAnticipating;
        }

        /// <summary>The slot's popups: the free spins' start and end, the pay table and the slot's start.</summary>
        public class PopupsSection : IPopupsSlotConfig
        {
            public PopupSection endOfFreeSpinConfig = new PopupSection();
            public PopupSection startOfFreeSpinConfig = new PopupSection();
            public PopupSection paytableConfig = new PopupSection();
            public PopupSection startSlotConfig = new PopupSection();

            IPopupSlotConfig IPopupsSlotConfig.EndOfFreeSpinConfig => endOfFreeSpinConfig;
            IPopupSlotConfig IPopupsSlotConfig.StartOfFreeSpinConfig => startOfFreeSpinConfig;
            IPopupSlotConfig IPopupsSlotConfig.PaytableConfig => paytableConfig;
            IPopupSlotConfig IPopupsSlotConfig.StartSlotConfig => startSlotConfig;
        }

        /// <summary>A popup's fade behind it and where it stands.</summary>
        public class PopupSection : IPopupSlotConfig
        {
            public float fade = 0.6f;
            public bool needSendCloseEvent;
            public bool needCenterOverSlot;
            public bool needCenterVertical;

            float IPopupSlotConfig.Fade => fade;
            bool IPopupSlotConfig.NeedSendCloseEvent => needSendCloseEvent;
            bool IPopupSlotConfig.NeedCenterOverSlot => needCenterOverSlot;
            bool IPopupSlotConfig.NeedCenterVertical => needCenterVertical;
        }

        /// <summary>A kind of spin: its strips and first icons, its speed and direction, its delays and its win blinks.</summary>
        public class SpinSection : ISpinConfig
        {
            public int[] initialIcons;
            public int[][] spinedReels;
            public int spinSpeed = 2000;
            public bool useAnticipation = true;
            public int[] directions;
            public int accelerationDuration = 300;
            public int spinStartDelay = 100;
            public int spinStopDelay = 300;
            public int continueDuration = 1000;
            public int noWinDelay;
            public int autoSpinsSmallDelay;
            public float blinkDuration = 500;
            public int blinkIterations = 2;
            public int[] symbolReels;
            public float scaleEffectDelta;
            public float scaleEffectFreezeCoef;

            int[] ISpinConfig.InitialIcons => initialIcons;
            int[][] ISpinConfig.SpinedReels => spinedReels;
            int ISpinConfig.SpinSpeed => spinSpeed;
            bool ISpinConfig.UseAnticipation => useAnticipation;
            int[] ISpinConfig.Directions => directions;
            int ISpinConfig.AccelerationDuration => accelerationDuration;
            int ISpinConfig.SpinStartDelay => spinStartDelay;
            int ISpinConfig.SpinStopDelay => spinStopDelay;
            int ISpinConfig.ContinueDuration => continueDuration;
            int ISpinConfig.NoWinDelay => noWinDelay;
            int ISpinConfig.AutoSpinsSmallDelay => autoSpinsSmallDelay;
            float ISpinConfig.BlinkDuration => blinkDuration;
            int ISpinConfig.BlinkIterations => blinkIterations;
            int[] ISpinConfig.SymbolReels => symbolReels;
            float ISpinConfig.ScaleEffectDelta => scaleEffectDelta;
            float ISpinConfig.ScaleEffectFreezeCoef => scaleEffectFreezeCoef;
        }
    }
}
