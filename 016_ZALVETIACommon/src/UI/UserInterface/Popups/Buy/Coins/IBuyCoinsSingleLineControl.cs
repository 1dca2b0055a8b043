/*
 * Disposable view for one coin-purchase line. It raises buy and icon-tooltip clicks, exposes its
 * root, check box and benefit container, and takes price, amount, discounted amount and multiplier
 * as set-only strings.
 */
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using System;
using System.Threading.Tasks;
using System.Threading;

namespace ZALVETIA.Common.UI.UserInterface.Popups.Buy.Coins
{
    public interface IBuyCoinsSingleLineControl: IDisposable
    {
        event Action BuyButtonClicked;
        event Action IconsTooltipClicked;

        string Price { set; }
        string Amount { set; }
        string AmountWithDiscount { set; }
        string Multiplier { set; }

        AbstractNode Root { get; }
        CheckBoxNode CheckBox { get; }
        ContainerNode BenefitContainer { get; }

        /// <summary>
        /// Only the switch to double lines is awaitable; the single-line and font-size switches
        /// return at once.
        /// </summary>
        Task SetDoubleLinesModeAsync(CancellationToken token);
        void SetSingleLineMode();
        void FloatingAnimations();
        void AmountsContainerFloating();
        void SetSmallFontMode();
        void SetBigFontMode();
    }
}
