/*
 * Converts a wheel start DTO into a wheel model. It copies the name and both counters and builds
 * one wedge model per DTO wedge in the same order, each with its prize. Prize type strings become
 * Slot421PrizeTypeEnum through a case-insensitive parse.
 */
using System;
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.Wheel;
using ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus;
using ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus.Config;
using ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus.Models;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Providers
{
    public class Slot421BonusProvider
    {
        public Slot421WheelModel Convert(Slot421WheelStartDto startDto)
        {
            var model = new Slot421WheelModel();
            model.WheelName = startDto.WheelName;
            model.TotalCounter = startDto.TotalCounter;
            model.CurrentCounter = startDto.CurrentCounter;
            model.Wedges = new List<Slot421WheelWedgeModel>();
            
            foreach (var wedge in startDto.Wedges)
            {
                var wedgeModel = new Slot421WheelWedgeModel()
                {
                    WedgeId = wedge.WedgeId,
                    Prize = new Slot421WheelPrizeModel()
                    {
                        PrizeType = ConvertToEnum(wedge.Prize.PrizeType),
                        Value = wedge.Prize.Value
                    }
                };
                model.Wedges.Add(wedgeModel);
            }
            
            return model;
        }

        private Slot421PrizeTypeEnum ConvertToEnum(string prizeType)
        {
            // The TryParse result is ignored. A null or unmatched string leaves result at the
            // enum's default value, so an unknown prize type maps to that member instead of
            // throwing.
            Enum.TryParse<Slot421PrizeTypeEnum>(prizeType, true, out var result);
            return result;
        }
    }
}
