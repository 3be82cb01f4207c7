using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

namespace CrClient.Balloon
{
    /// <summary>
    /// Преобразует обычный текст в Xaml, совместимый с TextBlock.
    /// </summary>
    public class TextToXamlConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value goes in as raw markup, so it may carry XAML inline elements; xml:space
            // preserve keeps its spaces and line breaks.
            var str = $"<TextBlock TextWrapping=\"Wrap\" xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" " +
                      $"xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\" xml:space=\"preserve\" >{value}</TextBlock>";
            
            try
            {
                return XamlReader.Parse(str) as TextBlock;
            }
            catch (Exception)
            {
                // If the text is not valid XAML, for example a bare "<" or "&", it is shown as
                // plain text instead.
                return new TextBlock { TextWrapping = TextWrapping.Wrap, Text = value?.ToString() };
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // Only one-way bindings are supported.
            throw new NotSupportedException();
        }
    }
}
