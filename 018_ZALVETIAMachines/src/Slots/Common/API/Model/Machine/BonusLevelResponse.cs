using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Slots.Common.API.Model.Machine
{
    /// <summary>
    /// The server's answer for one level (pick) of a bonus mini game, and the state a bonus is restored from.
    /// Extra per-game values come in <see cref="additionalValues"/> under their keys (RESTORE_ICONS, FAILS, ...).
    /// </summary>
    public class BonusLevelResponse
    {
        public int userSelection;
        public List<int> userChoices;
        public List<long> icons;
        public List<int> values;
        public List<Icon> zIcons;
        public List<int> additionalIcons;
        public Dictionary<string, object> additionalValues;
        public long amount;
        public double levelAmount;
        public double totalWin;
        public double multiplayer;
        public int bonusMaxLevel;
        /// <summary>The bonus's state by the server's name for it (CLOSED once it is over); see <see cref="GetBonusState"/>.</summary>
        public string bonusState;
        public long totalbet;
        public double averageBet;
        public long bonusLevel;
        public int bonusRound;
        public int failsCount;
        public int jackpot;
        /// <summary>The jackpot a bonus won, by the token the slot's jackpots know it by (166's jackpot wheel).</summary>
        public string jackpotToken;
        public double bonusWinSum;
        public double[] bonusGamePrizes;
        public int winningSet;
        public int bonusFinishType;
        /// <summary>The values of each level played so far, as a restored game replays them.</summary>
        public List<List<int>> savedDataByLevels;

        /// <summary>The bonus's state by its name; a state the server does not name (or names otherwise) is the first, Bonus.</summary>
        public ZALVETIA.Machines.BonusState GetBonusState()
        {
            ZALVETIA.Machines.BonusState state;
            return Enum.TryParse(bonusState, out state) ? state : default(ZALVETIA.Machines.BonusState);
        }

        /// <summary>The bonus's last answer: the server has finished it.</summary>
        public bool IsLast()
        {
            return GetBonusState() == ZALVETIA.Machines.BonusState.Finished;
        }

        public T GetAdditionalValue<T>(string key)
        {
            return GetAdditionalValue(key, default(T));
        }

        public T GetAdditionalValue<T>(string key, T defaultValue)
        {
            object value;
            if (additionalValues == null || !additionalValues.TryGetValue(key, out value) || value == null)
            {
                return defaultValue;
            }
            return ConvertValue<T>(value);
        }

        /// <summary>A restored bonus's picks made before (USER_CHOISE_IN_NEW_LEWEL); null when it holds none.</summary>
        public List<int> GetNewLevelChoice() => GetAdditionalValueList<int>("USER_CHOISE_IN_NEW_LEWEL");

        /// <summary>A restored bonus's icons its picks showed (RESTORE_ICONS); null when it holds none.</summary>
        public List<int> GetRestoredIcons() => GetAdditionalValueList<int>("RESTORE_ICONS");

        /// <summary>The list stored under the key, each item converted to T; null when the key is absent.</summary>
        public List<T> GetAdditionalValueList<T>(string key)
        {
            object value;
            if (additionalValues == null || !additionalValues.TryGetValue(key, out value) || value == null)
            {
                return null;
            }
            var items = value as IEnumerable;
            if (items == null || value is string)
            {
                return new List<T> { ConvertValue<T>(value) };
            }
            return items.Cast<object>().Select(ConvertValue<T>).ToList();
        }

        /// <summary>
        /// A restored game's values come as JSON numbers (64-bit) and tokens: turn them into plain values
        /// (numbers that fit into an int become ints) so that callers can unbox them as they read them.
        /// </summary>
        public void GameRestoreHack()
        {
            if (additionalValues == null)
            {
                return;
            }
            foreach (var key in additionalValues.Keys.ToList())
            {
                additionalValues[key] = Plain(additionalValues[key]);
            }
        }

        private static object Plain(object value)
        {
            var token = value as JToken;
            if (token != null)
            {
                if (token is JArray array)
                {
                    return array.Select(i => Plain(i)).ToList();
                }
                value = token is JValue jValue ? jValue.Value : token.ToString();
            }
            if (value is long l && l >= int.MinValue && l <= int.MaxValue)
            {
                return (int)l;
            }
            return value;
        }

        private static T ConvertValue<T>(object value)
        {
            // (A list read untyped, as 28's rows and 33's picks are, holds plain items: they cast its numbers to ints.)
            if (value is JArray && typeof(T).IsAssignableFrom(typeof(List<object>)))
            {
                value = Plain(value);
            }
            if (value is T typed)
            {
                return typed;
            }
            var token = value as JToken;
            if (token != null)
            {
                return token.ToObject<T>();
            }
            var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
            {
                return (T)Convert.ChangeType(value, target);
            }
            return (T)value;
        }
    }
}
