/*
 * Rewrites the icon grids of server responses before the reel engine receives them.
 * Slot86ResponseProviderFactory registers two machine-specific converters and the shared scatter
 * converter. Each machine-specific converter first runs the base conversion, then edits the
 * resulting lists in place through IconConverter. A spin without win lines has every 16 replaced
 * by a random id from 3 to 10, and every spin then gets the 28-to-31 rewrite. A start-game
 * response with free spins has ids 8 to 11 replaced by random ids from 3 to 6.
 */
using ZALVETIA.Machines.Slot.ReelNetAPI.Providers;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.API.Model.Machine;
using System;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot86
{
    static class IconConverter
    {
        public static void ConvertIcons(List<List<int>> viewReels, int id)
        {
            if (viewReels == null)
                return;

            for (int i = 0; i < viewReels.Count; i++)
            {
                for (int j = 0; j < viewReels[i].Count; j++)
                {
                    if (viewReels[i][j] == id)
                        viewReels[i][j] = _random.Next(3,11);
                }
            }
        }       
        
        public static void ConvertLowIconsToHigh(List<List<int>> viewReels)
        {
            if (viewReels == null)
                return;

            for (int i = 0; i < viewReels.Count; i++)
            {
                for (int j = 0; j < viewReels[i].Count; j++)
                {
                    int value = viewReels[i][j];
                    if (value >= 8 && value <= 11)                    
                        viewReels[i][j] = _random.Next(3, 7);                    
                }
            }
        }

        public static void ConvertTarzanIcons(List<List<int>> viewReels)
        {
            if (viewReels == null)
                return;

            // Triggers only when every entry of list 2 is 28; an empty list 2 also passes, because
            // a count of 0 equals 0. The method indexes lists 1, 2 and 3, so the grid needs at
            // least four lists.
            if (viewReels[2].FindAll(x => x == 28).Count == viewReels[2].Count)
            {
                for (int j = 0; j < viewReels[3].Count; j++)
                {
                    if (viewReels[3][j] == 28)
                        viewReels[3][j] = 31;
                }

                for (int j = 0; j < viewReels[1].Count; j++)
                {
                    if (viewReels[1][j] == 28)
                        viewReels[1][j] = 31;
                }
            }            
        }

        private static Random _random = new Random();
    }

    public class Slot86StartGameResponseProvider : StartGameResponseProvider
    {
        public override ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse ConvertObject(Slots.Common.API.Model.Machine.StartGameResponse response)
        {
            var result = base.ConvertObject(response);
            if(result.SpinResponse.FreeSpins.Count > 0)
                IconConverter.ConvertLowIconsToHigh(result.SpinedReels);

            return result;
        }
    }

    public class Slot86SpinResponseProvider : SpinResponseProvider
    {
        public override SpinResponse ConvertObject(SpinGameResponse response)
        {
            var result = base.ConvertObject(response);
            // With no win lines, the 16 swap happens before the 28 rewrite below, which runs on
            // every spin whether or not it won.
            if(result.WinLines == null || result.WinLines.Count == 0)
                IconConverter.ConvertIcons(result.ViewReels, 16);

            IconConverter.ConvertTarzanIcons(result.ViewReels);

            return result;
        }
    }

    public class Slot86ResponseProviderFactory : ProviderFactory
    {
        public Slot86ResponseProviderFactory()
        {           
            Register<SpinGameResponse, SpinResponse>(new Slot86SpinResponseProvider());
            Register<Slots.Common.API.Model.Machine.StartGameResponse, ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse>(new Slot86StartGameResponseProvider());
            Register<ScatterMiniGameMessage, ScatterResponse>(new ScatterGameResponseProvider());
        }

      
    }
}
