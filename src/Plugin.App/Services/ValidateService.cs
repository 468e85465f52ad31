/*
 * Wraps the phone and card validators; each call creates a fresh validator and returns only
 * whether the value passed.
 */
using Plugin.App.Interfaces;
using Plugin.App.Wpf.Validators;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Wpf.Validators;
using System.Globalization;

namespace Plugin.App.Services {
    public class ValidateService : IValidateService {
        public bool Phone(string phoneNumber) {
            return new PhoneValidator().Validate(phoneNumber).IsValid;
        }
        public bool Card(string cardNumber) {
            return new CardNumberValidator().Validate(cardNumber).IsValid;
        }
        public bool Card(string cardNumber, string rangeCountChar) {
            // A range of "8-16" gives min 8 and max 16, while "12" gives min 0 and max 12; any
            // parts after the second are ignored.
            var countChars = rangeCountChar.Split('-');
            var minLength = countChars.Length > 1 ? countChars[0].ToInt(CultureInfo.CurrentCulture) : 0;
            var maxLength = countChars.Length > 1 ? countChars[1].ToInt(CultureInfo.CurrentCulture) : countChars[0].ToInt(CultureInfo.CurrentCulture);

            return new CardNumberRangeValidator(minLength, maxLength).Validate(cardNumber).IsValid;
        }
    }
}
