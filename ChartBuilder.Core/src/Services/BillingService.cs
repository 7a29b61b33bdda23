/*
 * Wraps the in-app billing plugin so each store operation runs through one guarded path: check
 * platform support, connect, run the call, disconnect, and turn any failure into a failed result
 * rather than an exception. Public methods pack their arguments into a small request object and
 * hand a private Call method to ExecuteBillingCallAsync. That method retries once on most errors
 * and shows the user a dialog only after the last attempt fails. Purchases, and restores that find
 * at least one purchase, are then checked with the receipt verification service, and a failed
 * check marks the result as failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.LogicResults;
using Plugin.InAppBilling;

namespace ChartBuilder.Core.Services
{
    public class BillingService : IBillingService
    {
        readonly IInAppBilling _billing;
        readonly IBillingReceiptVerificationService _receiptVerificationService;
        readonly IHelpService _helpService;
        
        public BillingService(IInAppBilling inAppBilling, IBillingReceiptVerificationService receiptVerificationService, IHelpService helpService)
        {
            _billing = inAppBilling;
            _receiptVerificationService = receiptVerificationService;
            _helpService = helpService;
        }
        
        /// <summary>
        /// Packs the item type and product ids into one request so the call fits the
        /// single-argument delegate that ExecuteBillingCallAsync takes.
        /// </summary>
        public async Task<BillingProductInfoResult> GetProductInfoAsync(ItemType itemType, params string[] productIds)
        {
            var request = new ProductInfoRequest(itemType, productIds);
            return await ExecuteBillingCallAsync(CallGetProductInfoAsync, request);
        }
        
        public async Task<BillingPurchaseResult> PurchaseAsync(string productID, ItemType itemType)
        {
            var request = new ProductRequest(productID, itemType);
            return await ExecuteBillingCallAsync(CallPurchaseAsync, request);
        }

        public async Task<BillingPurchaseCheckResult> HasPurchasedItemAsync(string productID, ItemType itemType)
        {
            var request = new ProductRequest(productID, itemType);
            return await ExecuteBillingCallAsync(CallHasPurchasedItemAsync, request);
        }

        /// <summary>
        /// Lists existing purchases of the given type through the guarded path, then verifies
        /// receipts only when the listing succeeded and returned at least one purchase; an empty
        /// list skips verification and stays a success.
        /// </summary>
        public async Task<BillingPurchasesConfirmationResult> RestoreInAppPurchasesAsync(ItemType itemType)
        {
            var request = new ConfirmPurchasesRequest(itemType);
            var result = await ExecuteBillingCallAsync(CallConfirmPurchasesAsync, request);

            if (result.IsSuccess && result.Payload.Count > 0)
            {
                var verificationResult = await _receiptVerificationService.VerifyPurchasesAsync();

                if (!verificationResult.IsSuccess)
                {
                    // A verification failure is recorded both in the flag and as a failed result,
                    // even though the store listing itself succeeded.
                    result.VerificationSucceeded = false;
                    result.Fail("Apple Receipt verification failed.");
                }
            }

            return result;
        }

        /// <summary>
        /// Runs inside the connected section of ExecuteBillingCallAsync, so any exception from the
        /// plugin propagates there to be caught and possibly retried.
        /// </summary>
        async Task<BillingProductInfoResult> CallGetProductInfoAsync(ProductInfoRequest request)
        {
            var result = new BillingProductInfoResult
            {
                Payload = await _billing.GetProductInfoAsync(request.ItemType, request.ProductIds)
            };
            return result;
        }

        async Task<BillingPurchaseResult> CallPurchaseAsync(ProductRequest request)
        {
            var result = new BillingPurchaseResult
            {
                Payload = await _billing.PurchaseAsync(request.ProductID, request.ItemType)
            };

            // A null purchase from the plugin means nothing was bought, so no receipt check runs;
            // otherwise receipts are verified right after the purchase, while the billing
            // connection is still open.
            if (result.Payload == null)
            {
                result.Fail("Purchase not made");
            }
            else
            {
                var verificationResult = await _receiptVerificationService.VerifyPurchasesAsync();

                if (!verificationResult.IsSuccess)
                {
                    result.VerificationSucceeded = false;
                    result.Fail("Billing verification failed");
                }
            }

            return result;
        }
        
        /// <summary>
        /// Answers from the list of purchases of the item type: true when any purchase has the
        /// exact product id, false when none does or the plugin returns null.
        /// </summary>
        async Task<BillingPurchaseCheckResult> CallHasPurchasedItemAsync(ProductRequest request)
        {
            App.Logger().Trace($"Verifying purchases for {request.ProductID})");
            var payload = await _billing.GetPurchasesAsync(request.ItemType);

            return new BillingPurchaseCheckResult
            {
                Payload = payload?.Any(p => p.ProductId == request.ProductID) ?? false
            };
        }
        
        async Task<BillingPurchasesConfirmationResult> CallConfirmPurchasesAsync(ConfirmPurchasesRequest request)
        {
            App.Logger().Trace($"Verifying purchases for {request.ItemType})");

            var payload = await _billing.GetPurchasesAsync(request.ItemType);

            // A null listing becomes an empty list, so RestoreInAppPurchasesAsync can read
            // Payload.Count without a null check.
            if (payload == null)
            {
                payload = new List<InAppBillingPurchase>();
            }
            
            return new BillingPurchasesConfirmationResult
            {
                Payload = payload.ToList()
            };
        }

        /// <summary>
        /// Runs one billing call with connect and disconnect around it and returns a TResult that
        /// is failed rather than thrown on error. On an unsupported platform it fails at once
        /// without connecting. A failed connect fails the result, shows a dialog without the
        /// contact option and returns, while finally still disconnects. On an exception the
        /// placeholder result is failed; the first non-cancel failure stays silent and triggers one
        /// more attempt with isRetrying set, and that attempt's result replaces this one, so the
        /// user sees at most one dialog per call.
        /// </summary>
        async Task<TResult> ExecuteBillingCallAsync<TResult, TRequest>(Func<TRequest, Task<TResult>> billingAction, TRequest request, bool isRetrying = false)
            where TResult : LogicResultBase, new()
        {
            var result = new TResult();
            
            if (!CrossInAppBilling.IsSupported)
            {
                result.Fail("Billing is not support for the current platform");

                return result;
            }

            var shouldRetry = false;

            try
            {
                if (!await CrossInAppBilling.Current.ConnectAsync(true))
                {
                    result.Fail("Failed to connect to the billing service");
                    
                    await NotifyUserOfBillingErrorAsync(Resources.AppResources.BillingConnectionFailedText, false);

                    return result;
                }
                
                // The action builds and returns its own result, replacing the placeholder; if it
                // throws, the placeholder created above is the one that gets failed below.
                result = await billingAction(request);
                
                App.Logger().Trace($"Billing call completed. Success[{result.IsSuccess}]");

            }
            catch (InAppBillingPurchaseException e)
            {
                // Example: a ServiceUnavailable error on the first try sets shouldRetry, skips the
                // dialog and retries; the same error on the retry leaves shouldRetry false and
                // shows the store message. A UserCancelled error is never retried.
                shouldRetry = e.PurchaseError != PurchaseError.UserCancelled && !isRetrying;
                
                result.Fail("In App Billing failed");
                
                if (!shouldRetry)
                {
                    // For UserCancelled this ends without a dialog, because the handler shows
                    // nothing for error kinds its switch does not list.
                    await HandleAppBillingExceptionAsync(e);
                }
            }
            catch (Exception e)
            {
                shouldRetry = !isRetrying;
                result.Fail($"Billing Exception {e.Message}");
                App.Logger().Error(e, "There was an unexpected issue with processing the billing");
                
                if (!shouldRetry)
                {
                    await NotifyUserOfBillingErrorAsync(Resources.AppResources.BillingErrorText);
                }
            }
            finally
            {
                // Disconnect runs on every path that reached the try, including the early return
                // after a failed connect, and before any retry opens a new connection.
                await _billing.DisconnectAsync();

                if (shouldRetry)
                {
                    // The retry passes true, so a second failure cannot recurse again; at most two
                    // attempts are made.
                    result = await ExecuteBillingCallAsync(billingAction, request, true);
                }
            }
            
            return result;
        }

        /// <summary>
        /// Maps the store error kind to a localized message and to whether contact support is
        /// offered. Kinds with no case, such as UserCancelled, leave the message empty and return
        /// after only the warning log, with no error log and no dialog.
        /// </summary>
        async Task HandleAppBillingExceptionAsync(InAppBillingPurchaseException exception)
        {
            App.Logger().Warn($"There was a billing issue while processing the billing [{exception.PurchaseError}]");

            string errorMessage = string.Empty;
            bool contactSupport = false;
            
            switch (exception.PurchaseError)
            {
                case PurchaseError.AppStoreUnavailable:
                    errorMessage = Resources.AppResources.BillingAppStoreUnavailableText;
                    break;
                
                case PurchaseError.ServiceUnavailable:
                    errorMessage = Resources.AppResources.BillingServiceUnavailableErrorText;
                    break;
                
                case PurchaseError.BillingUnavailable:
                    errorMessage = Resources.AppResources.BillingUnavailableText;
                    break;
                
                case PurchaseError.PaymentInvalid:
                    errorMessage = Resources.AppResources.BillingInvalidPaymentText;
                    contactSupport = true;
                    break;
                
                case PurchaseError.PaymentNotAllowed:
                    errorMessage = Resources.AppResources.BillingPaymentNotAllowedText;
                    break;
                
                case PurchaseError.GeneralError:
                    // Only the general error includes the exception text, inserted into the
                    // localized format string.
                    errorMessage = string.Format(Resources.AppResources.BillingGeneralConnectionErrorText, exception.Message);
                    break;
                
                case PurchaseError.DeveloperError:
                    errorMessage = Resources.AppResources.BillingGeneralErrorText;
                    contactSupport = true;
                    break;
                
                case PurchaseError.ItemUnavailable:
                case PurchaseError.InvalidProduct:
                case PurchaseError.ProductRequestFailed:
                    errorMessage = Resources.AppResources.BillingProductErrorText;
                    contactSupport = true;
                    break;
            }
            
            if (string.IsNullOrWhiteSpace(errorMessage))
            {
                return;
            }
            
            App.Logger().Error(exception, $"There was a billing issue while processing the billing: {exception.PurchaseError}");
            
            await NotifyUserOfBillingErrorAsync(errorMessage, contactSupport);
        }

        /// <summary>
        /// Shows a dialog with OK and, when contactSupport is set, a contact-support option passed
        /// as the cancel choice. Choosing that option files a help request whose description
        /// carries the shown message inside brackets.
        /// </summary>
        async Task NotifyUserOfBillingErrorAsync(string message, bool contactSupport = true)
        {
            var dismissOption = Resources.AppResources.OKText;

            var title = Resources.AppResources.BillingFailureTitleText;

            string contactSupportOption = null;
            if (contactSupport)
            {
                contactSupportOption = Resources.AppResources.ContactSupportText;
            }

            var userResponse = await App.UserNotifier.ShowOptionsDialogAsync(message, title, dismissOption, cancelText: contactSupportOption);

            if (userResponse == contactSupportOption)
            {
                var helpRequest = new HelpRequest
                {
                    DescriptionText = $"{Resources.AppResources.BillingErrorMessageText} [{message}]",
                    EmailAddress = null
                };

                await _helpService.SendRequestAsync(helpRequest);
            }
        }
        
        /// <summary>
        /// Holds the arguments for one call so ExecuteBillingCallAsync can pass them as a single
        /// TRequest, including to the retry.
        /// </summary>
        class ProductInfoRequest
        {
            public ProductInfoRequest(ItemType itemType, string[] productIds)
            {
                ItemType = itemType;
                ProductIds = productIds;
            }

            public ItemType ItemType { get; private set; }

            public string[] ProductIds { get; set; }
        }

        class ProductRequest
        {
            public ProductRequest(string productID, ItemType itemType)
            {
                ProductID = productID;
                ItemType = itemType;
            }

            public string ProductID { get; private set; }

            public ItemType ItemType { get; private set; }
        }

        class ConfirmPurchasesRequest
        {
            public ConfirmPurchasesRequest(ItemType itemType)
            {
                ItemType = itemType;
            }

            public ItemType ItemType { get; }
        }
    }
}
