/*
 * Maps a CheckStatus or OverallVerdict to a brush resource found by key in the application
 * resources, to colour items by severity. Any value not listed, including null and
 * CheckStatus.Fail, falls to DangerBrush.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using PreInstallChecker.Checks;

namespace PreInstallChecker.Views
{
    public sealed class StatusToBrushConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            var key = value switch
            {
                CheckStatus.Pass or OverallVerdict.Ready => "AccentBrush",
                CheckStatus.Info => "InfoBrush",
                CheckStatus.Warning or OverallVerdict.ReadyWithWarnings => "WarningBrush",
                _ => "DangerBrush",
            };
            // FindResource throws if the application resources do not define the chosen key.
            return Application.Current.FindResource(key);
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }
}
