/*
 * Supplies one of two ready-made button styles for a report's complete button, chosen by a
 * CompleteButtonStyle value. Both styles are built once in the static constructor, and every
 * button bound through this converter receives the same instances. Continue is an outlined look: a
 * transparent button with green text and a 1-unit green border. Complete is a filled green button
 * with white text and no border. Each style also sets the button text, so the binding changes the
 * caption along with the colors.
 */
using Lightning.MAUI.Core.Model;
using Lightning.MAUI.Resources;
using Lightning.MAUI.Resources.Styles;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System;
using System.Globalization;

namespace Lightning.MAUI.UI.Converters
{
    public sealed class ReportToCompleteButtonStyleConverter : Microsoft.Maui.Controls.IValueConverter
    {
        static readonly Style _ContinueStyle;
        static readonly Style _CompleteStyle;

        /// <summary>
        /// Runs once, before the type is first used. The button titles are read from AppResources
        /// at that moment, so the styles keep the captions of the culture active then.
        /// </summary>
        static ReportToCompleteButtonStyleConverter()
        {
            _ContinueStyle = new Style(typeof(Button))
            {
                Setters =
                {
                    new Setter
                    {
                        Property = Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty,
                        Value = Colors.Transparent
                    },
                    new Setter
                    {
                        Property = Button.TextColorProperty,
                        Value = BaseTheme.AlvonexGreenalt
                    },
                    new Setter
                    {
                        Property = Button.TextProperty,
                        Value = AppResources.ContinueButtonTitle
                    },
                    new Setter
                    {
                        Property = Button.BorderColorProperty,
                        Value = BaseTheme.AlvonexGreenalt
                    },
                    new Setter
                    {
                        Property = Button.BorderWidthProperty,
                        Value = 1
                    }
                },
                Triggers =
                {
                    new Trigger(typeof(Button))
                    {
                        // While the button is disabled, this trigger overrides the background and
                        // text color with light gray and gray. Re-enabling the button brings back
                        // the setter values.
                        Property = Microsoft.Maui.Controls.VisualElement.IsEnabledProperty,
                        Value = false,
                        Setters =
                        {
                            new Setter
                            {
                            Property = Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty,
                                Value = Colors.LightGray
                            },
                            new Setter
                            {
                                Property = Button.TextColorProperty,
                                Value = Colors.Gray
                            }
                        }
                    }
                }
            };

            // This is the filled variant. Its disabled trigger repeats the gray colors of the
            // continue style, so the two look the same when disabled.
            _CompleteStyle = new Style(typeof(Button))
            {
                Setters =
                {
                    new Setter
                    {
                        Property = Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty,
                        Value = BaseTheme.AlvonexGreen
                    },
                    new Setter
                    {
                        Property = Button.TextColorProperty,
                        Value = Colors.White
                    },
                    new Setter
                    {
                        Property = Button.TextProperty,
                        Value = AppResources.CompleteButtonTitle
                    },
                    new Setter
                    {
                        Property = Button.BorderWidthProperty,
                        Value = 0
                    }
                },
                Triggers =
                {
                    new Trigger(typeof(Button))
                    {
                        Property = Microsoft.Maui.Controls.VisualElement.IsEnabledProperty,
                        Value = false,
                        Setters =
                        {
                            new Setter
                            {
                            Property = Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty,
                                Value = Colors.LightGray
                            },
                            new Setter
                            {
                                Property = Button.TextColorProperty,
                                Value = Colors.Gray
                            }
                        }
                    }
                }
            };
        }

        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // Any CompleteButtonStyle other than Complete gets the continue style, including a
            // number cast to the enum that names no member.
            if (value is CompleteButtonStyle cbs)
            {
                return cbs switch
                {
                    CompleteButtonStyle.Complete => _CompleteStyle,
                    CompleteButtonStyle.Continue => _ContinueStyle,
                    _ => _ContinueStyle
                };
            }
            // A value of another type, or null, is handed back unchanged rather than mapped to a
            // style.
            return value;
        }

        /// <summary>
        /// Passes the value through untouched; styles are never mapped back to an enum.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => value;
    }
}
