using ZALVETIA.Machines.Core.ReelNetAPI;

namespace ZALVETIA.Machines.Core.Conditions
{
    /// <summary>
    /// Free spins are played: with no previous response the current one has free spins, otherwise
    /// the previous one had, so the spin after the last free spin still counts; so do the re-spins
    /// the last free spin gave (the free spins still told in play, as 442's state machine reads them).
    /// </summary>
    public class IsFreeSpins<TResponse> : IResponseCondition<TResponse> where TResponse : SpinResponse
    {
        public bool IsSatisfied(TResponse current, TResponse previous)
        {
            return previous == null ? current.FreeSpins.Count > 0 : previous.FreeSpins.Count > 0 || previous.ReSpinCount > 0 && current.TotalFreeSpins > 0;
        }
    }

    /// <summary>
    /// Re-spins are played: with no previous response the current one holds re-spins, otherwise the previous one did,
    /// as free spins are read (the spin that gives them is not one; the last one, none left, is).
    /// </summary>
    public class IsReSpins<TResponse> : IResponseCondition<TResponse> where TResponse : SpinResponse
    {
        public bool IsSatisfied(TResponse current, TResponse previous)
        {
            return (previous ?? current).ReSpinCount > 0;
        }
    }

    /// <summary>
    /// Neither free spins nor re-spins.
    /// </summary>
    public class IsRegularSpin<TResponse> : IResponseCondition<TResponse> where TResponse : SpinResponse
    {
        private readonly ICondition<TResponse, TResponse> _isFreeSpins;
        private readonly ICondition<TResponse, TResponse> _isReSpins;

        public IsRegularSpin(ICondition<TResponse, TResponse> isFreeSpins, ICondition<TResponse, TResponse> isReSpins)
        {
            _isFreeSpins = isFreeSpins;
            _isReSpins = isReSpins;
        }

        public bool IsSatisfied(TResponse current, TResponse previous)
        {
            return !_isFreeSpins.IsSatisfied(current, previous) && !_isReSpins.IsSatisfied(current, previous);
        }
    }

    /// <summary>
    /// The current response lands a scatter.
    /// </summary>
    public class IsScatter<TResponse> : IResponseCondition<TResponse> where TResponse : SpinResponse
    {
        public bool IsSatisfied(TResponse current, TResponse previous)
        {
            return current != null && current.IsScatter;
        }
    }

    /// <summary>
    /// The current response starts a bonus game.
    /// </summary>
    public class IsBonus<TResponse> : IResponseCondition<TResponse> where TResponse : SpinResponse
    {
        public bool IsSatisfied(TResponse current, TResponse previous)
        {
            return current != null && current.IsBonus;
        }
    }

    /// <summary>
    /// The current response begins free spins (as the game state machine's stop to begin-free-spins transition reads it).
    /// </summary>
    public class IsFreeSpinsStart<TResponse> : IResponseCondition<TResponse> where TResponse : SpinResponse
    {
        public bool IsSatisfied(TResponse current, TResponse previous)
        {
            return current?.FreeSpins != null && current.FreeSpins.IsBegin;
        }
    }

    /// <summary>
    /// The previous response had free spins and the current one has none left: the last free spin was played.
    /// </summary>
    public class IsFreeSpinsEnd<TResponse> : IResponseCondition<TResponse> where TResponse : SpinResponse
    {
        public bool IsSatisfied(TResponse current, TResponse previous)
        {
            return current != null && previous != null && previous.FreeSpins.Count > 0 && current.FreeSpins.Count == 0;
        }
    }

    /// <summary>
    /// The current response holds re-spins and the previous one (if any) held none.
    /// </summary>
    public class IsReSpinsStart<TResponse> : IResponseCondition<TResponse> where TResponse : SpinResponse
    {
        public bool IsSatisfied(TResponse current, TResponse previous)
        {
            return current != null && current.ReSpinCount > 0 && (previous == null || previous.ReSpinCount == 0);
        }
    }

    /// <summary>
    /// The previous response held re-spins and the current one holds none: the last re-spin was played.
    /// </summary>
    public class IsReSpinsEnd<TResponse> : IResponseCondition<TResponse> where TResponse : SpinResponse
    {
        public bool IsSatisfied(TResponse current, TResponse previous)
        {
            return current != null && current.ReSpinCount == 0 && previous != null && previous.ReSpinCount > 0;
        }
    }

    public static class ResponseConditionExtensions
    {
        /// <summary>
        /// The condition that holds exactly when this one does not.
        /// </summary>
        public static IResponseCondition<TResponse> GetInverted<TResponse>(this IResponseCondition<TResponse> condition) where TResponse : SpinResponse
        {
            return new InvertedResponseCondition<TResponse>(condition);
        }

        private class InvertedResponseCondition<TResponse> : IResponseCondition<TResponse> where TResponse : SpinResponse
        {
            private readonly IResponseCondition<TResponse> _condition;

            public InvertedResponseCondition(IResponseCondition<TResponse> condition)
            {
                _condition = condition;
            }

            public bool IsSatisfied(TResponse current, TResponse previous)
            {
                return !_condition.IsSatisfied(current, previous);
            }
        }
    }
}
