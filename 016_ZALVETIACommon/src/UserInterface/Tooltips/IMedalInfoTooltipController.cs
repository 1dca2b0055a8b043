/*
 * Declares a disposable medal info tooltip that takes parent and placeholder nodes (both marked
 * never null) and legacy points, and is shown asynchronously.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Evtero.Scene.V3;

namespace ZALVETIA.Common.UserInterface.Tooltips
{
    public interface IMedalInfoTooltipController : IDisposable
    {
        void Initialize([NotNull] ContainerNode parent, [NotNull] ContainerNode placeholder);
        void SetLegacyPoints(double legacyPoints);
        Task ShowAsync();
    }
}
