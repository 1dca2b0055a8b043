/*
 * Copies a finish-board reward's coins, collectible package id and item list into a model.
 */
using System.Collections.Generic;
using Slots.Common.API.Model.DragonRun.DTO;

namespace ZALVETIA.Common.UI.Model.DragonRun.Models
{
    public class DragonRunMilestoneRewardModel
    {
        public long Coins { get; set; }

        public int CollectiblePackageId { get; set; }

        public List<int> ListOfItems { get; set; }

        public DragonRunMilestoneRewardModel(DragonRunFinishBoardRewardResponse response)
        {
            Coins = response.Coins;
            CollectiblePackageId = response.CollectiblePackageId;
            // The list is assigned by reference, so the model and the response share one list
            // instance.
            ListOfItems = response.ListOfItems;
        }
    }
}
