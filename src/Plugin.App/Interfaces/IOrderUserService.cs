/*
 * Contract for reading an order's SailPlay guest as phone, card or full data, and for adding or
 * removing that guest through the given IOperationService.
 */
using Clients.SailPlay.Models;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace Plugin.App.Interfaces
{
    /// <summary> Гость SailPlay, добавленный в заказ. </summary>
    public interface IOrderUserService
    {
        string GetUserPhone(IOrder order);
        string GetUserCard(IOrder order);
        UserData GetUserData(IOrder order);
        void AddUser(IOrder order, UserData userData, IOperationService operationService);
        void DeleteUser(IOrder order, IOperationService operationService);
    }
}
