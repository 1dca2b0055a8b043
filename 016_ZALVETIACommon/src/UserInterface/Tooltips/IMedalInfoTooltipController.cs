using System;
using System.Threading.Tasks;
using ZALVETIA.Common.Model.Levels;
using ZALVETIA.Common.Scene;
using ZALVETIA.Common.UI.Model.Rooms;
using ZALVETIA.Common.UserInterface.Model.Levels.Medal;
using ZALVETIA.Common.Utils.Managers.Interfaces.Service.Account;
using JetBrains.Annotations;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Nodes.Style;

namespace ZALVETIA.Common.UserInterface.Tooltips
{
    /// <summary>
    /// Medal info tooltip; call Initialize before ShowAsync.
    /// </summary>
    public interface IMedalInfoTooltipController : IDisposable
    {
        void Initialize([NotNull] ContainerNode parent, [NotNull] ContainerNode placeholder);
        void SetLegacyPoints(double legacyPoints);
        Task ShowAsync();
    }
}
