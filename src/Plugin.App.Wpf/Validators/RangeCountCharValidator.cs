using FluentValidation;
using Plugin.Sdk.Wpf.Validators;

namespace Plugin.App.Wpf.Validators
{
    /// <summary> Настройка количества символов номера карты, заданная шаблоном. </summary>
    public class RangeCountCharValidator : BaseStringValidator
    {
        public RangeCountCharValidator(string pattern)
        {
            RuleFor(range => range).NotEmpty().Matches(pattern).WithMessage("Неверное количество символов номера карты");
        }
    }
}
