/*
 * Music start and stop calls; IInfinityChallengeMapScreen inherits both.
 */
namespace ZALVETIA.Common.UserInterface
{
	public interface IBackgroundSound
	{
		void PlayMusic();
		void StopMusic();
	}
}
