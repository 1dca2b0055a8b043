using System;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;

namespace ZALVETIA.Common.UserInterface.UserCenter.UserProfile
{
    /// <summary>
    /// The profile's legacy medal: its progress bar, value texts, medals' holder and the captions' states for a first
    /// or a next medal. Nothing calls it beyond its making.
    /// </summary>
    public class UserLegacyMedalView
    {
        private readonly ProgressBarNode _progress;
        private readonly BitmapTextNode _valueTxt;
        private readonly BitmapTextNode _progressValueTxt;
        private readonly ContainerNode _medalsHolder;
        private readonly Action _showFirstMedal;
        private readonly Action _showNextMedal;

        public UserLegacyMedalView(ProgressBarNode progress, BitmapTextNode valueTxt, BitmapTextNode progressValueTxt,
            ContainerNode medalsHolder, Action showFirstMedal, Action showNextMedal)
        {
            _progress = progress;
            _valueTxt = valueTxt;
            _progressValueTxt = progressValueTxt;
            _medalsHolder = medalsHolder;
            _showFirstMedal = showFirstMedal;
            _showNextMedal = showNextMedal;
        }
    }
}
