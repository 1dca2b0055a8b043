/*
 * Turns the scat values of the answers into icon indexes at their cells, each with the config's
 * re-spin cash icon id. Nothing is cached, so each call reads what the providers hold at that
 * moment.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot367.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot367.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot367.Features.Respins.Sticky
{
    /// <summary>
    /// The coins held on the re-spins' board as the answers tell them: those of the last
    /// spin's answer (or else the start's), and the new ones, which the answer before did not hold.
    /// </summary>
    public class Slot367StickyIconProvider : ISlot367StickyIconProvider
    {
        private readonly IResponseProvider<Slot367MaasSpinModel> _responseProvider;
        private readonly IResponseProvider<Slot367MaasStartGameModel> _startGameResponseProvider;
        private readonly Slot367IconsConfig _iconsConfig;

        public Slot367StickyIconProvider(IResponseProvider<Slot367MaasSpinModel> responseProvider,
            IResponseProvider<Slot367MaasStartGameModel> startGameResponseProvider, Slot367IconsConfig iconsConfig)
        {
            _responseProvider = responseProvider;
            _startGameResponseProvider = startGameResponseProvider;
            _iconsConfig = iconsConfig;
        }

        /// <summary>
        /// If there is no current spin answer, or it has no scat values, the start-game answer's
        /// coins are used. If neither has any, the list is empty.
        /// </summary>
        public IList<IconIndex> GetStickyIcons() =>
            ToIcons(_responseProvider.Current?.ScatValues ?? _startGameResponseProvider.Current?.ScatValues).ToList();

        public IList<IconIndex> GetNewStickyIconsIndexes()
        {
            // The previous coins become points so that a coin counts as new by its cell alone.
            // With no previous answer, every current coin is new.
            var previous = ToIcons(_responseProvider.Previous?.ScatValues).Select(icon => icon.AsPoint()).ToList();
            return ToIcons(_responseProvider.Current?.ScatValues).Where(icon => !previous.Contains(icon.AsPoint())).ToList();
        }

        public bool IsNewLandedIcon(Point position) => GetNewStickyIconsIndexes().Any(icon => icon.AsPoint().Equals(position));

        /// <summary>
        /// A null values object or a null list gives an empty sequence, not null.
        /// </summary>
        private IEnumerable<IconIndex> ToIcons(Slot367ScatValues values) =>
            values?.ScatIconsValues?.Select(value => new IconIndex(value.Position.X, value.Position.Y, _iconsConfig.RespinCashIconId))
            ?? Enumerable.Empty<IconIndex>();
    }
}
