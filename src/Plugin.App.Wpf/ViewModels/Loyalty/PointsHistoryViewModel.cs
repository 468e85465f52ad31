/*
 * Lists the guest's SailPlay points operations, one line each with the date and a signed amount,
 * built once at construction; errors are logged and leave Operations null.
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
    /// Начисления и списания баллов гостя в SailPlay.
    /// </summary>
    public class PointsHistoryViewModel : ReactiveObject, IRoutableViewModel
    {
        public PointsHistoryViewModel(ILogger logger, IOrderUserService orderUserService, ISailPlayUserService sailPlayUserService, IOrder order, IScreen screen)
        {
            HostScreen = screen;
            try
            {
                // The "+0.##;-0.##" format always shows a sign: 50 gives "+50", -20 gives "-20",
                // 12.5 gives "+12.5" and 0 gives "+0".
                Operations = sailPlayUserService.GetPointsHistory(orderUserService.GetUserData(order))
                    .Select(operation => $"{operation.Date:dd.MM.yyyy HH:mm}   {operation.Points:+0.##;-0.##} баллов")
                    .ToList();
            }
            catch (Exception ex)
            {
                logger.Error(ex, ex.Message);
            }
        }

        public string UrlPathSegment => "PointsHistoryView";
        public IScreen HostScreen { get; }
        public List<string> Operations { get; }
    }
}
