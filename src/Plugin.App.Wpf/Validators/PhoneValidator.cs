using FluentValidation;
using Plugin.Sdk.Wpf.Validators;

namespace Plugin.App.Wpf.Validators
{
    /// <summary> Номер телефона: 11-15 цифр, можно с "+" впереди. </summary>
    public class PhoneValidator : BaseStringValidator
    {
        public PhoneValidator()
        {
            RuleFor(phone => phone).Matches(@"^\+?\d{11,15}$").WithMessage("Неверный номер телефона");
        }
    }
}
