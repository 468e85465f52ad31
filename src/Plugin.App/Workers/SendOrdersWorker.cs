/*
 * Periodically sends closed orders to the loyalty service and flags each order the service accepts
 * with an order external-data entry. The worker starts itself in the constructor with a 30-second
 * period. Each tick reads the orders, skips those already flagged, sends the rest and flags those
 * whose send returns a non-null result. Unflagged orders, including those whose send returned
 * null, are tried again on later ticks.
 */
using System;
using System.Linq;
using Autofac;
using Awesome.Worker.Base;
using Plugin.App.Interfaces;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Wpf;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Extensions;

namespace Plugin.App.Workers {
    [Precreation]
    public class SendOrdersWorker : BaseWorker, IWorker {
        readonly ICredentials _credentials;
        readonly IOperationService _operationService;

        public SendOrdersWorker(Serilog.ILogger logger, ICredentials credentials, IOperationService operationService) : base("SendOrdersWorker", TimeSpan.FromSeconds(30), false, logger) {
            _credentials = credentials;
            _operationService = operationService;
            Start();
        }

        /// <summary>
        /// The service is resolved from the container on each access rather than injected.
        /// </summary>
        public ILoyaltySailPlayService LoyaltyService => PluginContext.Container.Resolve<ILoyaltySailPlayService>();

        public override void Elapsed() {
            try {
                var closingOrders = _operationService
                    .GetOrders(false, true)
                    .Where(item => item.Status == OrderStatus.Closed)
                    .Where(item => !CheckSended(item));

                if (closingOrders.Any()) {
                    // An exception from one send ends the whole tick at the outer catch, which
                    // leaves the remaining orders for the next run.
                    closingOrders.ToList().ForEach(item => {
                        if (LoyaltyService.SendOrder(item) != null) {
                            AsSended(item);
                        }
                    });
                }
            }
            catch (Exception ex) {
                Logger.Error(ex, ex.Message);
            }
        }

        bool CheckSended(IOrder order) {
            // The flag is stored as "True"; a missing or unparsable value counts as not sent.
            if (bool.TryParse(_operationService.TryGetOrderExternalDataByKey(order, "CheckSended"), out bool result)) {
                return result;
            }

            return false;
        }

        void AsSended(IOrder order) {
            // The order is reloaded by id, and nothing is written if it no longer exists.
            order = _operationService.TryGetOrderById(order.Id);

            if (order != null) {
                _operationService.AddOrderExternalData("CheckSended", true.ToString(), false, order, _credentials);
            }
        }
    }
}
