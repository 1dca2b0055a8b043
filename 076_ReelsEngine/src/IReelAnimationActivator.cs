/*
 * Starts and stops an animation for one icon at a reel position, reports the animation's duration,
 * and holds a ReelEngine reference.
 */
namespace ReelsEngine
{

	public interface IReelAnimationActivator
	{
		ReelEngine Engine { get; set; }
		void Deinitialize();
		void Start(int reelNumber, int iconPosition, int iconIndex, int animationNumber);
		void Stop(int reelNumber, int iconPosition, int iconIndex, int animationNumber);
		float AnimationDuration(int reelNumber, int iconPosition, int iconIndex, int animationNumber);
	}
	 
}
