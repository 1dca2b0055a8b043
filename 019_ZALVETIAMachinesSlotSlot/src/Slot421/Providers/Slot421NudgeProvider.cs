/*
 * Converts a reel nudge DTO into a model: it copies the reel id and rotation count and parses the
 * direction string.
 */
using System;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.Nudging;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model.Nudge;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Providers
{
    public class Slot421NudgeProvider
    {
        public Slot421ReelToNudgeModel ConvertObject(Slot421ReelToNudgeDto dto)
        {
            var model = new Slot421ReelToNudgeModel
            {
                ReelId = dto.ReelId,
                Rotation = new Slot421RotationModel
                {
                    Times = dto.Rotation.Times,
                    Direction = GetDirection(dto.Rotation.Direction)
                }
            };

            return model;
        }

        private Slot421NudgeDirection GetDirection(string direction)
        {
            // The parse ignores case. A null or unmatched direction falls back to Down rather than
            // failing the conversion.
            if (!Enum.TryParse<Slot421NudgeDirection>(direction, true, out var result))
            {
                return Slot421NudgeDirection.Down;
            }

            return result;
        }
    }
}
