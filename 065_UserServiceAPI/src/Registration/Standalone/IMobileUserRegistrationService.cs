using System.Threading;
using System.Threading.Tasks;
using UserService.API.Registration.Models;

namespace UserService.API.Registration.Standalone
{
    /// <summary>
    /// Client's service to authenticate user
    /// <see cref="RegistrationResponse"/>
    /// </summary>
    public interface IMobileUserRegistrationService
    {
        /// <summary>
        /// This method should handle IDFV registration.
        /// </summary>
        /// <param name="clientTypeName">Indicate from which source is this consent is given.</param>
        /// <param name="guid">GUID that is generated during first installation of the app</param>
        /// <param name="idForVendor">Value of <see cref="NSUuid "/> that you can get using object <see cref="UIKit.UIDevice"/>.CurrentDevice.IdentifierForVendor.AsString().</param>
        /// <param name="idForAdvertiser">Value of <see cref="NSUuid "/> that you can get using object <see cref="AdSupport.ASIdentifierManager.SharedManager"/> that is of type <see cref="NSUuid "/>.</param>
        /// <param name="installationToken">Installation token</param>
        /// <param name="cancellationToken">Token to cancel the operations</param>
        Task<RegistrationResponse> RegistrationAppleAsync(string clientTypeName, string guid, string idForVendor,
            string idForAdvertiser, string installationToken,
            CancellationToken cancellationToken);

        /// <summary>
        /// This method should handle GUID and Android ID registration.
        /// </summary>
        /// <param name="clientTypeName">Indicate from which source is this consent is given.</param>
        /// <param name="guid">GUID that is generated during first installation of the app</param>
        /// <param name="androidId">Android id generated with Settings.Secure.AndroidId</param>
        /// <param name="idForAdvertiser">GUID generated with ASIdentifierManager.SharedManager.AdvertisingIdentifier.AsString();</param>
        /// <param name="installationToken">Installation token</param>
        /// <param name="cancellationToken">Token to cancel the operations</param>
        Task<RegistrationResponse> RegistrationAndroidAsync(string clientTypeName, string guid, string androidId,
            string idForAdvertiser, string installationToken, CancellationToken cancellationToken);

        /// <summary>
        /// This method should handle GUID registration.
        /// </summary>
        /// <param name="clientTypeName">Indicate from which source is this consent is given.</param>
        /// <param name="guid">GUID that is generated during first installation of the app</param>
        /// <param name="idForAdvertiser">GUID generated with ASIdentifierManager.SharedManager.AdvertisingIdentifier.AsString();</param>
        /// <param name="installationToken">Installation token</param>
        /// <param name="cancellationToken">Token to cancel the operations</param>
        Task<RegistrationResponse> RegistrationWindowsAsync(string clientTypeName, string guid, string idForAdvertiser,
            string installationToken, CancellationToken cancellationToken);

        /// <summary>
        /// Removes the Apple device credential identified by the same identifier set used in
        /// RegistrationAppleAsync. Pass the values exactly as they were registered, since they
        /// select the credential to delete.
        /// </summary>
        Task DeleteAppleCredentialAsync(string clientTypeName, string guid, string idForVendor, string idForAdvertiser,
            CancellationToken cancellationToken);

        /// <summary>
        /// Android counterpart of the Apple delete. It takes the same guid, Android id and
        /// advertiser id that were passed to RegistrationAndroidAsync, and no installation token.
        /// </summary>
        Task DeleteAndroidCredentialAsync(string clientTypeName, string guid, string androidId, string idForAdvertiser,
            CancellationToken cancellationToken);

        /// <summary>
        /// Unlike RegistrationWindowsAsync, this takes a udid ahead of the guid. Both string
        /// parameters share a type, so swapping udid and guid compiles silently and targets the
        /// wrong credential. Keep the argument order exactly as declared.
        /// </summary>
        Task DeleteWindowsCredentialAsync(string clientTypeName, string udid, string guid, string idForAdvertiser,
            CancellationToken cancellationToken);
    }
}
