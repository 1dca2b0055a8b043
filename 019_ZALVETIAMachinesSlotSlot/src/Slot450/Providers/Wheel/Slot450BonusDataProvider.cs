/*
 * Converts wheel DTOs into wheel models in two forms: the wheel as offered at start, and a played
 * wheel that also carries the selection id and the won wedge id. Both overloads copy the wheel
 * name and counters, then turn each wedge into a wedge model. Each prize's type string is parsed
 * into the prize enum and its value is copied. The class keeps no state between calls.
 */
using System;
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.Wheel;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Wheel.Enums;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model.Wheel;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Providers.Wheel
{
    public class Slot450BonusDataProvider
    {
        public Slot450WheelModel Convert(Slot450WheelStartDto startDto)
        {
            var wheelModel = new Slot450WheelModel
            {
                WheelName = startDto.WheelName,
                TotalCounter = startDto.TotalCounter,
                CurrentCounter = startDto.CurrentCounter,
                Wedges = new List<Slot450WheelWedgeModel>()
            };

            // Wedges are copied in DTO order; an empty list gives a wheel with no wedges.
            foreach (var wedge in startDto.Wedges)
            {
                var wedgeModel = new Slot450WheelWedgeModel
                {
                    WedgeId = wedge.WedgeId,
                    Prize = new Slot450WheelPrizeModel
                    {
                        PrizeType = ConvertToEnum(wedge.Prize.PrizeType),
                        Value = wedge.Prize.Value
                    }
                };
                
                wheelModel.Wedges.Add(wedgeModel);
            }

            return wheelModel;
        }
        
        public Slot450PlayedWheelModel Convert(Slot450WheelDto playedWheel)
        {
            // The won wedge is stored only as an id, and readers match it against the wedge ids
            // copied below.
            var wheelPlayedModel = new Slot450PlayedWheelModel
            {
                SelectionId = playedWheel.SelectionId,
                WonWedgeId = playedWheel.WonWedgeId,
                Wheel = new Slot450WheelModel
                {
                    WheelName = playedWheel.Wheel.WheelName,
                    TotalCounter = playedWheel.Wheel.TotalCounter,
                    CurrentCounter = playedWheel.Wheel.CurrentCounter
                }
            };
            
            foreach (var wedge in playedWheel.Wheel.Wedges)
            {
                var wedgeModel = new Slot450WheelWedgeModel
                {
                    WedgeId = wedge.WedgeId,
                    Prize = new Slot450WheelPrizeModel
                    {
                        PrizeType = ConvertToEnum(wedge.Prize.PrizeType),
                        Value = wedge.Prize.Value
                    }
                };
                
                wheelPlayedModel.Wheel.Wedges.Add(wedgeModel);
            }

            return wheelPlayedModel;
        }
        
        /// <summary>
        /// Parsing ignores case, so "jackpot" and "JACKPOT" give the same member; a string that
        /// matches no member leaves result at the enum's default, its zero value, and no exception
        /// is thrown.
        /// </summary>
        private Slot450WheelPrizeType ConvertToEnum(string prizeType)
        {
            Enum.TryParse(prizeType, true, out Slot450WheelPrizeType result);
            return result;
        }
    }
}
