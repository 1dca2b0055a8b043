/*
 * Copies the side panel's extra-wheel count and turns its TimeToHit milliseconds into a remaining
 * TimeSpan that, unlike the board models, stays relative to the moment of the response.
 */
using System;
using Slots.Common.API.Model.DragonRun.DTO;

namespace ZALVETIA.Common.UI.Model.DragonRun.Models
{
    public class DragonRunLeftSidePanelInfo
    {
        public int ExtraWheelsAmount { get; set; }

        public TimeSpan TimeToAttackLeft { get; set; }

        public DragonRunLeftSidePanelInfo(DragonRunLeftSidePanelInfoResponse response)
        {
            ExtraWheelsAmount = response.ExtraWheels;
            TimeToAttackLeft = TimeSpan.FromMilliseconds(response.TimeToHit);
        }
    }
}
