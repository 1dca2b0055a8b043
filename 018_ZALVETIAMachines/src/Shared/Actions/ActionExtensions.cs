using System.Collections.Generic;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Shared.Actions
{
    /// <summary>The machines' helpers for building actions.</summary>
    public static class ActionExtensions
    {
        /// <summary>The list itself, with an empty action added when it holds none, so a sequence of it can run.</summary>
        public static List<AbstractIntervalAction> AddEmptyIfNone(this List<AbstractIntervalAction> actions)
        {
            if (actions.Count == 0)
                actions.Add(new EmptyIntervalAction(0));
            return actions;
        }

        /// <summary>An action that plays the sound (from its start) when it runs.</summary>
        public static AbstractIntervalAction GetPlaySoundAnimation(this SoundPlayerNode sound)
        {
            return new FuncIntervalAction(() => sound.Play(), true);
        }
    }
}
