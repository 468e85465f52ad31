// Stand-in for the maker's plug-in SDK, its controls: a touch input, a status panel and a button.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Resto.Front.Api.UI;

namespace Plugin.Sdk.Wpf.Controls
{
    public enum StatusPanelState { None, Info, Alert, Error, Hide }

    /// <summary> A text input that can be typed on the front's on-screen keyboard and cleared. </summary>
    public class TouchInputWithDescription : UserControl
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string),
            typeof(TouchInputWithDescription), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty ViewManagerProperty =
            DependencyProperty.Register(nameof(ViewManager), typeof(IViewManager), typeof(TouchInputWithDescription));
        public static readonly DependencyProperty IsCleanableProperty = DependencyProperty.Register(nameof(IsCleanable), typeof(bool),
            typeof(TouchInputWithDescription), new PropertyMetadata(true, (input, args) =>
                ((TouchInputWithDescription)input)._clear.Visibility = (bool)args.NewValue ? Visibility.Visible : Visibility.Collapsed));

        private readonly Button _clear = new Button { Content = "×", Width = 32 };

        public TouchInputWithDescription()
        {
            var textBox = new TextBox { FontSize = 16 };
            textBox.SetBinding(TextBox.TextProperty, new Binding(nameof(Text)) { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            var keyboard = new Button { Content = "⌨", Width = 32 };
            keyboard.Click += (_, __) => Text = ViewManager?.ShowKeyboard(string.Empty, Text) ?? Text;
            _clear.Click += (_, __) => Text = string.Empty;
            DockPanel.SetDock(keyboard, Dock.Right);
            DockPanel.SetDock(_clear, Dock.Right);
            Content = new DockPanel { Margin = new Thickness(0, 4, 0, 4), Children = { keyboard, _clear, textBox } };
        }

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public IViewManager ViewManager { get => (IViewManager)GetValue(ViewManagerProperty); set => SetValue(ViewManagerProperty, value); }
        public bool IsCleanable { get => (bool)GetValue(IsCleanableProperty); set => SetValue(IsCleanableProperty, value); }
    }

    /// <summary> A message coloured by its state; hidden in the state Hide. </summary>
    public class StatusPanel : UserControl
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(StatusPanel),
            new PropertyMetadata(null, (panel, args) => ((StatusPanel)panel)._text.Text = (string)args.NewValue));
        public static readonly DependencyProperty StateProperty = DependencyProperty.Register(nameof(State), typeof(StatusPanelState), typeof(StatusPanel),
            new PropertyMetadata(StatusPanelState.None, (panel, args) => ((StatusPanel)panel).ShowState((StatusPanelState)args.NewValue)));

        private readonly TextBlock _text = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(8) };

        public StatusPanel()
        {
            Content = _text;
        }

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public StatusPanelState State { get => (StatusPanelState)GetValue(StateProperty); set => SetValue(StateProperty, value); }

        private void ShowState(StatusPanelState state)
        {
            Visibility = state == StatusPanelState.Hide ? Visibility.Collapsed : Visibility.Visible;
            Background = state == StatusPanelState.Info ? Brushes.LightGreen
                : state == StatusPanelState.Alert ? Brushes.Khaki
                : state == StatusPanelState.Error ? Brushes.LightPink
                : Brushes.Transparent;
        }
    }

    /// <summary> A button whose command runs while the cashier waits: disabled until it ends. </summary>
    public class WaitingButton : Button { }
}
