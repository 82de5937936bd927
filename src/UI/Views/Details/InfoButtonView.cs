/*
 * Puts a text label to the left of the inherited button. The constructor takes ButtonFrame out of
 * the grid and re-adds it next to the label in an end-aligned stack in column 3. Setting Info
 * updates the label text through OnPropertyChanged, and InfoStyle swaps the label's default style.
 */
using Lightning.MAUI.Core.Extensions;
using System;
using BindableProperty = Microsoft.Maui.Controls.BindableProperty;
using Binding = Microsoft.Maui.Controls.Binding;
using Grid = Microsoft.Maui.Controls.Grid;
using HorizontalStackLayout = Microsoft.Maui.Controls.HorizontalStackLayout;
using Label = Microsoft.Maui.Controls.Label;
using LayoutOptions = Microsoft.Maui.Controls.LayoutOptions;
using Style = Microsoft.Maui.Controls.Style;

namespace Lightning.MAUI.UI.Views.Details
{
    public sealed class InfoButtonView : ButtonView
    {
        /// <summary>
        /// Registered under the name "InfoProperty", and that string is what OnPropertyChanged
        /// receives and compares against.
        /// </summary>
        public static BindableProperty InfoProperty = BindableProperty.Create(nameof(InfoProperty), typeof(string), typeof(InfoButtonView), string.Empty);
        private readonly Label _infoLabel;

        public InfoButtonView()
        {
            try
            {
                // The frame must leave the grid before it can be placed in the stack beside the
                // label.
                Remove(ButtonFrame);

                _infoLabel = new Label { Style = Lightning.MAUI.Resources.Styles.MainStyles.ClaimDetailsInfoLabel };

                var horizontalStackLayout = new HorizontalStackLayout { HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, Spacing = 10, Children = { _infoLabel, ButtonFrame } };

                this.Add(horizontalStackLayout, 3);
            }
            catch (Exception ex)
            {
                // The exception is logged with the base class name as source and not rethrown.
                Logger.LogException(nameof(BaseClaimDetailView), nameof(Exception), ex);
            }
        }

        protected override void OnPropertyChanged(string? propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == InfoProperty.PropertyName)
            {
                _infoLabel.Text = Info;
            }
        }

        /// <summary>
        /// Write-only; replaces the default ClaimDetailsInfoLabel style.
        /// </summary>
        public Style InfoStyle
        {
            set
            {
                _infoLabel.Style = value;
            }
        }

        public string Info
        {
            get => (string)GetValue(InfoProperty);
            set => SetValue(InfoProperty, value);
        }
    }
}
