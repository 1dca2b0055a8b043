/*
 * Defines nested event-argument types for the re-spin lifecycle, each fixing a maximum and a
 * current re-spin count in Base at construction. Start, Last and End also carry an Awaiter through
 * IAwaitEvent, and Last and End add a win amount.
 */
namespace ZALVETIA.Machines.Core.EventArgs {
    public class ReSpins {
        public class Base {
            public int ReSpinsAmount { get; }

            public int MaxReSpinAmount { get; }

            protected Base( int maxReSpinAmount, int reSpinsAmount ) {
                MaxReSpinAmount = maxReSpinAmount;
                ReSpinsAmount = reSpinsAmount;
            }
        }

        public class Started : Base {
            public int ReSpinModeId { get; }

            /// <summary>
            /// Arguments arrive as (current, total) but Base takes (max, amount), so total becomes
            /// MaxReSpinAmount and current becomes ReSpinsAmount: Started(2, 5, id) gives max 5 and
            /// amount 2.
            /// </summary>
            public Started( int currentReSpins, int totalReSpins, int reSpinModeId ) : base( totalReSpins, currentReSpins ) => ReSpinModeId = reSpinModeId;
        }

        public class Start : Base, IAwaitEvent {
            public Awaiter Awaiter { get; }

            public Start( Awaiter awaiter, int maxReSpinAmount, int reSpinsAmount ) : base( maxReSpinAmount, reSpinsAmount ) {
                Awaiter = awaiter;
            }
        }

        public class Recovery : Base {
            public Recovery( int maxReSpinAmount, int reSpinsAmount ) : base( maxReSpinAmount, reSpinsAmount ) { }
        }

        public class Last : Base, IAwaitEvent {
            public Awaiter Awaiter { get; }
            public double WinAmount { get; }

            /// <summary>
            /// WinAmount is 0 when the caller omits it.
            /// </summary>
            public Last( Awaiter awaiter, int maxReSpinAmount, int reSpinsAmount, double winAmount = 0D ) : base( maxReSpinAmount, reSpinsAmount ) {
                Awaiter = awaiter;
                WinAmount = winAmount;
            }
        }

        /// <summary>
        /// Carries no data, unlike End, which has counts, a win amount and an Awaiter.
        /// </summary>
        public class Ended {
        }
        
        public class End : Base, IAwaitEvent {
            public Awaiter Awaiter { get; }
            public double WinAmount { get; }

            public End( Awaiter awaiter, int maxReSpinAmount, int reSpinsAmount, double winAmount ) : base( maxReSpinAmount, reSpinsAmount ) {
                Awaiter = awaiter;
                WinAmount = winAmount;
            }
        }
    }
}
