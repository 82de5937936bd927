using Microsoft.Maui.Controls;
using System;
using Lightning.MAUI.Core.Extensions;
using BindableProperty = Microsoft.Maui.Controls.BindableProperty;
using Binding = Microsoft.Maui.Controls.Binding;
using BindingMode = Microsoft.Maui.Controls.BindingMode;
using DateChangedEventArgs = Microsoft.Maui.Controls.DateChangedEventArgs;
using EventHandler = System.EventHandler;
using Grid = Microsoft.Maui.Controls.Grid;
using HorizontalStackLayout = Microsoft.Maui.Controls.HorizontalStackLayout;
using LayoutOptions = Microsoft.Maui.Controls.LayoutOptions;

namespace Lightning.MAUI.UI.Views.Details
{
    public sealed class DateView : BaseClaimDetailView
    {
        public static readonly BindableProperty IsReadOnlyProperty = BindableProperty.Create("IsReadOnly", typeof(bool), typeof(DateView));
        public static readonly BindableProperty DateProperty = BindableProperty.Create(nameof(Date), typeof(DateTime?), typeof(DateView), default(DateTime?), BindingMode.OneWay);
        private readonly CustomControls.ExtendedDatePicker _datePicker;
        private bool _valueFromContext;

        public DateTime? Date
        {
            get => (DateTime?)GetValue(DateProperty);
            set => SetValue(DateProperty, value);
        }

        public event EventHandler<DateTime>? DateChanged;

        public DateView()
        {
            try
            {
                this.AddWithSpan(TitleLabel, 0, 1, 1, 2);

                _datePicker = new CustomControls.ExtendedDatePicker
                {
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 17,
                    Format = "MM/dd/yy",
                    TextColor = Lightning.MAUI.Resources.Styles.BaseTheme.InfoGrayTextColor
                };
                _datePicker.DateChanged += InternalDateChanged;
                _datePicker.SetBinding(IsVisibleProperty, new Binding(nameof(Date), BindingMode.OneWay, new Converters.NotNullOrEmptyConverter(), source: this));
                _datePicker.SetBinding(InputTransparentProperty, new Binding("IsReadOnly", BindingMode.OneWay, source: this));

                GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { SetDatePickerFocus(true); }) });

                PendingImage.SetBinding(IsVisibleProperty, new Binding(IsPendingProperty.PropertyName, BindingMode.OneWay, source: this));

                var horizontalStackLayout = new HorizontalStackLayout
                {
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Spacing = 10,
                    Children =
                    {
                        _datePicker,
                        EditNavOPendingGrid
                    }
                };

                this.Add(horizontalStackLayout, 3);
            }
            catch (Exception ex)
            {
                Logger.LogException(nameof(BaseClaimDetailView), nameof(Exception), ex);
            }
        }

        ~DateView()
        {
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                _datePicker.DateChanged -= InternalDateChanged;
                return;
            }

            _datePicker.DateSelected -= InternalDateChanged;
        }

        protected override void OnPropertyChanged(string? propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == DateProperty.PropertyName)
            {
                SetDate();
            }
            else if (propertyName == InputTransparentProperty.PropertyName)
            {
                EditNavOPendingGrid.IsVisible = !InputTransparent;
            }
            else if (propertyName == IsEnabledProperty.PropertyName)
            {
                EditNavOPendingGrid.IsVisible = IsEnabled;
            }
        }

        private void SetDate()
        {
            var date = Date ?? System.DateTime.Now;
            var testDate = _datePicker.Date;

            if (testDate != date)
            {
                _valueFromContext = true;
                _datePicker.Date = date.Date;
#if !IOS
                _datePicker.UpdateMeasure();
#endif
                _valueFromContext = false;
            }
        }

        public void SetDatePickerFocus(bool shouldFocus)
        {
            if (shouldFocus)
            {
                _datePicker.Focus();
            }
            else
            {
                _datePicker.Unfocus();
            }
        }

        private void InternalDateChanged(object? sender, Microsoft.Maui.Controls.DateChangedEventArgs e)
        {
            if (_valueFromContext)
            {
                return;
            }

            if (Date.HasValue && e.NewDate?.Date == Date.Value.Date)
            {
                return;
            }

            DateChanged?.Invoke(this, e.NewDate.GetValueOrDefault());
        }
    }
}
