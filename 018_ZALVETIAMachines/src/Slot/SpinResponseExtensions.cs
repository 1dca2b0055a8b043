using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot
{
    /// <summary>What a spin's response tells beside its fields.</summary>
    public static class SpinResponseExtensions
    {
        /// <summary>The trigger type of the feature that lists a slot's denominations (bet ids).</summary>
        public const string DenominationFeatureType = "DENOMINATION";

        /// <summary>The trigger type of the feature that lists a wheel feature's prizes (invented: no file names it).</summary>
        public const string WheelFeatureType = "WHEEL";

        /// <summary>The trigger type of the feature that lists the cells of a spin's moving icons (invented: no file names it).</summary>
        public const string DynamicIconsFeatureType = "DYNAMIC_ICONS";

        /// <summary>The trigger type of the feature that holds a slot market's book (invented: no file names it).</summary>
        public const string BookFeatureType = "BOOK";

        /// <summary>The trigger type of the feature that tells a slot market's gems held (invented: no file names it).</summary>
        public const string AdditionalItemsFeatureType = "ADDITIONAL_ITEMS";

        /// <summary>The trigger type of the feature that lists a spin's sticky cells' states (invented: no file names it).</summary>
        public const string StickyStatesFeatureType = "STICKY_STATES";

        /// <summary>The trigger type of the feature that tells a spin's count (invented: no file names it).</summary>
        public const string CountFeatureType = "COUNT";

        /// <summary>The trigger type of the feature that lists a lock-it-link bonus's locked stacks (invented: no file names it).</summary>
        public const string LockItLinkFeatureType = "LOCK_IT_LINK";

        /// <summary>The server's scatter type of a scatter that opens a mini game.</summary>
        public const string MiniGameScatterType = "MINI_GAME";

        /// <summary>Whether the response's scatter opens a mini game (the reels game plays paying scatters itself).</summary>
        public static bool IsScatterTypeMinigame(this SpinResponse response)
        {
            return response.IsScatter && response.ScatterType == MiniGameScatterType;
        }

        /// <summary>The progressives' states the response carries (as the server's objects or as read from its JSON).</summary>
        public static List<ProgressiveState> ProgressiveStates(SpinResponse response)
        {
            return response.ProgressiveStates?.Cast<object>()
                .Select(state => state as ProgressiveState ?? JObject.FromObject(state).ToObject<ProgressiveState>())
                .ToList() ?? new List<ProgressiveState>();
        }

        /// <summary>The state of the response's progressive of that id (null where it has none).</summary>
        public static ProgressiveState GetProgressiveState(this SpinResponse response, int id)
        {
            return ProgressiveStates(response).FirstOrDefault(state => state.id == id);
        }

        /// <summary>Whether the response has a progressive of that id, and its state.</summary>
        public static bool TryGetProgressiveState(this SpinResponse response, int id, out ProgressiveState state)
        {
            state = response.GetProgressiveState(id);
            return state != null;
        }

        /// <summary>The current progress of the response's progressive of that id (none where it has no such progressive).</summary>
        public static int GetProgressValue(this SpinResponse response, int id)
        {
            return response.GetProgressiveState(id)?.currentProgress ?? 0;
        }

        /// <summary>The bet ids of the response's denomination feature, in its order; none where it has no such feature.</summary>
        public static List<int> GetDenominationFeature(this SpinResponse response)
        {
            return response.Features?.FirstOrDefault(f => f.TriggerType == DenominationFeatureType)?.Values?
                .Select(System.Convert.ToInt32).ToList() ?? new List<int>();
        }

        /// <summary>The book of the response's book feature (as the server's object or as read from its JSON); an empty
        /// book where it has no such feature.</summary>
        public static BookItem GetBookFeature(this SpinResponse response)
        {
            var book = response.Features?.FirstOrDefault(f => f.TriggerType == BookFeatureType)?.Values?.FirstOrDefault();
            return book == null ? new BookItem() : book as BookItem ?? JObject.FromObject(book).ToObject<BookItem>();
        }

        /// <summary>The sticky cells' states of the response's sticky states feature, in its order (as the server's objects
        /// or as read from its JSON); none where it has no such feature.</summary>
        public static List<StickyStateItem> GetStickyStatesFeature(this SpinResponse response)
        {
            return response.Features?.FirstOrDefault(f => f.TriggerType == StickyStatesFeatureType)?.Values?
                .Select(state => state as StickyStateItem ?? JObject.FromObject(state).ToObject<StickyStateItem>())
                .ToList() ?? new List<StickyStateItem>();
        }

        /// <summary>The count of the response's count feature (as the server's object or as read from its JSON); null where
        /// it has no such feature.</summary>
        public static CountItem GetCountFeature(this SpinResponse response)
        {
            var count = response.Features?.FirstOrDefault(f => f.TriggerType == CountFeatureType)?.Values?.FirstOrDefault();
            return count == null ? null : count as CountItem ?? JObject.FromObject(count).ToObject<CountItem>();
        }

        /// <summary>The gems held, the response's additional items feature tells; none where it has no such feature.</summary>
        public static int GetAdditionalItemsFeature(this SpinResponse response)
        {
            var count = response.Features?.FirstOrDefault(f => f.TriggerType == AdditionalItemsFeatureType)?.Values?.FirstOrDefault();
            return count == null ? 0 : System.Convert.ToInt32(count);
        }

        /// <summary>The prizes of the response's wheel feature, in its order (as the server's objects or as read from
        /// its JSON); none where it has no such feature.</summary>
        public static List<WheelPrize> GetWheelFeature(this SpinResponse response)
        {
            return response.Features?.FirstOrDefault(f => f.TriggerType == WheelFeatureType)?.Values?
                .Select(prize => prize as WheelPrize ?? JObject.FromObject(prize).ToObject<WheelPrize>())
                .ToList() ?? new List<WheelPrize>();
        }

        /// <summary>The response's moving icons (as 197's falling ones): each its cell (counted line by line) and icon; none
        /// where it has no such feature.</summary>
        public static List<Icon> GetDynamicIcons(this SpinResponse response)
        {
            return response.Features?.FirstOrDefault(f => f.TriggerType == DynamicIconsFeatureType)?.Values?
                .Select(icon => icon as Icon ?? JObject.FromObject(icon).ToObject<Icon>())
                .ToList() ?? new List<Icon>();
        }

        /// <summary>The values of the response's feature of that trigger type, each as T (as the server's objects or as
        /// read from its JSON, objects or numbers); none where it has no such feature.</summary>
        public static List<T> GetFeatureValues<T>(this SpinResponse response, string triggerType)
        {
            return response.Features?.FirstOrDefault(f => f.TriggerType == triggerType)?.Values?
                .Select(value => value is T typed ? typed : JToken.FromObject(value).ToObject<T>())
                .ToList() ?? new List<T>();
        }

        /// <summary>The multipliers of the response's multiplier feature (machine 213's; the feature's type invented: no file
        /// names it).</summary>
        public static List<MultiplierMessageItem> GetMultiplierFeature(this SpinResponse response)
        {
            return response.GetFeatureValues<MultiplierMessageItem>("MULTIPLIER");
        }

        /// <summary>The wheels of the response's multi-wheel feature, each value a wheel a bet (machine 222's; the feature's
        /// type invented: no file names it).</summary>
        public static List<List<BetWheelFeatureItem>> GetMultiWheelFeature(this SpinResponse response)
        {
            return response.Features?.FirstOrDefault(f => f.TriggerType == "MULTI_WHEEL")?.Values?
                .Select(wheels => wheels as List<BetWheelFeatureItem> ?? JToken.FromObject(wheels).ToObject<List<BetWheelFeatureItem>>())
                .ToList() ?? new List<List<BetWheelFeatureItem>>();
        }

        /// <summary>The quests of the response's quest feature (machine 200's), in its order.</summary>
        public static List<QuestInfoResponse> GetQuestFeature(this SpinResponse response)
        {
            return response.GetFeatureValues<QuestInfoResponse>("QUEST_FEATURE");
        }

        /// <summary>The response's board game state (its monopoly feature, type invented: no file names it); no step and the
        /// first field where it has no such feature.</summary>
        public static MonopolyFeature GetMonopolyFeature(this SpinResponse response)
        {
            return response.GetFeatureValues<MonopolyFeature>("MONOPOLY").FirstOrDefault() ?? new MonopolyFeature { currentPosition = 1 };
        }

        /// <summary>The response's dance boards, one a bet (machine 212's; the feature's type invented: no file names it).</summary>
        public static List<BetDanceBoardGameItem> GetDanceBoardGameItems(this SpinResponse response)
        {
            return response.GetFeatureValues<BetDanceBoardGameItem>("DANCE_BOARD");
        }

        /// <summary>The dance board of the bet; a board with no chips where the response has none for it.</summary>
        public static BetDanceBoardGameItem GetDanceBoardGameFeature(this SpinResponse response, int betId)
        {
            return response.GetDanceBoardGameItems().FirstOrDefault(i => i.BetId == betId) ?? new BetDanceBoardGameItem { BetId = betId };
        }

        /// <summary>The dance board whose chips still have a step to make (the one the spin played), else null.</summary>
        public static BetDanceBoardGameItem GetDanceBoardGameNotCollectedItem(this SpinResponse response)
        {
            return response.GetDanceBoardGameItems().FirstOrDefault(i => i.ChipDanceBoardGameMessages.Any(c => c.availableStep));
        }

        /// <summary>Whether a chip of the response's dance boards still has a step to make.</summary>
        public static bool GetDanceBoardHasAvailableSteps(this SpinResponse response)
        {
            return response?.GetDanceBoardGameNotCollectedItem() != null;
        }

        /// <summary>The prize tiers of the response's special icons' re-spins (machine 212's panel: the feature `SPECIAL_ICONS_WIN`, its builder's).</summary>
        public static List<SpecialIconWinItem> GetSpecialIconWinFeature(this SpinResponse response)
        {
            return response.GetFeatureValues<SpecialIconWinItem>("SPECIAL_ICONS_WIN");
        }

        /// <summary>The tier the re-spins stand on: the one won, else the highest that the response's sticky icons reach,
        /// else the lowest.</summary>
        public static SpecialIconWinItem GetSpecialIconWinItemFeature(this SpinResponse response)
        {
            var items = response.GetSpecialIconWinFeature().OrderBy(i => i.IconsCount).ToList();
            var stuck = response.StickyIndexes == null ? 0 : response.FromStickyIndexes().Count;
            return items.FirstOrDefault(i => i.Won) ?? items.LastOrDefault(i => i.IconsCount <= stuck) ?? items.FirstOrDefault();
        }

        /// <summary>The cells of a view, reel by reel.</summary>
        public static int IconsCount(this List<List<int>> viewReels)
        {
            return viewReels.Sum(reel => reel.Count);
        }

        /// <summary>Whether the response holds a feature of the trigger type.</summary>
        public static bool IsFeatureExists(this SpinResponse response, string triggerType)
        {
            return response?.Features?.Any(f => f.TriggerType == triggerType) == true;
        }

        /// <summary>The response's feature of that trigger type, where it has one.</summary>
        public static bool TryGetFeature(this SpinResponse response, string triggerType, out FeatureMessage feature)
        {
            feature = response?.Features?.FirstOrDefault(f => f.TriggerType == triggerType);
            return feature != null;
        }

        /// <summary>The locked stacks of the response's lock-it-link feature, in its order (as the server's objects or as
        /// read from its JSON); none where it has no such feature.</summary>
        public static List<LockItLinkItem> GetLockItLink(this SpinResponse response)
        {
            return response.GetFeatureValues<LockItLinkItem>(LockItLinkFeatureType);
        }

        /// <summary>The cells (reel, line) of the response's view that hold one of the icons, reel by reel.</summary>
        public static List<IconIndex> FindIcons(this SpinResponse response, IEnumerable<int> iconIds)
        {
            var ids = new HashSet<int>(iconIds);
            var result = new List<IconIndex>();
            var viewReels = response.ViewReels ?? new List<List<int>>();
            for (var reel = 0; reel < viewReels.Count; reel++)
            {
                for (var line = 0; line < viewReels[reel].Count; line++)
                {
                    if (ids.Contains(viewReels[reel][line]))
                    {
                        result.Add(new IconIndex(reel, line, viewReels[reel][line]));
                    }
                }
            }
            return result;
        }

        public static List<IconIndex> FindIcons(this SpinResponse response, params int[] iconIds)
        {
            return response.FindIcons((IEnumerable<int>)iconIds);
        }

        /// <summary>The cells (reel, line) of the response's sticky icons: the server counts its sticky indexes line by
        /// line, reelsCount cells a line.</summary>
        public static List<IconIndex> FromStickyIndexes(this SpinResponse response, int reelsCount)
        {
            var result = new List<IconIndex>();
            foreach (var index in response.StickyIndexes ?? new List<int>())
            {
                var reel = index % reelsCount;
                var line = index / reelsCount;
                result.Add(new IconIndex(reel, line, response.ViewReels[reel][line]));
            }
            return result;
        }

        /// <summary>The cells of the response's sticky icons on its view's reels.</summary>
        public static List<IconIndex> FromStickyIndexes(this SpinResponse response)
        {
            return response.FromStickyIndexes(response.ViewReels.Count);
        }
    }
}
