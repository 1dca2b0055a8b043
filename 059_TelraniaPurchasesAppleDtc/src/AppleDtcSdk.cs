/*
 * Drives purchases through an external checkout page and talks to the payments service over HTTP.
 * StartPurchase opens the checkout URL in a browser and returns a task that stays pending until
 * the deep link service reports the return link. OnDeeplinkReceived parses that link and completes
 * the task when its correlation id matches the one stored in _activePurchase. Product details,
 * approved transactions and acknowledgement are JSON POSTs whose failures come back as SDK_ERROR
 * responses instead of exceptions. The user id sent with requests is decoded from the auth token
 * once, in the constructor, and Dispose detaches the deep link handler and cancels any pending
 * purchase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Telrania.Http;
using Telrania.Http.Request;
using Telrania.Http.Utils;
using Telrania.Purchases.AppleDtc.Dto;
using Telrania.Purchases.AppleDtc.Metronome;
using Telrania.Purchases.EPayments.AppleDtc;
using Telrania.Purchases.EPayments.Models;
using Telrania.Serialization;
using Melretix.Metronome.Abstractions;
using Melretix.Threading.Tasks;

namespace Telrania.Purchases.AppleDtc
{
    public class AppleDtcSdk : IAppleDtcSdk
    {
        private readonly IHttpService _httpService;
        private readonly IDtoFormatter _dtoFormatter;

        private readonly IAppleDtcBrowser _browser;

        private readonly IAppleDtcDeepLinkService _deeplinkService;

        private readonly AppleDtcSettings _settings;

        private readonly AuthenticationInfo _authInfo;

        private readonly UrlsResolver _urlsResolver;

        /// <summary>
        /// Correlation id and completion source of the one purchase awaiting its return deep link;
        /// both are null by default and after opening the browser failed.
        /// </summary>
        private (string correlationId, TaskCompletionSource<StartPurchaseResponse> tcs) _activePurchase;

        /// <summary>
        /// Raised when a successful deep link arrives for a correlation id other than the pending
        /// one; no StartPurchase task receives such a purchase.
        /// </summary>
        public event Action PurchaseUpdated;

        public AppleDtcSdk(
            IHttpService httpService,
            IDtoFormatter dtoFormatter,
            IAppleDtcBrowser browser,
            IAppleDtcDeepLinkService deeplinkService,
            AppleDtcSettings settings)
        {
            // The check runs before any field is assigned, so a failed construction subscribes to
            // nothing.
            if (browser == null || deeplinkService == null || httpService == null || dtoFormatter == null || settings == null)
            {
                throw new ArgumentNullException("One of the required dependencies is null", innerException: null);
            }

            // All four settings must be non-empty; AuthToken is needed here because the user id is
            // decoded from it below.
            if (string.IsNullOrEmpty(settings.AuthToken) || string.IsNullOrEmpty(settings.EPaymentsUrl) || string.IsNullOrEmpty(settings.EnvName) || string.IsNullOrEmpty(settings.PackageName))
            {
                throw new ArgumentException("Missing required settings for AppleDtcSdk", nameof(settings));
            }

            _httpService = httpService;
            _dtoFormatter = dtoFormatter;
            _browser = browser;
            _deeplinkService = deeplinkService;
            _settings = settings;

            // Computed once, so a later assignment to settings.AuthToken does not change the user
            // id or token this instance sends.
            _authInfo = GetAuthInfoFromToken(_settings.AuthToken);
            _urlsResolver = new UrlsResolver(_settings.EnvName);

            // From here on, every deep link raised by the service is routed to OnDeeplinkReceived
            // until Dispose unsubscribes.
            _deeplinkService.DeepLinkActivated += OnDeeplinkReceived;

            MetronomeManager.Publish(new SdkCreatedEvent { user_id = _authInfo.UserId });
        }

        private void OnDeeplinkReceived(string deepLink)
        {
            // Links that do not contain the configured address are ignored and leave any pending
            // purchase waiting; the test is a plain substring match.
            if (deepLink.Contains(_deeplinkService.DeepLinkAddress))
            {
                try
                {
                    var response = ParseDeepLinkData(deepLink);

                    // On a match the pending task gets the parsed response; TrySetResult does
                    // nothing if that task already finished, so a repeated link cannot replace the
                    // first result.
                    if (_activePurchase.correlationId == response.CorrelationId)
                    {
                        _activePurchase.tcs?.TrySetResult(response);
                    }
                    else
                    {
                        // A mismatch still completes the pending task, with an SDK_ERROR response,
                        // and the foreign correlation id goes to telemetry.
                        var error = ErrorResponse<StartPurchaseResponse>("Received deeplink with different correlationId then the one in progress. correlationId: " + response.CorrelationId);

                        _activePurchase.tcs?.TrySetResult(error);
                        MetronomeManager.Publish(new OperationErrorEvent(error.ErrorMessage, "OnDeeplinkReceived"));

                        if (response.IsSuccessResponse)
                        {
                            PurchaseUpdated?.Invoke();
                        }
                    }
                }
                catch (Exception e)
                {
                    // Parse failures such as a malformed URI resolve the pending purchase with
                    // SDK_ERROR instead of propagating to whoever raised the event.
                    _activePurchase.tcs?.TrySetResult(ErrorResponse<StartPurchaseResponse>(e, "OnDeeplinkReceived"));
                }
            }
        }

        /// <summary>
        /// Publishes an OperationErrorEvent with the exception type and optional correlation id,
        /// then builds the response from the exception message.
        /// </summary>
        private T ErrorResponse<T>(Exception e, string operationName, string correlationId = null) where T : CommonResponse, new()
        {
            MetronomeManager.Publish(new OperationErrorEvent(e, operationName, correlationId));
            return ErrorResponse<T>(e.Message);
        }

        /// <summary>
        /// Works for any response type; e.g. message "timeout" yields ResponseCode SDK_ERROR and
        /// ErrorMessage "Exception occurred: timeout".
        /// </summary>
        private T ErrorResponse<T>(string message) where T : CommonResponse, new()
        {
            var response = new T
            {
                ResponseCode = ResponseCode.SDK_ERROR,
                ErrorMessage = "Exception occurred: " + message
            };

            return response;
        }

        public async Task<ProductDetailsResponse> GetProductDetails(List<string> productIds, string locale = "en")
        {
            var detailsRequest = new GetProductDetailsRequestDto(
                packageName: _settings.PackageName,
                skus: productIds,
                appUid: _authInfo.UserId,
                locale: locale);

            // The request is built and serialized before the try, so an exception there reaches
            // the caller instead of becoming an SDK_ERROR response.
            var httpRequest = new HttpRequest(HttpMethod.Post, $"{_urlsResolver.GetPpsApiUrl()}/payment/product/details").WithJsonContent(_dtoFormatter.Serialize(detailsRequest));
            try
            {
                var response = await _httpService.GetStringResponseAsync(httpRequest, default).ConfigureAwaitSafe();
                var detailsResponse = _dtoFormatter.Deserialize<ProductDetailsResponseDto>(response.Content);

                // The server's numeric code is cast directly to ResponseCode; null details or
                // prices lists become empty lists.
                return new ProductDetailsResponse
                {
                    ResponseCode = (ResponseCode)detailsResponse.responseCode,
                    DetailsList = detailsResponse.details?.Select(d => new ProductDetails
                    {
                        Description = d.description,
                        ProductId = d.productId,
                        Title = d.title,
                        Type = d.type,
                        BillingCycle = d.billingCycle,
                        TrialPeriod = d.trialPeriod,
                        Prices = d.prices?.Select(p => new ProductPrice
                        {
                            Currency = p.currency,
                            Price = p.price,
                            Tax = p.tax,
                            TaxRate = p.taxRate,
                            TotalPrice = p.totalPrice,
                            CurrencyCode = p.currencyCode
                        }).ToList() ?? new List<ProductPrice>()

                    })?.ToList() ?? new List<ProductDetails>()
                };
            }
            catch (Exception e)
            {
                return ErrorResponse<ProductDetailsResponse>(e, nameof(GetProductDetails));
            }
        }

        public Task<StartPurchaseResponse> StartPurchase(string productId, StartPurchaseExtras extras = null)
        {
            // Both checks throw synchronously because the method is not async: invalid input
            // surfaces at the call, not in the returned task.
            VerifyProductId(productId);
            // The caller's AppTransactionId doubles as the correlationId that the return deep link
            // must echo back.
            var transactionId = GetTransactionId(extras);

            var tcs = new TaskCompletionSource<StartPurchaseResponse>();

            // Only one purchase can be awaited, so a still-pending earlier task is resolved as
            // SDK_CANCELED before being replaced.
            _activePurchase.tcs?.TrySetResult(new StartPurchaseResponse { ResponseCode = ResponseCode.SDK_CANCELED });
            _activePurchase = (transactionId, tcs);

            var deeplink = string.Format(_deeplinkService.DeepLinkUrlScheme + "://" + _deeplinkService.DeepLinkAddress);
            // The checkout URL carries the return link, user id, full auth token, package, product
            // and correlation id as query parameters.
            var url = UriQueryBuilder.Build(_settings.EPaymentsUrl, new Dictionary<string, string>
            {
                { "returnURL", deeplink },
                { "appUid", _authInfo.UserId },
                { "appUserToken", _authInfo.AuthToken },
                { "packageName", _settings.PackageName },
                { "productId", productId },
                { "correlationId", transactionId }
            }, false);

            try
            {
                MetronomeManager.Publish(new PurchaseRequestedEvent { correlation_id = transactionId, product_id = productId });
                // The returned task completes only through OnDeeplinkReceived, a later
                // StartPurchase or Dispose; no timeout is applied here.
                _browser.OpenUrl(url);
                return tcs.Task;
            }
            catch (Exception e)
            {
                // Clearing the slot stops any later deep link from targeting this abandoned task.
                _activePurchase = default;
                return Task.FromResult(ErrorResponse<StartPurchaseResponse>(e, nameof(StartPurchase), transactionId));
            }
        }

        /// <summary>
        /// The result carries only the server's response code.
        /// </summary>
        public async Task<CommonResponse> ConsumePurchase(string purchaseToken)
        {
            var request = new AcknowledgeTransactionRequestDto
            {
                packageName = _settings.PackageName,
                purchaseToken = purchaseToken
            };

            var httpRequest = new HttpRequest(HttpMethod.Post, $"{_urlsResolver.GetPpsApiUrl()}/payment/transaction/acknowledge").WithJsonContent(_dtoFormatter.Serialize(request));

            try
            {
                var response = await _httpService.GetStringResponseAsync(httpRequest, default).ConfigureAwaitSafe();
                return _dtoFormatter.Deserialize<CommonResponseDto>(response.Content).ToModel();
            }
            catch (Exception e)
            {
                return ErrorResponse<CommonResponse>(e, nameof(ConsumePurchase));
            }
        }

        /// <summary>
        /// Requests purchases approved but not yet acknowledged for this user, filtered by product
        /// type, which defaults to "INAPP".
        /// </summary>
        public async Task<TransactionsResponse> GetApprovedUnacknowledgedTransactions(string productType = "INAPP")
        {
            var request = new ApprovedTransactionsRequestDto
            {
                appUid = _authInfo.UserId,
                packageName = _settings.PackageName,
                type = productType,
                userToken = _authInfo.AuthToken
            };

            var httpRequest = new HttpRequest(HttpMethod.Post, $"{_urlsResolver.GetPpsApiUrl()}/payment/transaction/approved").WithJsonContent(_dtoFormatter.Serialize(request));

            try
            {
                var response = await _httpService.GetStringResponseAsync(httpRequest, default).ConfigureAwaitSafe();
                // ToModel runs inside the try, so a malformed purchase entry also yields an
                // SDK_ERROR response.
                return _dtoFormatter.Deserialize<TransactionResponseDto>(response.Content).ToModel(_dtoFormatter);
            }
            catch (Exception e)
            {
                return ErrorResponse<TransactionsResponse>(e, nameof(GetApprovedUnacknowledgedTransactions));
            }
        }

        /// <summary>
        /// Always throws synchronously instead of returning a task.
        /// </summary>
        public Task<CommonResponse> OpenPaymentSettings(OpenPaymentSettingsExtras extras = null)
        {
            throw new NotSupportedException("PaymentSettings widget is not supported");
        }

        /// <summary>
        /// Expects a token of the form &lt;base64 JSON&gt;_&lt;rest&gt;: the part before the first
        /// '_' is decoded as UTF-8 JSON to read userId, and the full token is kept for requests.
        /// </summary>
        private AuthenticationInfo GetAuthInfoFromToken(string authToken)
        {
            if (string.IsNullOrEmpty(authToken))
            {
                return null;
            }
            // Without '_', IndexOf returns -1 and Substring(0, -1) throws
            // ArgumentOutOfRangeException; an invalid base64 prefix throws FormatException.
            var encoded = Convert.FromBase64String(authToken.Substring(0, authToken.IndexOf('_')));
            var decodedString = Encoding.UTF8.GetString(encoded);
            var authinfoDto = _dtoFormatter.Deserialize<AuthenticationInfoDto>(decodedString);

            return new AuthenticationInfo
            {
                UserId = authinfoDto.userId,
                AuthToken = authToken
            };
        }

        private DeepLinkPurchaseResponse ParseDeepLinkData(string deeplink)
        {
            // new Uri throws on a malformed link, which the caller catches; ParseQueryString
            // URL-decodes values, so purchaseData arrives as plain JSON text.
            var uri = new Uri(deeplink);
            var queryCollection = DecodingUtils.ParseQueryString(uri.Query);

            // A missing or non-numeric responseCode falls back to 6 instead of failing the parse.
            var responseCode = int.TryParse(queryCollection["responseCode"], out var rc) ? rc : 6;
            var correlationId = queryCollection["correlationId"];

            var response = new DeepLinkPurchaseResponse
            {
                ResponseCode = (ResponseCode)responseCode,
                CorrelationId = correlationId
            };

            // Purchase data is read only for code 0; any other code yields just the code and
            // correlation id.
            if (responseCode == 0)
            {
                var purchaseData = queryCollection["purchaseData"];
                response.PurchaseDataSignature = queryCollection["purchaseDataSignature"];

                // Code 0 with no purchaseData returns here with PurchaseData unset and without
                // publishing the event below.
                if (string.IsNullOrEmpty(purchaseData))
                {
                    return response;
                }

                var dto = _dtoFormatter.Deserialize<DeepLinkPurchaseDataDto>(purchaseData);
                var model = new PurchaseData
                {
                    OrderId = dto.orderId,
                    PackageName = dto.packageName,
                    ProductId = dto.productId,
                    PurchaseTime = dto.purchaseTime,
                    PurchaseState = (PurchaseState)dto.purchaseState,
                    DeveloperPayload = dto.developerPayload,
                    PurchaseToken = dto.purchaseToken,
                    AppUid = dto.appUid,
                    AppTxnId = dto.appTxnId,
                    Acknowledged = dto.acknowledged,
                    Recurring = dto.recurring,
                    OriginalJson = purchaseData
                };

                response.PurchaseData = model;
            }

            MetronomeManager.Publish(new DeeplinkResponseReceivedEvent
            {
                response_code = response.ResponseCode.ToString(),
                operation_name = "OnDeeplinkReceived",
                correlation_id = response.CorrelationId
            });
            return response;
        }

        /// <summary>
        /// Empty strings are rejected too, still as ArgumentNullException.
        /// </summary>
        private void VerifyProductId(string productId)
        {
            if (string.IsNullOrEmpty(productId))
            {
                throw new ArgumentNullException(nameof(productId));
            }
        }

        /// <summary>
        /// A null extras or empty AppTransactionId throws ArgumentException; no id is generated as
        /// a fallback.
        /// </summary>
        private string GetTransactionId(StartPurchaseExtras extras)
        {
            if (extras == null || string.IsNullOrEmpty(extras.AppTransactionId))
            {
                throw new ArgumentException("Missing AppTransactionId in extras");
            }
            return extras.AppTransactionId;
        }

        public void Dispose()
        {
            _deeplinkService.DeepLinkActivated -= OnDeeplinkReceived;
            // Anyone awaiting a pending purchase then sees a canceled task rather than a response.
            _activePurchase.tcs?.TrySetCanceled();
        }
    }
}
