/*
 * Finds the largest rectangle of matching icons, a super stack, in a spin's visible reel area.
 * GetSuperStack flattens the view into a row-major IconInfo list. It then tries rectangle sizes
 * from the full area down to minStackSize, widest first and tallest within each width, at every
 * position. The first block whose icons share one id (wilds allowed) and all match
 * IconOrdinalPositionMap is returned. A block of wilds alone takes its id from the best win line,
 * and matching icons around the block become AdditionalIcons.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.Actions.NoWinLines;
using ZALVETIA.Machines.Slot.Common.SuperStack;
using Evtero;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.VideoSlot.SuperStack
{
    public class SuperStackDetector
    {
        private Size minStackSize;
        private Size reelAreaSize;
		private const int EmptyIconId = -1;
	    
        private IList<int> wildIconIds;
	    
	    /// <summary>
	    /// Maps ordinal cell numbers to icon ids. It must be set before GetSuperStack and hold a
	    /// key for every cell looked up, since a missing key throws.
	    /// </summary>
	    public SortedDictionary<int, int> IconOrdinalPositionMap { get; set; }
	    
	    public SuperStackDetector(Size minStackSize, Size reelAreaSize, IList<int> wildIconIds)
        {
            this.minStackSize = minStackSize;
            this.reelAreaSize = reelAreaSize;
            this.wildIconIds = wildIconIds;
        }
        

	    public SuperStackDescription GetSuperStack(SpinResult spinResult)
	    {
		    List<IconInfo> plainIconList = ConvertViewReelsToPlainList(spinResult.viewReels);

		    // Example: a 5x3 area with a 3x3 minimum tries 5x3 at one position, then 4x3 at two
		    // positions and 3x3 at three.
		    for (int i = reelAreaSize.Width; i >= minStackSize.Width; i--)
		    {
			    for (int j = reelAreaSize.Height; j >= minStackSize.Height; j--)
			    {
				    int widthShiftCount = reelAreaSize.Width - i;
				    int heightShiftCount = reelAreaSize.Height - j;

				    for (int shiftHor = 0; shiftHor <= widthShiftCount; shiftHor++)
				    {
					    for (int shiftVer = 0; shiftVer <= heightShiftCount; shiftVer++)
					    {
						    List<IconInfo> superStackIconList = SelectIconSubgroup(plainIconList, new Point(shiftHor, shiftVer), new Size(i, j));
						    int superStackIconId = GetSuperStackIconId(superStackIconList);

						    if (superStackIconId != EmptyIconId && WinLinesContainAllStackIcons(superStackIconList))
						    {
							    if (IsWild(superStackIconId))
							    {
								    superStackIconId = GetIconIdForStackedWild(spinResult);
							    }

							    var superStackDescription = new SuperStackDescription
							    {
                                    Position = new Point(shiftHor, shiftVer),
								    Size = new Size(i, j),
								    IconId = superStackIconId
							    };

							    superStackDescription.StackIcons.AddRange(superStackIconList);
							    superStackDescription.AdditionalIcons.AddRange(GetAdditionalStackItems(plainIconList, superStackDescription));

							    return superStackDescription;
						    }
					    }
				    }
			    }
		    }

		    return null;
	    }

	    private bool IsWild(int iconId)
	    {
		    return wildIconIds.Contains(iconId);
	    }

	    /// <summary>
	    /// Takes the win line with the largest winAmount, preferring the one with the most icons on
	    /// ties, and maps its positions to ids. Returns the first non-wild id, or the first
	    /// configured wild id when all are wild. Needs at least one win line, since Max throws on
	    /// an empty sequence.
	    /// </summary>
	    private int GetIconIdForStackedWild(SpinResult spinResult)
	    {
            var firstWildIconId = wildIconIds.First();
		    var winLines = spinResult.winLines;

		    long maxWinAmount = winLines.Max(p => p.winAmount);

		    List<int> winLinePositionIconIdList = winLines.Where(p => p.winAmount == maxWinAmount).OrderByDescending(p => p.icons.Count).First().icons.Select(lineIconsPosition =>
		    {
			    return IconOrdinalPositionMap[lineIconsPosition];
		    }).ToList();

		    if (winLinePositionIconIdList.Any(p => !wildIconIds.Contains(p)))
		    {
                firstWildIconId = winLinePositionIconIdList.First(p => !wildIconIds.Contains(p));
		    }

		    return firstWildIconId;
	    }

        private IEnumerable<IconInfo> GetAdditionalStackItems(List<IconInfo> iconList, SuperStackDescription superStackDescription)
	    {
		    List<IconInfo> resultList = new List<IconInfo>();

		    var areaSizeSelectionList = SelectIconSubgroup(iconList, new Point(0, 0), reelAreaSize).ToList();

		    var restOfAreaList = areaSizeSelectionList.Except(superStackDescription.StackIcons).ToList();

		    if (restOfAreaList.Count > 0)
		    {
			    resultList.AddRange(restOfAreaList.Where(p => IconIsSurroundingForStack(p, superStackDescription)));
		    }

		    return resultList;
	    }

        private bool IconIsSurroundingForStack(IconInfo icon, SuperStackDescription superStackDescription)
	    {
		    // A surrounding icon qualifies if it has the stack's id or is any wild, and it must
		    // also match its entry in IconOrdinalPositionMap.
		    bool properIconId = icon.IconId == superStackDescription.IconId || IsWild(icon.IconId);
		    return properIconId && (IconOrdinalPositionMap[icon.OrdinalNumber] == icon.IconId);
	    }

	    private bool WinLinesContainAllStackIcons(IEnumerable<IconInfo> stack)
	    {
		    return stack.All(p => (IconOrdinalPositionMap[p.OrdinalNumber] == p.IconId));
	    }


        /// <summary>
        /// Reads viewReels as [row][reel] for reelAreaSize.Height rows; each row needs exactly
        /// reelAreaSize.Width entries for OrdinalNumber and the index math in SelectIconSubgroup to
        /// agree. A null input, an empty list or a null row yields null.
        /// </summary>
        List<IconInfo> ConvertViewReelsToPlainList(List<List<int>> viewReels)
        {
            if (viewReels == null)
            {
                return null;
            }

            var iconsMatrix = viewReels;

            if (iconsMatrix.Count == 0)
            {
                return null;
            }

            List<IconInfo> iconList = new List<IconInfo>();
                
            for (var rowI = 0; rowI < reelAreaSize.Height; rowI++)
            {
                var iconRow = iconsMatrix[rowI];

                if (iconRow == null)
                {
                    return null;
                }

                var rowID = rowI;
                    
                iconList.AddRange(iconRow.Select((iconId, ri) =>
                {
                    return new IconInfo()
                    {
                        IconId = iconId,
                        ReelId = ri,
                        RowId = rowID,
                        OrdinalNumber = (rowID * reelAreaSize.Width) + ri
                    };
                }));
            }

            return iconList;
        }

        private List<IconInfo> SelectIconSubgroup(List<IconInfo> sourceList, Point position, Size subGroupSize)
        {
            List<IconInfo> iconSGroup = new List<IconInfo>();

            for (int indexJ = position.Y; indexJ < position.Y + subGroupSize.Height; indexJ++)
            {
                // One row slice per rectangle row. Example: with a Width of 5, position (1,2) and
                // size 3x2 take indices 11-13 and 16-18.
                iconSGroup.AddRange(sourceList.GetRange((position.X) + (indexJ * reelAreaSize.Width), subGroupSize.Width));
            }

            return iconSGroup;
        }

        /// <summary>
        /// An all-same block, wilds included, returns that id directly. Otherwise wilds are
        /// ignored: {5,5,W} gives 5, while {5,6,W} or two different wild ids give -1.
        /// </summary>
        private int GetSuperStackIconId(List<IconInfo> iconsList)
        {
            if (iconsList == null || !iconsList.Any())
            {
                return EmptyIconId;
            }

            var distinctIconIdList = iconsList.Select(p => p.IconId).Distinct().ToList();

            if (distinctIconIdList.Count() == 1)
            {
                return distinctIconIdList.First();
            }

            var idWithoutWilds = distinctIconIdList.Except(wildIconIds).ToArray();

            if (idWithoutWilds.Length != 1)
            {
                return EmptyIconId;
            }

            return idWithoutWilds.First();
        }

    }
}
