using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ContentSystem;
using Evtero;
using Slots.Common.Screen;
using ZALVETIA.Machines.Shared;

namespace Slots.Common.RemoteResource.Assets
{
    /// <summary>
    /// Loads the lazy assets through the game's packages (the remote resources download them next to the packaged
    /// ones): each package opened once, as a content provider, and kept until the machine closes; its controls are
    /// made by a control factory over it.
    /// </summary>
    public class RemoteLazyAssetsCommander : IRemoteLazyAssetsCommander, IDisposable
    {
        private readonly Game _game;
        private readonly Dictionary<string, IContentProvider> _packages = new Dictionary<string, IContentProvider>();

        public RemoteLazyAssetsCommander(Game game)
        {
            _game = game;
        }

        public Task<T> CreateAsync<T>(string assetsName, CancellationToken token, params object[] args) where T : UiControl
        {
            token.ThrowIfCancellationRequested();
            if (!_packages.TryGetValue(assetsName, out var package))
            {
                package = _game.GetContentProvider(assetsName);
                _packages[assetsName] = package;
            }
            return Task.FromResult(package == null ? null : new UiControlFactory(package).TryCreateAndInitialize<T>(args));
        }

        public void Dispose()
        {
            foreach (var package in _packages.Values)
            {
                package?.Dispose();
            }
            _packages.Clear();
        }
    }
}
