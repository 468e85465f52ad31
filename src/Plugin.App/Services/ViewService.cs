/*
 * Opens the plugin's dialogs and navigation screens through the dialog service, passing
 * constructor arguments as Autofac named parameters. Each method maps one request to one view
 * model. Autofac matches named parameters by name, so these names must match the view model's
 * constructor parameter names. Methods that take an IScreen navigate on that screen, while those
 * that take a RoutingState navigate that router and pass the screen in as a parameter. Navigation
 * methods return the created view model; the two Show methods return nothing.
 */
using Autofac;
using Plugin.Enums;
using Plugin.App.Interfaces;
using Plugin.App.Models.SailPlay;
using Plugin.App.Wpf.ViewModels;
using Plugin.App.Wpf.ViewModels.Loyalty;
using Plugin.Sdk.Wpf.Enums;
using Plugin.Sdk.Wpf.Interfaces;
using ReactiveUI;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Plugin.App.Services {
    public class ViewService : IViewService {
        public ViewService(IDialogService dialogService) {
            _dialogService = dialogService;
        }

        /// <summary>
        /// Used when a product has group modifiers; the view model receives the product item and
        /// its modifier list.
        /// </summary>
        public IRoutableViewModel NavigateToModifyChangeDialog(IScreen screen, AddProductItem productItem, IReadOnlyList<IGroupModifier> modifiers) {
            return _dialogService.Navigate<ModifyChangeViewModel>(screen, new NamedParameter("productItem", productItem), new NamedParameter("modifiers", modifiers));
        }
        public void ShowActionChoiceDialog(IViewManager viewManager, IOperationService operationService, IOrder order) {
            // The onError callback only records the exception the dialog reports; it is not
            // handled inside the dialog.
            var exception = default(Exception);
            Action<Exception> onError = ex => exception = ex;

            _dialogService.ShowDialog<ActionChoiceViewModel>(ProcessAttachingType.Weak, null,
                new NamedParameter("viewManager", viewManager),
                new NamedParameter("operationService", operationService),
                new NamedParameter("order", order),
                new NamedParameter("onError", onError));

            // After ShowDialog returns, a recorded error is rethrown, so callers see a dialog
            // failure as an ordinary exception from this method.
            if (exception != null) throw exception;
        }
        /// <summary>
        /// onError is passed through unchanged, so the caller decides how check-in errors are
        /// handled.
        /// </summary>
        public IRoutableViewModel NavigateToGuestCheckin(IScreen screen, IViewManager viewManager, IOperationService operationService, IOrder order, Action<Exception> onError) {
            return _dialogService.Navigate<GuestCheckinViewModel>(screen,
                new NamedParameter("viewManager", viewManager),
                new NamedParameter("operationService", operationService),
                new NamedParameter("order", order),
                new NamedParameter("onError", onError));
        }
        /// <summary>
        /// Unlike check-in, registration and new card, this passes no onError callback, so errors
        /// stay inside that view model.
        /// </summary>
        public IRoutableViewModel NavigateToLoyalty(IScreen screen, IViewManager viewManager, IOperationService operationService, IOrder order) {
            return _dialogService.Navigate<LoyaltyViewModel>(screen,
                new NamedParameter("viewManager", viewManager),
                new NamedParameter("operationService", operationService),
                new NamedParameter("order", order));
        }
        /// <summary>
        /// Like NavigateToLoyalty, this takes no onError callback.
        /// </summary>
        public IRoutableViewModel NavigateToSecondaryUserEditor(IScreen screen, IViewManager viewManager, IOperationService operationService, IOrder order) {
            return _dialogService.Navigate<SecondaryUserEditorViewModel>(screen, 
                new NamedParameter("viewManager", viewManager), 
                new NamedParameter("operationService", operationService), 
                new NamedParameter("order", order));
        }
        /// <summary>
        /// Only the view manager is passed; this dialog receives no order and no operation service.
        /// </summary>
        public void ShowSailPlayConfigurator(IViewManager viewManager) {
            _dialogService.ShowDialog<SailPlayConfiguratorViewModel>(
                new NamedParameter("viewManager", viewManager));
        }
        /// <summary>
        /// Registration and new-card dialogs share PrimaryUserEditorViewModel and differ only in
        /// the editorMode value passed.
        /// </summary>
        public IRoutableViewModel NavigateToRegistrationDialog(IScreen screen, IViewManager viewManager, IOperationService operationService, IOrder order, Action<Exception> onError) {
            return _dialogService.Navigate<PrimaryUserEditorViewModel>(screen,
                new NamedParameter("editorMode", PrimaryUserEditorMode.Registration),
                new NamedParameter("viewManager", viewManager),
                new NamedParameter("operationService", operationService),
                new NamedParameter("order", order),
                new NamedParameter("onError", onError));
        }
        public IRoutableViewModel NavigateToNewCardDialog(IScreen screen, IViewManager viewManager, IOperationService operationService, IOrder order, Action<Exception> onError) {
            return _dialogService.Navigate<PrimaryUserEditorViewModel>(screen,
                new NamedParameter("editorMode", PrimaryUserEditorMode.NewCard),
                new NamedParameter("viewManager", viewManager),
                new NamedParameter("operationService", operationService),
                new NamedParameter("order", order),
                new NamedParameter("onError", onError));
        }
        /// <summary>
        /// This takes the same argument set as the registration and check-in methods, including
        /// onError.
        /// </summary>
        public IRoutableViewModel NavigateToAnonymousPromocode(IScreen screen, IViewManager viewManager, IOperationService operationService, IOrder order, Action<Exception> onError) {
            return _dialogService.Navigate<AnonymousPromocodeViewModel>(screen,
                new NamedParameter("viewManager", viewManager),
                new NamedParameter("operationService", operationService),
                new NamedParameter("order", order),
                new NamedParameter("onError", onError));
        }

        /// <summary>
        /// The history, privilege and offer views are routed on the given state rather than on the
        /// screen; the screen is passed as a constructor parameter.
        /// </summary>
        public IRoutableViewModel NavigateToPointsHistory(RoutingState state, IScreen screen, IOrder order) {
            return _dialogService.Navigate<PointsHistoryViewModel>(state,
                                        new NamedParameter("screen", screen),
                                        new NamedParameter("order", order));
        }
        public IRoutableViewModel NavigateToOrdersHistory(RoutingState state, IScreen screen, IOrder order) {
            return _dialogService.Navigate<OrdersHistoryViewModel>(state,
                                        new NamedParameter("screen", screen),
                                        new NamedParameter("order", order));
        }
        public IRoutableViewModel NavigateToUserPrivilege(RoutingState state, IScreen screen, IOrder order) {
            return _dialogService.Navigate<UserPrivilegeViewModel>(state,
                                        new NamedParameter("screen", screen),
                                        new NamedParameter("order", order));
        }
        /// <summary>
        /// The offers view is the only RoutingState target that also receives the operation
        /// service.
        /// </summary>
        public IRoutableViewModel NavigateToOffers(RoutingState state, IScreen screen, IOperationService operationService, IOrder order) {
            return _dialogService.Navigate<OffersViewModel>(state,
                                        new NamedParameter("screen", screen),
                                        new NamedParameter("order", order),
                                        new NamedParameter("operationService", operationService));
        }

        /// <summary>
        /// This is the only dependency, and every method delegates to it.
        /// </summary>
        readonly IDialogService _dialogService;
    }
}
