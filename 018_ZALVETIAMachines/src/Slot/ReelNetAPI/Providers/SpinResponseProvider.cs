using System;
using System.Linq;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.ReelNetAPI.Providers
{
    /// <summary>
    /// Turns the server's answer to a spin into the reels engine's spin response: its spin result as the
    /// reels engine reads it, with the kind of win and the level rewards the answer adds.
    /// </summary>
    public class SpinResponseProvider : IProvider<SpinGameResponse, SpinResponse>
    {
        public virtual SpinResponse ConvertObject(SpinGameResponse obj)
        {
            var response = obj.spinResult.ToSpinResponse();
            MapAnswer(obj, response);
            return response;
        }

        public virtual void Map(SpinGameResponse source, SpinResponse target)
        {
            var converted = source.spinResult.ToSpinResponse();
            foreach (var field in typeof(SpinResponse).GetFields())
                field.SetValue(target, field.GetValue(converted));
            foreach (var property in typeof(SpinResponse).GetProperties().Where(p => p.CanWrite))
                property.SetValue(target, property.GetValue(converted));
            MapAnswer(source, target);
        }

        /// <summary>A spin result the server tells beside its answers (a state's last spin) as the reels engine reads it.</summary>
        public static SpinResponse ToInternalSpinRespone(SpinResult spinResult)
        {
            return spinResult.ToSpinResponse();
        }

        /// <summary>What the answer adds to its spin result: the kind of win and the level rewards.</summary>
        private static void MapAnswer(SpinGameResponse source, SpinResponse target)
        {
            target.WinType = source.winType;
            target.ExperienceMultiplier = source.experienceMultiplier;
            target.LevelRewards = source.rewards;
            target.RateStatusEnum = source.RateStatusEnum;
        }

        /// <summary>A bet, line or multiplier feature as the reels engine names it.</summary>
        public static GameFeatureModel ToModel(GameFeature feature)
        {
            if (feature == null)
                return null;
            Enum.TryParse(feature.type, true, out GameFeatureType type);
            return new GameFeatureModel { Id = feature.id, LevelId = feature.levelId, Value = feature.value, Type = type };
        }
    }
}
