/*
 * Shows a title with a value label and a pending indicator, end-aligned in column 3 of the
 * inherited grid. Setting Info updates the label text through OnPropertyChanged. Setting
 * TapCommand copies the command and the current TapCommandParameter onto a private tap recognizer.
 * InfoLabel is protected so derived views can reach it, and InfoStyle replaces its default style.
 */
using Lightning.MAUI.Core.Extensions;
using System;
using System.Windows.Input;

namespace Lightning.MAUI.UI.Views.Details
{
    public class InfoView : BaseClaimDetailView
    {
        /// <summary>
        /// Registered under the name "InfoProperty", which is the string the Info check in
        /// OnPropertyChanged matches.
        /// </summary>
        public static BindableProperty InfoProperty = BindableProperty.Create(nameof(InfoProperty), typeof(string), typeof(InfoView), string.Empty);
        public static readonly BindableProperty TapCommandProperty = BindableProperty.Create(nameof(TapCommand), typeof(ICommand), typeof(InfoView));
        protected readonly Label InfoLabel;
        private readonly TapGestureRecognizer Tap;

        public InfoView()
        {
            // Created outside the try, so the label exists for OnPropertyChanged and InfoStyle
            // even if the layout setup below throws.
            InfoLabel = new Label { Style = Lightning.MAUI.Resources.Styles.MainStyles.ClaimDetailsInfoLabel };

            try
            {
                Tap = new TapGestureRecognizer();

                this.AddWithSpan(TitleLabel, 0, 1, 1, 2);

                var horizontalStackLayout = new Microsoft.Maui.Controls.HorizontalStackLayout
                {
                    HorizontalOptions = Microsoft.Maui.Controls.LayoutOptions.End,
                    VerticalOptions = Microsoft.Maui.Controls.LayoutOptions.Center,
                    Children = { InfoLabel, PendingImage }
                };

                this.Add(horizontalStackLayout, 3);

                // The pending image is visible only while IsPending is true, updated one way from
                // this view.
                PendingImage.SetBinding(IsVisibleProperty, new Binding(IsPendingProperty.PropertyName, BindingMode.OneWay, source: this));
            }
            catch (Exception ex)
            {
                // Logged with the base class name as source and swallowed, so construction
                // completes.
                Logger.LogException(nameof(BaseClaimDetailView), nameof(Exception), ex);
            }
        }

        protected override void OnPropertyChanged(string? propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == InfoProperty.PropertyName)
            {
                InfoLabel.Text = Info;
            }
            // The parameter is read only at this point. TapCommandParameter must therefore be set
            // before TapCommand, or TapCommand set again, for the recognizer to get it.
            if (propertyName == TapCommandProperty.PropertyName)
            {
                Tap.Command = TapCommand;
                Tap.CommandParameter = TapCommandParameter;
            }
        }
        public ICommand TapCommand
        {
            get => (ICommand)GetValue(TapCommandProperty);
            set => SetValue(TapCommandProperty, value);
        }

        /// <summary>
        /// A plain property, not bindable, that defaults to null. Changing it alone triggers no
        /// property-change handling.
        /// </summary>
        public object TapCommandParameter { get; set; } = null!;

        public Style InfoStyle
        {
            set
            {
                InfoLabel.Style = value;
            }
        }

        public string Info
        {
            get => (string)GetValue(InfoProperty);
            set => SetValue(InfoProperty, value);
        }
    }
}
