/*
 * Shared-slot SDK vocabulary as compile-time constants: the container id, message topics, event
 * names, reel feature kinds and server error codes. Nested static classes group the event names by
 * area: dispose, errors, initialize, reels and spin. Being const, each value is copied into every
 * calling assembly when it compiles, so changing one requires rebuilding those assemblies.
 */
namespace ZALVETIA.Machines.Shared.SharedSlot
{
    public static class SharedSlotConstants
    {
        /// <summary>
        /// A single container id. The communicator addresses containers by such strings, so using
        /// this constant everywhere keeps all calls on the same container.
        /// </summary>
        public const string ContainerId = "machine";

        /// <summary>
        /// Values for the topic argument of subscribe and dispatch calls; the event name from
        /// Events goes in the separate event argument.
        /// </summary>
        public static class Topics
        {
            public const string Machine = "MACHINE";
            public const string Errors = "ERRORS";
            public const string Monitoring = "MONITORING";
            public const string System = "SYSTEM";
            public const string Input = "INPUT";
        }

        /// <summary>
        /// The nested classes only organise the C# names; every value is a distinct flat string, so
        /// the grouping is not visible in the values themselves.
        /// </summary>
        public static class Events
        {
            public const string PopupOpened = "POPUP_OPENED";
            public const string PopupClosed = "POPUP_CLOSED";
            public const string PaytablesOpened = "PAYTABLES_OPENED";
            public const string PaytablesClosed = "PAYTABLES_CLOSED";
            public const string DisplayModeChanged = "DISPLAY_MODE_CHANGED";
            public const string ShowPaytables = "SHOW_PAYTABLES";
            public const string BonusStarted = "BONUS_STARTED";
            public const string BonusFinished = "BONUS_FINISHED";
            public const string BonusRestored = "BONUS_RESTORED";
            public const string TicketExpired = "TICKET_EXPIRED";
            public const string BetUpdate = "ON_BET_UPDATE";
            public const string BalanceTransactionSent = "BALANCE_TRANSACTION_SENT";
            public const string ReelsAreaUnhandledGesture = "REELS_AREA_UNHANDLED_GESTURE";
            public const string BackButtonPressed = "BACK_BUTTON_PRESSED";
            public const string PointerDown = "POINTER_DOWN";
            public const string PointerUp = "POINTER_UP";
            public const string PointerMove = "POINTER_MOVE";
            public const string PointerOut = "POINTER_OUT";
            public const string OnViewportUpdate = "ON_VIEWPORT_UPDATE";
            public const string WagerChanged = "WAGER_CHANGED";

            public static class Dispose
            {
                public const string DisposeStarted = "DISPOSING_STARTED";
                public const string DisposeFinished = "DISPOSING_FINISHED";
                public const string DisposeFailed = "DISPOSING_FAILED";
            }

            /// <summary>
            /// Shares its name with the Topics.Errors string, so write Events.Errors or
            /// Topics.Errors whenever both are in reach.
            /// </summary>
            public static class Errors
            {
                public const string UnhandledError = "UNHANDLED_ERROR";
                public const string ServerError = "SERVER_ERROR";
                public const string NetworkError = "NETWORK_ERROR";
            }

            /// <summary>
            /// Start here and Spin.Start share a field name but hold different values, so always
            /// name the enclosing class.
            /// </summary>
            public static class Initialize
            {
                public const string Start = "INITIALIZE";
                public const string Failed = "INITIALIZE_FAILED";
                public const string Finished = "INITIALIZE_FINISHED";
                public const string RenderStarted = "RENDER_STARTED";
                public const string Response = "INITIALIZE_RESPONSE";
            }

            public static class Reels
            {
                public const string FeatureStarted = "REELS_FEATURE_STARTED";
                public const string FeatureFinished = "REELS_FEATURE_FINISHED";
                public const string FeatureRestored = "REELS_FEATURE_RESTORED";
            }

            public static class Spin
            {
                public const string ReelsReadyToSpin = "SPIN_REELS_READY_TO_SPIN";
                public const string ReelsReadyToStop = "SPIN_REELS_READY_TO_STOP";
                public const string ReelsStarted = "SPIN_REELS_STARTED";
                public const string ReelsStopped = "SPIN_REELS_STOPPED";
                public const string RewardCycleStarted = "SPIN_REWARD_CYCLE_STARTED";
                public const string RewardCycleFinished = "SPIN_REWARD_CYCLE_FINISHED";
                public const string RewardAnimation = "SPIN_REWARD_REWARD_ANIMATION";
                public const string Start = "SPIN_START";
                public const string Stop = "SPIN_STOP";
                /// <summary>
                /// The field name differs from its value, so match messages on the constant, not on
                /// a string guessed from the name.
                /// </summary>
                public const string SpinRequestComplete = "SPIN_REELS_RESPONSE";
            }
        }

        /// <summary>
        /// The values vary in singular, plural and tense, so match them exactly as written rather
        /// than by pattern.
        /// </summary>
        public static class ReelsFeatureType
        {
            public const string FreeSpins = "FREE_SPINS";
            public const string FreeSpinsStarted = "FREE_SPIN_STARTED";
            public const string FreeSpinsFinished = "FREE_SPINS_FINISHED";
            public const string Respins = "RESPINS";
            public const string RespinsStarted = "RESPIN_STARTED";
            public const string RespinsFinished = "RESPIN_FINISH";
        }

        /// <summary>
        /// Plain int constants, so they can be used as switch case labels.
        /// </summary>
        public static class ServerErrorCodes
        {
            public const int SdkVersionUpdateCode = 422;
            public const int InvalidTicket = -11;
        }

    }
}
