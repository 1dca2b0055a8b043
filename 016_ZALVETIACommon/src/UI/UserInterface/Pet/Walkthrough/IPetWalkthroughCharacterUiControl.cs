/*
 * Disposable walkthrough pet character. It adds float feed and happy durations, intro show and
 * hide, and hatching steps. The born and crack-egg steps each come in a synchronous form and a
 * Task form, and the Task forms take no cancellation token.
 */
using System.Threading.Tasks;
using Slots.Common.Screen;
using System;

namespace ZALVETIA.Common.UI.UserInterface.Pet.Walkthrough
{
    public interface IPetWalkthroughCharacterUiControl : IPetCharacter, IDisposable
    {
        float FeedStateDuration { get; }
        float HappyStateDuration { get; }
        void ShowWalkthroughIntro();
        void HideWalkthroughIntro();

        void PetSpineRoot_Born();
        Task PetSpineRoot_BornAsync();
        void Pet0_BornState();

        Task CrackEggAsync();
        void CrackEgg();

        void OutOfEgg();
    }
}
