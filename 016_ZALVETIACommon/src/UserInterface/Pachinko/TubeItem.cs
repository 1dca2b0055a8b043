/*
 * Bundles one tube's scene node, multiplier text and reward holder with nine actions passed in by
 * whoever builds it. Each public method only invokes its matching action, so the skin, content and
 * animation changes are made by the caller's code and not here.
 */
using System;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;

namespace ZALVETIA.Common.UserInterface.Pachinko
{
    /// <summary>
    /// One tube of the ball-drop screen: its node, multiplier text and reward holder, and the
    /// screen's state changes for its skin, content and animations.
    /// </summary>
    public class TubeItem
    {
        /// <summary>
        /// These are fixed at construction and never checked, so a null action passes the
        /// constructor but throws NullReferenceException when its method is called.
        /// </summary>
        private readonly Action _pink;
        private readonly Action _blue;
        private readonly Action _gold;
        private readonly Action _boost;
        private readonly Action _win;
        private readonly Action _dim;
        private readonly Action _hideContent;
        private readonly Action _winUltraBoost;
        private readonly Action _init;

        /// <summary>
        /// All the actions are Action and are matched by position, so swapping two of them, such as
        /// win and dim, still compiles but runs the wrong change.
        /// </summary>
        public TubeItem(AbstractNode tube, BitmapTextNode multiplierText, ContainerNode potHolder,
            Action pink, Action blue, Action gold, Action boost, Action win, Action dim, Action hideContent,
            Action winUltraBoost, Action init)
        {
            Tube = tube;
            MultiplierText = multiplierText;
            PotHolder = potHolder;
            _pink = pink;
            _blue = blue;
            _gold = gold;
            _boost = boost;
            _win = win;
            _dim = dim;
            _hideContent = hideContent;
            _winUltraBoost = winUltraBoost;
            _init = init;
        }

        public AbstractNode Tube { get; }

        public BitmapTextNode MultiplierText { get; }

        public ContainerNode PotHolder { get; }

        public void Pink() => _pink();

        public void Blue() => _blue();

        public void Gold() => _gold();

        public void Boost() => _boost();

        public void Win() => _win();

        public void WinUltraBoost() => _winUltraBoost();

        public void Dim() => _dim();

        public void HideContent() => _hideContent();

        /// <summary>
        /// Resets the tube's animations and hides its boost.
        /// </summary>
        public void Init() => _init();
    }
}
