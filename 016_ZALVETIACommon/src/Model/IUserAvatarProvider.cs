using System;
using System.Threading;
using Evtero.Scene.V3;

namespace ZALVETIA.Common.Model
{
    /// <summary>
    /// Places users' avatars into holders; tells when the avatars' remote package arrived, so
    /// that avatars can be shown again from it.
    /// </summary>
    public interface IUserAvatarProvider : IDisposable
    {
        event Action OnRemotePackageDownloaded;

        void AddBigAvatar(ContainerNode holder, string avatarId, string userSnId, CancellationToken token);
    }
}
