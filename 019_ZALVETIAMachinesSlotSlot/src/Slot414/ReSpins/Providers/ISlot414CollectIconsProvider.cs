/*
 * Collect-icons contract: turns a collect-icons DTO plus Slot367ScatValues into a list of
 * Slot414CollectIconModel.
 */
using ZALVETIA.Machines.Slot.Slot.Slot367.Features.Enums;
using ZALVETIA.Machines.Slot.Slot.Slot367.Model;
using ZALVETIA.Machines.Slot.Slot.Slot414.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot414.Models;
using Evtero;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.ReSpins.Providers
{
    public interface ISlot414CollectIconsProvider
    {
        List<Slot414CollectIconModel> Convert(Slot414CollectIconsDto collectIconsDto, Slot367ScatValues scatIcons);
        /// <summary>
        /// Answers, for one grid Point and one side, whether that position counts as a collect.
        /// </summary>
        bool IsCollect(Point position, Slot367ScatPrizeSide side);
    }
}
