using FluentValidation;
using Plugin.Sdk.Wpf.Validators;

namespace Plugin.App.Wpf.Validators
{
    /// <summary> Номер карты из цифр, длиной от <c>minLength</c> до <c>maxLength</c> символов. </summary>
    public class CardNumberRangeValidator : BaseStringValidator
    {
        public CardNumberRangeValidator(int minLength, int maxLength)
        {
            RuleFor(card => card).Matches(@"^\d+$").WithMessage("Номер карты должен состоять из цифр")
                .Length(minLength, maxLength).WithMessage($"Номер карты должен содержать от {minLength} до {maxLength} символов");
        }
    }
}
