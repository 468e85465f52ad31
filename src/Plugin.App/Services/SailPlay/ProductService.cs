/*
 * Resolves products by GUID or by product number. It keeps two kinds of entries in the shared app
 * cache: a number-to-id dictionary built from all products, and one cached result for each number
 * looked up. The constructor subscribes to product change notifications, which evict the changed
 * number's entry and the dictionary so the next lookup rebuilds them. Numbers shared by more than
 * one product are logged and left out of the dictionary.
 */
using Autofac;
using LazyCache;
using Microsoft.Extensions.Caching.Memory;
using Newtonsoft.Json;
using Plugin.App.Interfaces;
using Plugin.App.Models.SailPlay;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Wpf;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Plugin.App.Services.SailPlay {
    /// <inheritdoc />
    public sealed class ProductService : IProductService {
        /// <summary>
        /// Конструктор
        /// </summary>
        public ProductService(IAppCache appCache, IOperationService operationService, INotificationService notificationService, ILogger logger) {
            _appCache = appCache;
            _operationService = operationService;
            _logger = logger;
            notificationService.ProductChanged.Subscribe(OnProductChanged);
        }

        public IProduct GetProductByIdentifier(string identifier)
        {
            // A string that parses as a GUID is never tried as a product number.
            if (Guid.TryParse(identifier, out var productId)) return _operationService.TryGetProductById(productId);
            return GetProductByNumber(identifier);
        }

        /// <inheritdoc />
        public IProduct GetProductByNumber(string number) {
            // For example, number "101" gives the key "GetProductByNumber 101", which is the same
            // key OnProductChanged removes.
            var cacheKey = $"{nameof(GetProductByNumber)} {number}";
            return _appCache.GetOrAdd(cacheKey, _ => {
                var dic = GetOrAddProductsDictionary();
                if (dic.TryGetValue(number, out var productId)) return _operationService.GetProductById(productId);
                return null;
            });
        }

        /// <inheritdoc />
        public Dictionary<string, Guid> GetOrAddProductsDictionary() 
            => _appCache.GetOrAdd(ProductsDictionaryCacheKey, entry => {
                var groupedProducts = _operationService.GetAllProducts().Select(item => new {
                    item.Id,
                    item.Number,
                    item.Name
                }).GroupBy(item => item.Number);

                // For example, products numbered 101, 101 and 102 leave only 102 in the
                // dictionary, so looking up 101 finds no id and returns null.
                var problemProducts = groupedProducts.Where(item => item.Count() > 1);
                var correctProducts = groupedProducts.Where(item => item.Count() == 1).SelectMany(item => item);

                if (problemProducts.Any())
                {
                    _logger.Warning("Problem products:{ProblemProducts}", problemProducts.ToJson(Formatting.Indented));
                }
                
                // Only the dictionary entry gets an explicit 12-hour absolute expiration;
                // per-number entries keep the cache's default policy.
                entry.AbsoluteExpiration = DateTimeOffset.Now.AddHours(12);
                _logger.Information("Products have been cached");
                return correctProducts.ToDictionary(item => item.Number, item => item.Id);
            });

        #region private
        private void OnProductChanged(IProduct product) {
            try {
                _appCache.Remove($"{nameof(GetProductByNumber)} {product.Number}");
                _appCache.Remove(ProductsDictionaryCacheKey);
            }
            catch (Exception ex) {
                _logger.Error(ex, ex.Message);
            }
        }

        const string ProductsDictionaryCacheKey = "All pair product id to number";
        readonly IAppCache _appCache;
        readonly IOperationService _operationService;
        readonly ILogger _logger;
        #endregion

    }
}
