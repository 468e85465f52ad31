/*
 * Turns the guest's SailPlay purchases into one display line each, built once at construction; a
 * failed lookup is logged and leaves Purchases null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.App.Interfaces;
using ReactiveUI;
using Resto.Front.Api.Data.Orders;
using Serilog;

namespace Plugin.App.Wpf.ViewModels.Loyalty
{
    /// <summary>
    /// Покупки гостя в SailPlay.
    /// </summary>
    public class OrdersHistoryViewModel : ReactiveObject, IRoutableViewModel
    {
        public OrdersHistoryViewModel(ILogger logger, IOrderUserService orderUserService, ISailPlayUserService sailPlayUserService, IOrder order, IScreen screen)
        {
            HostScreen = screen;
            try
            {
                // The total is the sum of price times quantity, so two items at 250 show "500 ₽";
                // the "0.##" format drops trailing zeros, so 12.50 shows as 12.5.
                Purchases = sailPlayUserService.GetPurchases(orderUserService.GetUserData(order))
                    .Select(purchase => $"{purchase.Date:dd.MM.yyyy HH:mm}   {purchase.Items.Sum(item => item.Price * item.Quantity):0.##} ₽   " +
                                        $"начислено {purchase.PointsAdded:0.##}, списано {purchase.PointsSpent:0.##} баллов")
                    .ToList();
            }
            catch (Exception ex)
            {
                logger.Error(ex, ex.Message);
            }
        }

        public string UrlPathSegment => "OrdersHistoryView";
        public IScreen HostScreen { get; }
        public List<string> Purchases { get; }
    }
}
