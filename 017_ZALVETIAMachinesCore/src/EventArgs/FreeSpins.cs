/*
 * Defines nested event-argument types describing the free-spin lifecycle: recovery, start, count
 * and mode updates, and end. Most derive from Base, which fixes the current and total spin counts
 * and an amount at construction. Types that also implement IFreeSpinMode expose a settable mode
 * id, and the IAwaitEvent ones carry an Awaiter alongside their data; Start and End are marked
 * Obsolete.
 */
using System;

namespace ZALVETIA.Machines.Core.EventArgs {
    public class FreeSpins {
        public interface IFreeSpinMode {
            int FreeSpinModeId { get; set; }
        }

        public class Base {
            public int CurrentFreeSpins { get; }

            public int TotalFreeSpins { get; }

            public double FreeSpinsAmount { get; }

            /// <summary>
            /// Protected, so only the nested subclasses build it; the three values are fixed once
            /// set.
            /// </summary>
            protected Base( int currentFreeSpins, int totalFreeSpins, double freeSpinsAmount ) {
                CurrentFreeSpins = currentFreeSpins;
                TotalFreeSpins = totalFreeSpins;
                FreeSpinsAmount = freeSpinsAmount;
            }
        }

        public class Recovery : Base, IFreeSpinMode {
            public int FreeSpinModeId { get; set; }
            public int IncreasingFreeSpinMultiplier { get; set; }
            
            public Recovery( int currentFreeSpins, int totalFreeSpins, double freeSpinsAmount, int freeSpinModeId,int increasingFreeSpinMultiplier ) : base( currentFreeSpins, totalFreeSpins,
                        freeSpinsAmount ) { 
                FreeSpinModeId = freeSpinModeId;
                IncreasingFreeSpinMultiplier = increasingFreeSpinMultiplier;
            }
        }

        public class Started : Base {
            public int FreeSpinModeId { get; }

            /// <summary>
            /// Keeps its mode id read-only and does not implement IFreeSpinMode, unlike Recovery
            /// and Start.
            /// </summary>
            public Started( int currentFreeSpins, int totalFreeSpins, double freeSpinsAmount, int freeSpinModeId ) : base( currentFreeSpins, totalFreeSpins,
                freeSpinsAmount ) {
                FreeSpinModeId = freeSpinModeId;
            }
        }

        [Obsolete( "Don't use this IAwaitEvent events " )]
        public class Start : Base, IFreeSpinMode, IAwaitEvent {
            public Awaiter Awaiter { get; }

            public int FreeSpinModeId { get; set; }

            /// <summary>
            /// The amount is taken as int here and widened to double when passed to Base.
            /// </summary>
            public Start(Awaiter awaiter, int currentFreeSpins, int totalFreeSpins, int freeSpinsAmount, int freeSpinModeId) : base(currentFreeSpins, totalFreeSpins, freeSpinsAmount) {
                Awaiter = awaiter;
                FreeSpinModeId = freeSpinModeId;
            }
        }

        /// <summary>
        /// Carries no data; the type itself is the whole event.
        /// </summary>
        public class Ended {
        }

        [Obsolete( "Don't use this IAwaitEvent events " )]
        public class End : IFreeSpinMode, IAwaitEvent {
            public Awaiter Awaiter { get; }

            public double WinAmount { get; }

            public int TotalFreeSpins { get; }

            public int FreeSpinModeId { get; set; }

            public End( Awaiter awaiter, double winAmount, int totalFreeSpins, int freeSpinModeId ) {
                Awaiter = awaiter;
                WinAmount = winAmount;
                TotalFreeSpins = totalFreeSpins;
                FreeSpinModeId = freeSpinModeId;
            }
        }


        public class UpdateMode : IFreeSpinMode {
            public int FreeSpinModeId { get; set; }
        }

        public class UpdateCount : Base {
            public int IncreasingFreeSpinMultiplier { get; }

            /// <summary>
            /// The amount is derived as the spins left, total minus current: with total 10 and
            /// current 3 the base amount is 7. The multiplier is 0 when not given.
            /// </summary>
            public UpdateCount( int currentFreeSpins, int totalFreeSpins, int increasingFreeSpinMultiplier = 0 ) : base( currentFreeSpins, totalFreeSpins, totalFreeSpins - currentFreeSpins )
                => IncreasingFreeSpinMultiplier = increasingFreeSpinMultiplier;
        }

        /// <summary>
        /// Count stays fixed after construction, while FreeSpin is a public mutable field and the
        /// mode id is a settable property.
        /// </summary>
        public class OldFreeSpins {
            public readonly long Count;
            public int FreeSpinModeId { get; set; }
            public bool FreeSpin;
            public Awaiter Awaiter { get; }

            public OldFreeSpins( Awaiter awaiter, long count, bool freeSpin, int freeSpinModeId ) {
                this.Awaiter = awaiter;
                this.Count = count;
                this.FreeSpin = freeSpin;
                FreeSpinModeId = freeSpinModeId;
            }
        }
    }
}
