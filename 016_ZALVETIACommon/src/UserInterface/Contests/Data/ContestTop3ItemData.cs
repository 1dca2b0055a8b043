/*
 * Holds one contest ranking entry: rank, name, score, prize and avatar details, all fixed by the
 * constructor except IsStandalonePlayer, which stays settable. The avatar URI is not stored;
 * GetAvatarUri calls the supplied function with the requested size each time.
 */
using System;
using Evtero;

namespace ZALVETIA.Common.UserInterface.Contests.Data {
    public class ContestTop3ItemData {
        private readonly Func<Size, string> _getAvatarUriFunc;

        public int Rank {
            get;
            private set;
        }

        public string Name {
            get;
            private set;
        }

        public double Score {
            get;
            private set;
        }

        public double Prize {
            get;
            private set;
        }

        public int BultinAvatarIndex {
            get;
            private set;
        }

        public bool IsStandalonePlayer {
            get;
            set;
        }

        public string AvatarId {
            get;
            private set;
        }

        public string UserSnId {
            get;
            private set;
        }

        /// <summary>
        /// Calls the function anew on every request; a null function given to the constructor makes
        /// this throw.
        /// </summary>
        public string GetAvatarUri (Size size) {
            return _getAvatarUriFunc.Invoke(size);
        }

        /// <summary>
        /// isSaPlayer fills IsStandalonePlayer and builtinAvatarIndex fills BultinAvatarIndex.
        /// </summary>
        public ContestTop3ItemData (int rank, string name, double score, double prize, Func<Size, string> getAvatarUriFunc,
            bool isSaPlayer, int builtinAvatarIndex, string avatarId, string userSnId) {
            _getAvatarUriFunc = getAvatarUriFunc;
            Rank = rank;
            Name = name;
            Score = score;
            Prize = prize;
            BultinAvatarIndex = builtinAvatarIndex;
            IsStandalonePlayer = isSaPlayer;
            AvatarId = avatarId;
            UserSnId = userSnId;
        }
    }
}
