/*
 * Links the order's customer to user data from the injected user service and manages the client
 * attached to the order. Phone and card are always read from a fresh copy of the order fetched by
 * id, using its first customer. GetUserData uses them to fetch and briefly cache the user data.
 * AddUser turns user data into a client: it finds or creates the client, brings its name and email
 * in line, and attaches it to the order. DeleteUser detaches the first customer again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Clients.SailPlay.Models;
using LazyCache;
using Plugin.App.Interfaces;
using Plugin.Sdk.Extensions;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Search;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.UI;
using Serilog;

namespace Plugin.App.Services.SailPlay
{
    public sealed class OrderUserService : IOrderUserService
    {
        private readonly ILogger _logger;
        private readonly IAppCache _appCache;
        private readonly IOperationService _operationService;
        private readonly ISailPlayUserService _userSailPlayService;
        private readonly ICredentials _credentials;

        public OrderUserService(
            ILogger logger,
            IAppCache appCache,
            IOperationService operationService,
            ISailPlayUserService userSailPlayService,
            ICredentials credentials)
        {
            _logger = logger;
            _appCache = appCache;
            _operationService = operationService;
            _userSailPlayService = userSailPlayService;
            _credentials = credentials;
        }

        public string GetUserPhone(IOrder order)
        {
            // The order is fetched again by id so that the customer list is current, not the
            // caller's copy.
            order = _operationService.TryGetOrderById(order.Id);
            var customerId = order.CustomerIds.FirstOrDefault();
            // An order with no customers yields Guid's default value, so null means the order has
            // no customer.
            if (customerId == default)
                return null;
            var customer = _operationService.GetClientById(customerId);
            return customer.Phones.FirstOrDefault(x => x.IsMain)?.Value;
        }

        public string GetUserCard(IOrder order)
        {
            order = _operationService.TryGetOrderById(order.Id);
            var customerId = order.CustomerIds.FirstOrDefault();
            if (customerId == default)
                return null;
            var customer = _operationService.GetClientById(customerId);
            return customer.CardNumber;
        }

        public UserData GetUserData(IOrder order)
        {
            var phone = GetUserPhone(order);
            var card = GetUserCard(order);
            // The cache key holds both values, so a change of phone or card on the order starts a
            // new lookup instead of reusing old data.
            var key = $"OrderUserService {phone} {card}";
            return _appCache.GetOrAdd(key, entry =>
            {
                // The card takes priority over the phone; each successful lookup is kept for 120
                // seconds.
                if (!string.IsNullOrWhiteSpace(card))
                {
                    entry.AbsoluteExpiration = DateTimeOffset.Now.AddSeconds(120);
                    return _userSailPlayService.GetUserData(card);
                }
                if (!string.IsNullOrWhiteSpace(phone))
                {
                    entry.AbsoluteExpiration = DateTimeOffset.Now.AddSeconds(120);
                    return _userSailPlayService.GetUserDataByPhone(phone);
                }
                // With neither a card nor a phone the entry expires at once, so the null result is
                // not kept for later calls.
                entry.AbsoluteExpiration = DateTimeOffset.Now.AddSeconds(0);
                return null;
            });
        }

        public void AddUser(IOrder order, UserData userData, IOperationService operationService)
        {
            try
            {
                // Looks up an existing client before the order is re-read and before any name or
                // client is built.
                var iikoClient = GetIIkoClient(userData, operationService);
                order = _operationService.TryGetOrderById(order.Id);
                // The placeholder name is used when FirstName is empty; otherwise the name is
                // FirstName, plus " " and MiddleName when that is set.
                var name = "Без имени";
                if (!string.IsNullOrEmpty(userData.FirstName))
                {
                    name = userData.FirstName;
                    if (!string.IsNullOrEmpty(userData.MiddleName))
                        name = userData.FirstName + " " + userData.MiddleName;
                }

                // Without a match a new client is created with a fresh id and, if a phone is
                // present, that phone as its main phone.
                if (iikoClient == null)
                {
                    iikoClient = operationService.CreateClient(Guid.NewGuid(), name, userData.Phone == null ? null : new List<PhoneDto> { new PhoneDto { IsMain = true, PhoneValue = userData.Phone } }, userData.OriginUserId, DateTime.Now, _credentials);
                }
                else if (!iikoClient.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    // The name is compared ignoring case, so a change in letter case alone does
                    // not rename the client.
                    operationService.ChangeClientName(name, iikoClient, _credentials);
                    // The client is looked up again after the rename so the later steps see its
                    // updated data.
                    iikoClient = GetIIkoClient(userData, operationService);
                }

                // The email is written only when it is not already among the client's emails,
                // which is an exact, case-sensitive match.
                if (!string.IsNullOrEmpty(userData.Email) && !iikoClient.Emails.Any(x=>x.Value.Equals(userData.Email)))
                {
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(userData.Email))
                        {
                            operationService.ChangeClientEmails(new List<EmailDto> { new EmailDto { IsMain = true, EmailValue = userData.Email } }, iikoClient, _credentials);
                            iikoClient = GetIIkoClient(userData, operationService);
                        }
                    }
                    catch(Exception e)
                    {
                        // A failed email change is logged and does not stop the method; the client
                        // is looked up again and still added to the order.
                        _logger.Error("Failed to add guest email: {ErrorMessage}", e);
                        iikoClient = GetIIkoClient(userData, operationService);
                    }
                }

                operationService.AddClientToOrder(_credentials, order, iikoClient);
            }
            catch (Exception)
            {
                // Any other failure shows an error message in the front and is then rethrown to
                // the caller.
                operationService.AddErrorMessage("Не удалось добавить клиента к заказу");
                throw;
            }
        }

        public void DeleteUser(IOrder order, IOperationService operationService)
        {
            order = _operationService.TryGetOrderById(order.Id);
            var customerId = order.CustomerIds.FirstOrDefault();
            if (customerId == default)
                return;
            var customer = _operationService.TryGetClientById(customerId);
            // The order is read once more just before the removal, so the call gets the latest
            // copy of the order.
            order = _operationService.TryGetOrderById(order.Id);
            operationService.RemoveOrderClient(_credentials, order, customer);
        }

        private IClient GetIIkoClient(UserData userData, IOperationService operationService)
        {
		    // Without an OriginUserId the client is looked up by phone alone.
		    if(string.IsNullOrWhiteSpace(userData.OriginUserId))
			    return operationService.TryGetClientByPhone(_credentials, userData.Phone);

            // Otherwise clients are searched for an exact match on OriginUserId, and the first
            // result is used, or null if none.
            var searchResult = operationService.SearchClients(_credentials, userData.OriginUserId, SearchType.Equals, ClientFields.None | ClientFields.CustomerId);
            return searchResult.FirstOrDefault();
        }
    }
}
