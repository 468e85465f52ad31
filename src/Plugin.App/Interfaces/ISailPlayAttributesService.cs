using Plugin.App.Services.SailPlay;
using Resto.Front.Api.Data.Orders;

namespace Plugin.App.Interfaces
{
    /// <summary> Атрибуты заказа для покупки в SailPlay. </summary>
    public interface ISailPlayAttributesService
    {
        OrderAttributes GetOrderAttributes(IOrder order);
    }
}
