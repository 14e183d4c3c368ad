// Compile-time stand-in for AdonisUI (see AdonisUI.csproj): the colour schemes, the classic theme,
// the loading circle template key, the window with title bar content and the message box, each in
// its plainest working form on top of WPF.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace AdonisUI
{
    public static class ResourceLocator
    {
        public static Uri LightColorScheme { get; } = Theme("Light");

        public static Uri DarkColorScheme { get; } = Theme("Dark");

        public static Uri ClassicTheme { get; } = Theme("Classic");

        private static Uri Theme(string name) => new Uri($"pack://application:,,,/AdonisUI;component/Themes/{name}.xaml", UriKind.Absolute);

        /// <summary>
        /// Swaps the merged colour scheme (light or dark) in the given resources for the new one.
        /// </summary>
        public static void SetColorScheme(ResourceDictionary resources, Uri colorScheme)
        {
            var current = resources.MergedDictionaries.FirstOrDefault(d => d.Source == LightColorScheme || d.Source == DarkColorScheme);
            if (current != null)
            {
                resources.MergedDictionaries.Remove(current);
            }
            resources.MergedDictionaries.Add(new ResourceDictionary { Source = colorScheme });
        }
    }

    public static class Templates
    {
        public static ComponentResourceKey LoadingCircle { get; } = new ComponentResourceKey(typeof(Templates), nameof(LoadingCircle));
    }
}

namespace AdonisUI.Controls
{
    public class AdonisWindow : Window
    {
        public static readonly DependencyProperty TitleBarContentProperty =
            DependencyProperty.Register(nameof(TitleBarContent), typeof(object), typeof(AdonisWindow));

        /// <summary>
        /// Shown above the window's own content, where the real package draws its title bar.
        /// </summary>
        public object TitleBarContent
        {
            get => GetValue(TitleBarContentProperty);
            set => SetValue(TitleBarContentProperty, value);
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            if (newContent is UIElement element && TitleBarContent is FrameworkElement bar && bar.Parent == null)
            {
                var dock = new System.Windows.Controls.DockPanel();
                System.Windows.Controls.DockPanel.SetDock(bar, System.Windows.Controls.Dock.Top);
                Content = dock;
                dock.Children.Add(bar);
                dock.Children.Add(element);
            }
        }
    }

    public enum MessageBoxImage
    {
        Error = 16,
        Information = 64
    }

    public interface IMessageBoxButtonModel
    {
    }

    public static class MessageBoxButtons
    {
        private class OkButton : IMessageBoxButtonModel
        {
        }

        public static IMessageBoxButtonModel Ok() => new OkButton();
    }

    public class MessageBoxModel
    {
        public string Text { get; set; }
        public string Caption { get; set; }
        public MessageBoxImage Icon { get; set; }
        public IEnumerable<IMessageBoxButtonModel> Buttons { get; set; }
    }

    public static class MessageBox
    {
        /// <summary>
        /// Hands on to WPF's message box with an OK button, the only one CalistoView asks for.
        /// </summary>
        public static MessageBoxResult Show(MessageBoxModel model)
            => System.Windows.MessageBox.Show(model.Text, model.Caption, MessageBoxButton.OK, (System.Windows.MessageBoxImage)model.Icon);
    }
}
