/*
 * Measures real time between Calculate calls with a stopwatch and returns a GameTime of frame
 * count, total time and frame step. Start resets the totals, while Pause and Stop only halt the
 * watch. TotalTime adds the raw elapsed time, but the step is either a fixed value or the measured
 * time clamped, and then it is scaled by TimeScale.
 */
using System.Diagnostics;


namespace Evtero.Components;

using TimeSpan = System.TimeSpan;

public class GameTimeCalculator
{
  private readonly Stopwatch _frameStopWatch;
  private TimeSpan _totalTime;
  private uint _totalFrames;
  private readonly double _fixedLastUpdateTime;

  
  public bool IsFixedTimeStep;
  public float TimeScale;
  public float TimeClampValue;
  
  
  public GameTimeCalculator() : this(0) { }
  public GameTimeCalculator(uint refreshRateDivider)
  {
    _frameStopWatch = new System.Diagnostics.Stopwatch();
    // With divider 2 this is 2 × 10,000,000 / 60, about 333,333 ticks (33.3 ms).
    _fixedLastUpdateTime = (TimeSpan.TicksPerSecond * refreshRateDivider) / 60.0f;
    TimeScale = 1.0f;
    TimeClampValue = 0.1f;
  }
  
  
  public TimeSpan TotalTime => _totalTime;

  public uint TotalFrames => _totalFrames;
  
  public void Start () 
  {
    _totalTime = TimeSpan.Zero;
    _totalFrames = 0;
    _frameStopWatch.Start();
  }
  
  public void Resume ()
  {
    _frameStopWatch.Start();
  }
  
  public void Pause ()
  {
    _frameStopWatch.Stop();
  }
  
  public void Stop ()
  {
    _frameStopWatch.Stop();
  }
  
  public GameTime Calculate()
  {
    TimeSpan elapsedTime = _frameStopWatch.Elapsed;
    // Restart zeroes the watch and also starts it, so each frame is measured from this call.
    _frameStopWatch.Restart();
    _totalTime += elapsedTime;
    _totalFrames++;
    double elapsedTimeTicks;
    if (IsFixedTimeStep)
    {
      elapsedTimeTicks = _fixedLastUpdateTime;
    }
    else
    {
      // Caps the step at TimeClampValue seconds: at 0.1 a 250 ms frame counts as 100 ms (1,000,000
      // ticks).
      elapsedTimeTicks = Utils.MathHelper.Clamp(
        (double) elapsedTime.Ticks, 
        0.0, 
        (double) (TimeSpan.TicksPerSecond * TimeClampValue));
    }
    elapsedTimeTicks *= TimeScale;
    return new GameTime(_totalFrames, _totalTime, new TimeSpan((long) elapsedTimeTicks));
  }
}
