/*
 * Slot35 changes two things in the base Slot: its anticipation effects start at the row where a
 * reel displays icon id 1, and it disposes the common content manager it was given.
 */
using ZALVETIA.Machines.VideoSlot.VideoSlot;
using Evtero;
using Evtero.Content;
using Slots.Common;

namespace ZALVETIA.Machines.VideoSlot.Slot35.VideoSlot
{
    using Slot = ZALVETIA.Machines.VideoSlot.VideoSlot.Slot;

    class Slot35 : Slot
    {
        private readonly IContentManager m_commonContentManager;

        public Slot35(SlotsGame game, IContentManager commonContentManager, Slots.Common.Screen.IDispatcher dispatcher)
            : base(game, commonContentManager, dispatcher)
        {
            m_commonContentManager = commonContentManager;
        }

        protected override void UpdateAnticipationReel(int reelIndex)
        {
            var reelSceneObject = ReelsSceneObjects[reelIndex];
            var stopIcon = reelSceneObject.DisplayedIcons.IndexOf(1);

            foreach (var anticipation in m_anticipationMap)
            {
                // Falls back to Positions.Center when the reel does not display that icon.
                anticipation.Value.Play(reelIndex, reelSceneObject, stopIcon > -1 ? stopIcon : (int) Positions.Center);
            }
        }

        public override void Dispose()
        {
            // The slot owns the content manager passed in and disposes it before the base class.
            if (m_commonContentManager != null)
            {
                m_commonContentManager.Dispose();
            }
            base.Dispose();
        }
    }
}
