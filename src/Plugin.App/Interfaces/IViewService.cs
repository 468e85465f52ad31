/*
 * Contract for the plug-in's screens, in two kinds. The void Show methods take an IViewManager.
 * The Navigate methods return an IRoutableViewModel, the ReactiveUI type that a RoutingState
 * navigates to. Four Navigate methods take an Action<Exception> onError callback for exceptions.
 * The four history, privilege and offers methods take a RoutingState and no IViewManager.
 */
using System;
using System.Collections.Generic;
using Plugin.App.Models.SailPlay;
using ReactiveUI;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;

namespace Plugin.App.Interfaces
{
    /// <summary> Открывает диалоги плагина и переходит между его экранами. </summary>
    public interface IViewService
    {
        /// <summary>
        /// This one takes no order or operation service, only the product item and its group
        /// modifiers.
        /// </summary>
        IRoutableViewModel NavigateToModifyChangeDialog(IScreen screen, AddProductItem productItem, IReadOnlyList<IGroupModifier> modifiers);
        void ShowActionChoiceDialog(IViewManager viewManager, IOperationService operationService, IOrder order);
        IRoutableViewModel NavigateToGuestCheckin(IScreen screen, IViewManager viewManager, IOperationService operationService, IOrder order, Action<Exception> onError);
        IRoutableViewModel NavigateToLoyalty(IScreen screen, IViewManager viewManager, IOperationService operationService, IOrder order);
        IRoutableViewModel NavigateToSecondaryUserEditor(IScreen screen, IViewManager viewManager, IOperationService operationService, IOrder order);
        void ShowSailPlayConfigurator(IViewManager viewManager);
        IRoutableViewModel NavigateToRegistrationDialog(IScreen screen, IViewManager viewManager, IOperationService operationService, IOrder order, Action<Exception> onError);
        IRoutableViewModel NavigateToNewCardDialog(IScreen screen, IViewManager viewManager, IOperationService operationService, IOrder order, Action<Exception> onError);
        IRoutableViewModel NavigateToAnonymousPromocode(IScreen screen, IViewManager viewManager, IOperationService operationService, IOrder order, Action<Exception> onError);
        IRoutableViewModel NavigateToPointsHistory(RoutingState state, IScreen screen, IOrder order);
        IRoutableViewModel NavigateToOrdersHistory(RoutingState state, IScreen screen, IOrder order);
        IRoutableViewModel NavigateToUserPrivilege(RoutingState state, IScreen screen, IOrder order);
        /// <summary>
        /// This is the only RoutingState method that also takes an IOperationService.
        /// </summary>
        IRoutableViewModel NavigateToOffers(RoutingState state, IScreen screen, IOperationService operationService, IOrder order);
    }
}
