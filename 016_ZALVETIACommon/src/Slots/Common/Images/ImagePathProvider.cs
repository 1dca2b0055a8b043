using System;

namespace Slots.Common.Images
{
    /// <summary>
    /// Makes the full addresses of the images the server names by their path within a folder of
    /// the images' host (Initialize names the folder).
    /// </summary>
    public class ImagePathProvider
    {
        private readonly string _baseUrl;
        private string _folder = string.Empty;

        public ImagePathProvider(string baseUrl)
        {
            _baseUrl = baseUrl?.TrimEnd('/') ?? string.Empty;
        }

        public void Initialize(string folder)
        {
            _folder = folder?.Trim('/') ?? string.Empty;
        }

        /// <summary>
        /// The image's full address; a web address that is already absolute is kept as it is.
        /// </summary>
        public string GetFullImagePath(string path)
        {
            if (string.IsNullOrEmpty(path)
                || (Uri.TryCreate(path, UriKind.Absolute, out Uri uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)))
            {
                return path;
            }
            string folder = _folder.Length > 0 ? _folder + "/" : string.Empty;
            return _baseUrl + "/" + folder + path.TrimStart('/');
        }
    }
}
