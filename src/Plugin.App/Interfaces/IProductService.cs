using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Assortment;

namespace Plugin.App.Interfaces
{
    /// <summary> Продукты iikoFront по идентификатору или артикулу. </summary>
    public interface IProductService
    {
        IProduct GetProductByIdentifier(string identifier);
        IProduct GetProductByNumber(string number);
        Dictionary<string, Guid> GetOrAddProductsDictionary();
    }
}
