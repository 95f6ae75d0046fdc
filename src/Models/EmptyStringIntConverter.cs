using System;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace DelaunayTriangulation.Models;

/// <summary>
/// Shows an int? setting as text; an empty text converts back to null.
/// </summary>
public class EmptyStringIntConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value?.ToString();

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not string text || string.IsNullOrWhiteSpace(text))
            return null;
        return int.TryParse(text, NumberStyles.Integer, culture, out int number)
            ? number
            : BindingOperations.DoNothing;
    }
}
