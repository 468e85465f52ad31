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
        List<Purchase> GetPurchases(UserData userData);
        List<PointsOperation> GetPointsHistory(UserData userData);
    }
}
