/*
 * Uploads the product catalogue from the operation service to the basket client as categories and
 * products. SendNomenclature locks the instance so that whole uploads do not overlap. It first
 * processes the root product groups in parallel, sending each group before its active products and
 * its subgroups. It then sends, also in parallel, the active products that have no parent group.
 */
using System.Linq;
using System.Threading.Tasks;
using Clients.SailPlay.Interfaces;
using Plugin.App.Interfaces;
using Resto.Front.Api;

namespace Plugin.App.Services.SailPlay
{
    /// <inheritdoc />
    public sealed class SailPlayBasketService : ISailPlayBasketService
    {
        private readonly IOperationService _operationService;
        private readonly IBasketClient _basketClient;

        public SailPlayBasketService(
            IOperationService operationService,
            IBasketClient basketClient)
        {
            _operationService = operationService;
            _basketClient = basketClient;
        }

        /// <inheritdoc />
        public void SendNomenclature()
        {
            lock (this)
            {
                SendProductGroups();
                SendUngroupedProducts();
            }
        }

        private void SendProductGroups()
        {
            var productGroups = _operationService.GetProductGroups().Where(item => item.TryGetParent() == null);

            Parallel.ForEach(productGroups, RecursiveSendProductGroup);
        }

        private void SendUngroupedProducts()
        {
            var productGroups = _operationService.GetAllProducts()
                .Where(item => item.IsActive)
                .Where(item => item.TryGetParent() == null);
            Parallel.ForEach(productGroups, SendProduct);
        }

        private void RecursiveSendProductGroup(Resto.Front.Api.Data.Assortment.IProductGroup parent)
        {
            _basketClient.AddCategory(parent.Name, parent.Number, parent.TryGetParent()?.Number);
            var childProducts = parent.TryGetChildProducts();
            // Inactive products are skipped, but child groups are sent whatever their state.
            childProducts?.Where(item => item.IsActive).ToList().ForEach(SendProduct);
            var childGroups = parent.TryGetChildGroups();
            childGroups?.ToList().ForEach(RecursiveSendProductGroup);
        }

        private void SendProduct(Resto.Front.Api.Data.Assortment.IProduct product)
        {
            var response = _basketClient.AddProduct(product.Name, product.Number, product.TryGetParent()?.Number);
            // The add call is tried first. When the reply text contains "already exist", the same
            // name, number and parent number are sent as an edit, so a repeated upload updates the
            // product instead of failing.
            if (response.Content.Contains("already exist"))
                _basketClient.EditProduct(product.Name, product.Number, product.TryGetParent()?.Number);
        }
    }
}
