/*
 * Syncs the shared "RespinModeFakeReels" tag with the start-game response before base
 * initialization runs. When the respin mode is None, any leftover tag is cleared. Otherwise the
 * tag is set to the Id of the first respin counter. Slot442FakeReelsProvider and
 * Slot442FakeReelsUpdateAfterSpinComponent read this tag later.
 */
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.SharedServices;
using ZALVETIA.Machines.Shared.Slot.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot311.FakeReels.Component;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.Respins;
using ZALVETIA.Machines.Slot.Slot.Slot442.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.FakeReels
{
    public class Slot442FakeReelsInitGameUpdateComponent : Slot311FakeReelsInitGameUpdateComponent
    {
        public Slot442FakeReelsInitGameUpdateComponent(IFakeReelsController fakeReelsController, 
            ISlotSharedDataStorage sharedDataStorage,
            IResponseProvider<Slot442MaasStartGameModel> startGameProvider) : base(fakeReelsController)
        {
            _sharedDataStorage = sharedDataStorage;
            _startGameProvider = startGameProvider;
        }

        public override void Initialize()
        {
            if (_startGameProvider.Current.RespinMode == Slot442ReSpinMode.None)
            {
                if (_sharedDataStorage.ContainsTag("RespinModeFakeReels"))
                {
                    _sharedDataStorage.Clear("RespinModeFakeReels");
                }
            }
            else
            {
                // The stored Id is later used as an index into ReSpinConfig.SpinedReels. First
                // throws if Counters is empty, so any respin mode other than None needs at least
                // one counter.
                _sharedDataStorage.Set("RespinModeFakeReels",
                    _startGameProvider.Current.Respins.Counters.First().Id);
            }

            // Storage is updated first, so anything base initialization reads through the tag
            // reflects this game start's mode.
            base.Initialize();
        }

        private readonly IResponseProvider<Slot442MaasStartGameModel> _startGameProvider;
        private readonly ISlotSharedDataStorage _sharedDataStorage;
    }
}
