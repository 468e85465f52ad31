namespace Plugin.App.Interfaces
{
    /// <summary> Проверка номеров телефонов и карт. </summary>
    public interface IValidateService
    {
        bool Phone(string phoneNumber);
        bool Card(string cardNumber);
        /// <summary>
        /// This overload takes an extra rangeCountChar argument as a string.
        /// </summary>
        bool Card(string cardNumber, string rangeCountChar);
    }
}
