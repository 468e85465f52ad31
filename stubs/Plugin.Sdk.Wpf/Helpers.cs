// Stand-in for the maker's plug-in SDK, its helpers: the administrator's permission, the phone code, converters,
// and the light and dark themes of the views.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ReactiveUI;
using Resto.Front.Api;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;

namespace Plugin.Sdk.Wpf.Extensions
{
    public static class ViewManagerExtensions
    {
        /// <summary> Asks a PIN on the front's keyboard: true only for an administrator's. </summary>
        public static bool CheckAdminPermission(this IViewManager viewManager)
        {
            var pin = viewManager.ShowKeyboard("Введите PIN-код администратора", string.Empty);
            if (string.IsNullOrEmpty(pin))
                return false;
            try
            {
                return FrontServices.Operations.AuthenticateByPin(pin).User.IsAdmin;
            }
            catch (EntityNotFoundException)
            {
                return false;
            }
        }
    }
}

namespace Plugin.Sdk.Wpf.Helpers
{
    public static class PhoneHelper
    {
        /// <summary> The restaurant's country phone code that a phone number starts with, such as "+7". </summary>
        public static string GetPhoneCode(IOperationService operationService) => operationService.GetHostCountryPhoneCode();
    }
}

namespace Plugin.Sdk.Wpf.Converters
{
    /// <summary> true to Hidden, false to Visible. </summary>
    public class TrueToHiddenConverter : IBindingTypeConverter
    {
        public int GetAffinityForObjects(Type fromType, Type toType) => fromType == typeof(bool) && toType == typeof(Visibility) ? 100 : 0;

        public bool TryConvert(object from, Type toType, object conversionHint, out object result)
        {
            result = from is true ? Visibility.Hidden : Visibility.Visible;
            return true;
        }
    }
}

namespace Plugin.Sdk.Wpf.Converters.Presenters
{
    public class PhonePresenter
    {
        /// <summary> "+79001234567" as "+7 (900) 123-45-67"; other text as it is. </summary>
        public string Convert(string phone)
        {
            var digits = new string((phone ?? string.Empty).Where(char.IsDigit).ToArray());
            return digits.Length == 11
                ? $"+{digits[0]} ({digits.Substring(1, 3)}) {digits.Substring(4, 3)}-{digits.Substring(7, 2)}-{digits.Substring(9, 2)}"
                : phone;
        }
    }
}

namespace Plugin.Sdk.Wpf.Services
{
    /// <summary> The light or dark theme, merged into a view's resources. </summary>
    public abstract class ResourceService
    {
        private string _background = "#FFFFFF", _foreground = "#202020";

        protected abstract bool IsDarkTheme { get; }

        public void Load() => (_background, _foreground) = IsDarkTheme ? ("#2B2B2B", "#F0F0F0") : ("#FFFFFF", "#202020");

        public void SetTheme(ResourceDictionary resources)
        {
            var background = (Brush)new BrushConverter().ConvertFromString(_background);
            var foreground = (Brush)new BrushConverter().ConvertFromString(_foreground);
            foreach (var type in new[] { typeof(TextBlock), typeof(TextBox), typeof(Button), typeof(RadioButton), typeof(CheckBox) })
            {
                var style = new Style(type);
                if (type != typeof(TextBlock))
                    style.Setters.Add(new Setter(Control.BackgroundProperty, background));
                style.Setters.Add(new Setter(type == typeof(TextBlock) ? TextBlock.ForegroundProperty : Control.ForegroundProperty, foreground));
                resources[type] = style;
            }
        }
    }
}
