/*
 * Wraps a single Button whose command comes from a view model created in the constructor. The
 * Product dependency property pushes each new value into that view model through its change
 * callback, so a value bound in XAML reaches the command.
 */
using System.Windows;
using System.Windows.Controls;
using Plugin.App.Models.SailPlay;

namespace Plugin.App.Wpf.Controls {
    /// <summary>
    /// Кнопка, добавляющая продукт в заказ.
    /// </summary>
    public class AddProductButton : UserControl {
        /// <summary>
        /// The callback fires only when the value changes, so the view model's product stays null
        /// until Product is set to something other than null.
        /// </summary>
        public static readonly DependencyProperty ProductProperty = DependencyProperty.Register(nameof(Product), typeof(AddProductItem), typeof(AddProductButton),
            new PropertyMetadata(null, (button, args) => ((AddProductButton)button)._viewModel.Product = (AddProductItem)args.NewValue));

        private readonly AddProductButtonViewModel _viewModel;

        public AddProductButton() {
            _viewModel = new AddProductButtonViewModel(this);
            Content = new Button { Content = "Добавить", Command = _viewModel.AddProductCommand, Margin = new Thickness(4) };
        }

        public AddProductItem Product {
            get => (AddProductItem)GetValue(ProductProperty);
            set => SetValue(ProductProperty, value);
        }
    }
}
