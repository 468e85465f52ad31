/*
 * Builds the SailPlay offers for the order's guest once, when the view model is created. It finds
 * the guest from the order and asks the loyalty service for the matching iikoFront products. It
 * then pairs each product name with an AddProductItem that carries what the add button needs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.App.Interfaces;
using Plugin.App.Models.SailPlay;
using ReactiveUI;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Serilog;

namespace Plugin.App.Wpf.ViewModels.Loyalty
{
    /// <summary>
    /// Продукты, которые SailPlay предлагает гостю, с кнопкой добавления в заказ.
    /// </summary>
    public class OffersViewModel : ReactiveObject, IRoutableViewModel
    {
        public OffersViewModel(ILogger logger, IOrderUserService orderUserService, ILoyaltySailPlayService loyaltySailPlayService,
            IViewService viewService, ICredentials credentials, IOperationService operationService, IOrder order, IScreen screen)
        {
            HostScreen = screen;
            try
            {
                // Every AddProductItem gets the same screen, order, services and credentials, and
                // only Id differs between offers; offers with no matching iikoFront product have
                // already been dropped by GetOffers.
                Offers = loyaltySailPlayService.GetOffers(orderUserService.GetUserData(order))
                    .Select(product => new KeyValuePair<string, AddProductItem>(product.Name, new AddProductItem
                    {
                        Id = product.Id,
                        Screen = screen,
                        Order = order,
                        OperationService = operationService,
                        ViewService = viewService,
                        Credentials = credentials
                    }))
                    .ToList();
            }
            catch (Exception ex)
            {
                // After an error, Offers stays null rather than becoming an empty list.
                logger.Error(ex, ex.Message);
            }
        }

        public string UrlPathSegment => "OffersView";
        public IScreen HostScreen { get; }
        /// <summary> Название продукта и что нужно для его добавления в заказ. </summary>
        public List<KeyValuePair<string, AddProductItem>> Offers { get; }
    }
}
