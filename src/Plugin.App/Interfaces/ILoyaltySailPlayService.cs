using System.Collections.Generic;
using Clients.SailPlay.Models;
using Plugin.App.Services.SailPlay;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;

namespace Plugin.App.Interfaces
{
    /// <summary> Промокоды и покупки в SailPlay. </summary>
    public interface ILoyaltySailPlayService
    {
        LoyaltySailPlayService.PromocodeStatus CheckPromocode(string promocode, UserData userData);

        /// <summary> Отправить закрытый заказ покупкой в SailPlay, с гостем заказа или анонимно; null, если покупка не создана. </summary>
        Response SendOrder(IOrder order);

        /// <summary> Продукты iikoFront, которые SailPlay предлагает гостю. </summary>
        IReadOnlyList<IProduct> GetOffers(UserData userData);
    }
}
