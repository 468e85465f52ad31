namespace Plugin.App.Interfaces
{
    /// <summary> Номенклатура в корзине SailPlay. </summary>
    public interface ISailPlayBasketService
    {
        /// <summary> Отправить группы и продукты в корзину SailPlay. </summary>
        void SendNomenclature();
    }
}
