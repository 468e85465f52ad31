/*
 * Rejects any card number that is not one or more digits, so "12a" and an empty string both fail.
 */
using FluentValidation;
using Plugin.Sdk.Wpf.Validators;

namespace Plugin.App.Wpf.Validators
{
    /// <summary> Номер карты: только цифры. </summary>
    public class CardNumberValidator : BaseStringValidator
    {
        public CardNumberValidator()
        {
            RuleFor(card => card).Matches(@"^\d+$").WithMessage("Номер карты должен состоять из цифр");
        }
    }
}
