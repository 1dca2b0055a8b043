/*
 * Turns settings and call arguments into the three request URLs used by RestElleZo, with a fresh
 * UrlBuilder per call and the parameters in the order written here.
 */
namespace ElleZo.Urls
{
    using System;

    /// <summary>
    /// Builds widget, custom page and refresh URLs from settings; UrlBuilder escapes each value.
    /// </summary>
    internal class UriResolver
    {
        private readonly IElleZoSettings _settings;
        private readonly Random _generator;
        
        public UriResolver(IElleZoSettings settings)
        {
            _settings = settings;
            // Seeded from the millisecond part of the current time, a value from 0 to 999.
            _generator = new Random(DateTime.Now.Millisecond);
        }

        public string GetBaseUrlWithQuery()
        {
            return new UrlBuilder(_settings.BaseUrl)
                   .WithParam(ElleZoQueryConstants.ClientId, _settings.ClientId)
                   .WithParam(ElleZoQueryConstants.Platform, _settings.Platform)
                   .WithParam(ElleZoQueryConstants.Language, _settings.Language)
                   .WithParam(ElleZoQueryConstants.RandomSeed, Convert.ToString(_generator.Next()))
                   .Build();
        }

        public string GetCustomPageWithQuery(string pageId, string payload)
        {
            // A null or empty pageId or payload still adds its key, as in
            // page=p1&payload=&client_id=...
            return new UrlBuilder(_settings.CustomPageUrl)
                   .WithParam(ElleZoQueryConstants.PageId, pageId)
                   .WithParam(ElleZoQueryConstants.Payload, payload)
                   .WithParam(ElleZoQueryConstants.ClientId, _settings.ClientId)
                   .WithParam(ElleZoQueryConstants.Platform, _settings.Platform)
                   .WithParam(ElleZoQueryConstants.Language, _settings.Language)
                   .Build();
        }

        public string GetRefreshEndpointUrl(string refreshToken)
        {
            // Yields grant_type=refresh_token&client_id=<id>&refresh_token=<escaped token> after
            // the refresh URL, which RestElleZo posts with no body.
            return new UrlBuilder(_settings.RefreshTokenUrl)
                   .WithParam(ElleZoQueryConstants.GrantType, ElleZoQueryConstants.GrantTypeValue)
                   .WithParam(ElleZoQueryConstants.ClientId, _settings.ClientId)
                   .WithParam(ElleZoQueryConstants.RefreshToken, refreshToken)
                   .Build();
        }
    }
}
