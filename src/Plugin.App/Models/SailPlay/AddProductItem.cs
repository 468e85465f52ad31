/*
 * Bundles one product Id with the screen, order, services and credentials that adding it to the
 * order needs; OffersViewModel fills one for each offered product.
 */
using System;
using Plugin.App.Interfaces;
using ReactiveUI;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;

namespace Plugin.App.Models.SailPlay
{
    /// <summary> Продукт, который кнопка добавляет в заказ. </summary>
    public class AddProductItem
    {
        public Guid Id { get; set; }
        public IScreen Screen { get; set; }
        public IOrder Order { get; set; }
        public IOperationService OperationService { get; set; }
        public IViewService ViewService { get; set; }
        public ICredentials Credentials { get; set; }
    }
}
