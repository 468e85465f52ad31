using System.Collections.Generic;
using Clients.SailPlay.Enums;
using Clients.SailPlay.Models;

namespace Plugin.App.Interfaces
{
    /// <summary> Гости SailPlay. </summary>
    public interface ISailPlayUserService
    {
        UserData GetUserData(string cardNumber);
        UserData GetUserDataByPhone(string phone);
        Response UpdateUserDataByPhone(string phone, string birthDate, string lastName, string firstName, string middleName, Gender gender);
        Response SendSmsCode(string phone);
        /// <summary> Зарегистрировать гостя с телефоном, на который пришёл код из SMS, и картой. </summary>
        UserData RegisterUser(string phone, string cardNumber, string smsCode);
        /// <summary> Выдать гостю с телефоном новую карту. </summary>
        Response ChangeCard(string phone, string cardNumber);
        List<Purchase> GetPurchases(UserData userData);
        List<PointsOperation> GetPointsHistory(UserData userData);
    }
}
