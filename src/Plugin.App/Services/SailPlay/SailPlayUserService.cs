/*
 * Passes the plug-in's guest operations straight to the SailPlay clients. Card and phone lookups,
 * profile updates, SMS codes, registration and card changes go to the users client. Purchase and
 * points history go to the purchases client. No results are checked and no errors are caught here,
 * so exceptions reach the caller, and the loyalty view models catch and log them.
 */
using System.Collections.Generic;
using Clients.SailPlay.Enums;
using Clients.SailPlay.Interfaces;
using Clients.SailPlay.Models;
using Plugin.App.Interfaces;

namespace Plugin.App.Services.SailPlay
{
    /// <inheritdoc />
    public sealed class SailPlayUserService : ISailPlayUserService
    {
        private readonly IUsersClient _usersClient;
        /// <summary>
        /// Purchase and points history lookups pass both Phone and OriginUserId from the given
        /// UserData, and a null UserData throws.
        /// </summary>
        private readonly IPurchasesClient _purchasesClient;

        public SailPlayUserService(IUsersClient usersClient, IPurchasesClient purchasesClient)
        {
            _usersClient = usersClient;
            _purchasesClient = purchasesClient;
        }

        /// <inheritdoc />
        public UserData GetUserData(string cardNumber) => _usersClient.GetUserByCard(cardNumber);

        /// <inheritdoc />
        public UserData GetUserDataByPhone(string phone) => _usersClient.GetUserByPhone(phone);

        /// <inheritdoc />
        public Response UpdateUserDataByPhone(string phone, string birthDate, string lastName, string firstName, string middleName, Gender gender)
            => _usersClient.UpdateUser(phone, birthDate, lastName, firstName, middleName, gender);

        /// <inheritdoc />
        public Response SendSmsCode(string phone) => _usersClient.SendSmsCode(phone);

        /// <inheritdoc />
        public UserData RegisterUser(string phone, string cardNumber, string smsCode) => _usersClient.Register(phone, cardNumber, smsCode);

        /// <inheritdoc />
        public Response ChangeCard(string phone, string cardNumber) => _usersClient.ChangeCard(phone, cardNumber);

        /// <inheritdoc />
        public List<Purchase> GetPurchases(UserData userData) => _purchasesClient.GetPurchases(userData.Phone, userData.OriginUserId);

        /// <inheritdoc />
        public List<PointsOperation> GetPointsHistory(UserData userData) => _purchasesClient.GetPointsHistory(userData.Phone, userData.OriginUserId);
    }
}
