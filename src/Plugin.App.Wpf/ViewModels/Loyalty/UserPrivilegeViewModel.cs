/*
 * Shows the guest's SailPlay level and privileges, read once from the user data found for the
 * order; errors are logged and leave both properties null.
 */
using System;
using System.Collections.Generic;
using Plugin.App.Interfaces;
using ReactiveUI;
using Resto.Front.Api.Data.Orders;
using Serilog;

namespace Plugin.App.Wpf.ViewModels.Loyalty
{
    /// <summary>
    /// Статус гостя в SailPlay и привилегии, которые он даёт.
    /// </summary>
    public class UserPrivilegeViewModel : ReactiveObject, IRoutableViewModel
    {
        public UserPrivilegeViewModel(ILogger logger, IOrderUserService orderUserService, IOrder order, IScreen screen)
        {
            HostScreen = screen;
            try
            {
                var userData = orderUserService.GetUserData(order);
                // A guest with no level shows "Без статуса"; Privileges gets no such fallback and
                // is passed through as it is.
                Level = userData.Level ?? "Без статуса";
                Privileges = userData.Privileges;
            }
            catch (Exception ex)
            {
                logger.Error(ex, ex.Message);
            }
        }

        public string UrlPathSegment => "UserPrivilegeView";
        public IScreen HostScreen { get; }
        public string Level { get; }
        public List<string> Privileges { get; }
    }
}
