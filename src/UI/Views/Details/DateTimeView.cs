using System;
using Lightning.MAUI.Core.Extensions;
using BindableProperty = Microsoft.Maui.Controls.BindableProperty;
using Binding = Microsoft.Maui.Controls.Binding;
using BindingMode = Microsoft.Maui.Controls.BindingMode;
using DateChangedEventArgs = Microsoft.Maui.Controls.DateChangedEventArgs;
using EventHandler = System.EventHandler;
using Grid = Microsoft.Maui.Controls.Grid;
using HorizontalStackLayout = Microsoft.Maui.Controls.HorizontalStackLayout;
using IValueConverter = Microsoft.Maui.Controls.IValueConverter;
using LayoutOptions = Microsoft.Maui.Controls.LayoutOptions;
using TimeChangedEventArgs = Microsoft.Maui.Controls.TimeChangedEventArgs;

namespace Lightning.MAUI.UI.Views.Details
{
    public sealed class DateTimeView : BaseClaimDetailView
    {
        public static readonly BindableProperty DateTimeProperty = BindableProperty.Create(nameof(DateTime), typeof(DateTime?), typeof(DateTimeView), null, BindingMode.TwoWay);
        public static readonly BindableProperty IsReadOnlyProperty = BindableProperty.Create("IsReadOnly", typeof(bool), typeof(DateTimeView));
        private readonly CustomControls.ExtendedDatePicker _datePicker;
        private readonly CustomControls.ExtendedTimePicker _timePicker;
        private bool _valueFromContext;

        public DateTime? DateTime
        {
            get => (DateTime?)GetValue(DateTimeProperty);
            set => SetValue(DateTimeProperty, value);
        }

        public event EventHandler<DateTime>? DateTimeChanged;

        public DateTimeView()
        {
            try
            {
                this.AddWithSpan(TitleLabel, 0, 1, 1, 2);

                _datePicker = new CustomControls.ExtendedDatePicker
                {
                    FontSize = 17,
                    Format = "MM/dd/yy",
                    TextColor = Lightning.MAUI.Resources.Styles.BaseTheme.InfoGrayTextColor
                };
                _datePicker.DateChanged += DateChanged;
                _datePicker.SetBinding(IsVisibleProperty, new Binding(nameof(DateTime), BindingMode.OneWay, new Converters.NotNullOrEmptyConverter(), source: this));
                _datePicker.SetBinding(InputTransparentProperty, new Binding("IsReadOnly", BindingMode.OneWay, source: this));

                _timePicker = new CustomControls.ExtendedTimePicker
                {
                    FontSize = 17,
                    Format = " - HH:mm",
                    TextColor = Lightning.MAUI.Resources.Styles.BaseTheme.InfoGrayTextColor
                };
                _timePicker.TimeChanged += TimeChanged;
                _timePicker.SetBinding(IsVisibleProperty, new Binding(nameof(DateTime), BindingMode.OneWay, new Converters.NotNullOrEmptyConverter(), source: this));
                _timePicker.SetBinding(InputTransparentProperty, new Binding("IsReadOnly", BindingMode.OneWay, source: this));

                var horizontalStackLayout = new HorizontalStackLayout
                {
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Spacing = 10,
                    Children =
                    {
                        new HorizontalStackLayout
                        {
                            Spacing = 0,
                            Children =
                            {
                                _datePicker,
                                _timePicker
                            }
                        },
                        EditNavOPendingGrid
                    }
                };

                this.Add(horizontalStackLayout, 3);

                EditNavImage.SetBinding(IsVisibleProperty, new Binding(IsEnabledProperty.PropertyName, BindingMode.OneWay, new Converters.NotNullOrEmptyConverter(), source: this));
                PendingImage.SetBinding(IsVisibleProperty, new Binding(IsPendingProperty.PropertyName, BindingMode.OneWay, source: this));
            }
            catch (Exception ex)
            {
                Logger.LogException(nameof(BaseClaimDetailView), nameof(Exception), ex);
            }
        }

        ~DateTimeView()
        {
            _timePicker.TimeChanged -= TimeChanged;

            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                _datePicker.DateChanged -= DateChanged;
                return;
            }

            _datePicker.DateSelected -= DateChanged;
        }

        protected override void OnPropertyChanged(string? propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == DateTimeProperty.PropertyName)
            {
                SetDateTime();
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

        private void SetDateTime()
        {
            var date = DateTime ?? System.DateTime.Now;
            var testDate = CreateDateTime(_datePicker.Date.GetValueOrDefault(), _timePicker.Time.GetValueOrDefault());

            if (testDate != date)
            {
                _valueFromContext = true;

                _datePicker.Date = date.Date;
                _timePicker.Time = date.TimeOfDay;
                _timePicker.UpdateMeasure();
#if !IOS
                _datePicker.UpdateMeasure();
#endif
                _valueFromContext = false;
            }
        }

        public void SetDatePickerFocus(bool shouldFocus)
        {
            _timePicker.Unfocus();

            if (shouldFocus)
            {
                _datePicker.Focus();
            }
            else
            {
                _datePicker.Unfocus();
            }
        }

        private void SetTimePickerFocus(bool shouldFocus)
        {
            _datePicker.Unfocus();

            if (shouldFocus)
            {
                _timePicker.Focus();
            }
            else
            {
                _timePicker.Unfocus();
            }
        }

        private void DateChanged(object? sender, DateChangedEventArgs e)
        {
            if (_valueFromContext || (DateTime.HasValue && e.NewDate?.Date == DateTime.Value.Date))
            {
                return;
            }

            DateTime = CreateDateTime(e.NewDate.GetValueOrDefault(), _timePicker.Time.GetValueOrDefault());
            DateTimeChanged?.Invoke(this, DateTime.Value);
        }

        private void TimeChanged(object? sender, TimeChangedEventArgs e)
        {
            if (_valueFromContext || (DateTime.HasValue && e.NewTime?.Ticks == (DateTime.Value.TimeOfDay).Ticks))
            {
                return;
            }

            DateTime = CreateDateTime(_datePicker.Date.GetValueOrDefault(), e.NewTime.GetValueOrDefault());
            DateTimeChanged?.Invoke(this, DateTime.Value);
        }

        private DateTime CreateDateTime(DateTime dt, TimeSpan ts)
        {
            var newDT = new DateTime(dt.Year, dt.Month, dt.Day, ts.Hours, ts.Minutes, ts.Seconds, DateTimeKind.Local);
            return newDT;
        }
    }
}
