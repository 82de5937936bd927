/*
 * Provides an abstract Grid-based form row that shows an icon and title next to a text entry, with
 * a thin separator line beneath. The constructor builds a two-row, four-column layout and creates
 * the child controls. Bindable properties then carry values from bindings into those inner
 * controls through OnPropertyChanged and the EntryText callback. Typing flows the other way: the
 * entry's TextChanged handler writes EntryText back, so a two-way binding sees the user's text,
 * and then raises OnTextChanged. CalculateEntryWidth lets derived views estimate how wide the text
 * column is on screen.
 */
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Resources;
using Lightning.MAUI.Resources.Styles;
using Lightning.MAUI.Core.Helpers;
using Microsoft.Extensions.Logging;
using Colors = Microsoft.Maui.Graphics.Colors;
using Lightning.MAUI.Helpers;

namespace Lightning.MAUI.UI.Views
{
    /// <summary>
    /// Abstract, so only derived views can be created; they inherit the layout and all the property
    /// wiring below.
    /// </summary>
    public abstract class BaseSecurityView : Grid
    {
        /// <summary>
        /// Resolved from App.ServiceProvider in the constructor and used by both catch blocks to
        /// log exceptions.
        /// </summary>
        protected ILogger<BaseSecurityView> Logger { get; set; }
        private readonly Image TitleImage;
        private readonly Label TitleLabel;
        private readonly HorizontalStackLayout TitleLabelStackLayout;
        /// <summary>
        /// Public, so derived views and callers can reach the inner entry directly. It is assigned
        /// inside the constructor's try block.
        /// </summary>
        public readonly Entry TextEntry;
        protected BaseSecurityView()
        {
            // The same 15-unit width sizes the icon and both outer absolute columns, so the icon
            // column is exactly as wide as the image.
            var titleImageWidth = 15;
            var titleImageHeight = 15;
            TitleImage = new Image() { WidthRequest = titleImageWidth, HeightRequest = titleImageHeight };

            TitleLabel = new Label() { Style = MainStyles.ExtendedEntryViewTitle };
            
            TitleLabelStackLayout = new HorizontalStackLayout() { Spacing = 10 };

            // App.ServiceProvider must already be set before any instance is created; the
            // null-forgiving operator only silences the compiler warning.
            Logger = App.ServiceProvider!.GetService<ILogger<BaseSecurityView>>();

            // Any exception while building the layout is logged rather than thrown, so the view is
            // still created. Members assigned after the failing step keep their defaults,
            // TextEntry included.
            try
            {
                BackgroundColor = Colors.White;
                HeightRequest = 44;
                ColumnSpacing = 0;
                // Row 0 takes all remaining height for the content; row 1 is a fixed 1-unit strip.
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition() { Height = new GridLength(1, GridUnitType.Absolute) }
                };
                // The outer columns are fixed at 15 units, and the remaining width is split 1:2
                // between title and text. CalculateEntryWidth reads these four definitions by
                // index, so their order matters.
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition(){Width = new GridLength(titleImageWidth, GridUnitType.Absolute)}, //icon column
                    new ColumnDefinition(){Width = new GridLength(1, GridUnitType.Star)}, //title column
                    new ColumnDefinition(){Width = new GridLength(2, GridUnitType.Star)}, //text column
                    new ColumnDefinition(){Width = new GridLength(titleImageWidth, GridUnitType.Absolute)} //icon column
                };


                // Bindable properties still hold their defaults here, so TitleIcon and EntryText
                // read as empty strings. Values set later reach the inner controls through
                // OnPropertyChanged.
                TitleImage.Source = ImageHelper.GetImageSource(TitleIcon);
                TitleLabelStackLayout.Children.Add(TitleImage);
                TitleLabelStackLayout.Children.Add(TitleLabel);
                // Column 1, row 0: the title column of the content row.
                this.Add(TitleLabelStackLayout, 1, 0);

                // Gray text placed at the start of its space and centred vertically; the localized
                // placeholder shows while the text is empty.
                TextEntry = new Entry()
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = Colors.Gray,
                    Text = EntryText,
                    Placeholder = AppResources.Placeholder
                };

                // Goes through the write-only TextStyle property, which sets the Style of
                // TextEntry directly.
                TextStyle = MainStyles.ExtendedEntryView;
                // Subscribed once for the lifetime of the view; this handler is what pushes typed
                // text back into EntryText.
                TextEntry.TextChanged += TextEntry_TextChanged;


                // A 1-unit-high gray line pinned to the bottom of its cell, acting as the row
                // separator.
                BoxView boxView = new BoxView
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.End,
                    HeightRequest = 1,
                    BackgroundColor = BaseTheme.GraySeparator
                };

                this.AddWithSpan(boxView, 1, 1, 1, 3);
            }
            catch (Exception ex)
            {
                Logger.LogException("Exception", ex);
            }
        }
        /// <summary>
        /// Регистрация свойства для свойства EntryKeyboard
        /// </summary>
        public static readonly BindableProperty EntryKeyboardProperty =
            BindableProperty.Create(
                propertyName: nameof(EntryKeyboard),
                returnType: typeof(Keyboard),
                declaringType: typeof(BaseSecurityView),
                defaultValue: Keyboard.Text,
                defaultBindingMode: BindingMode.OneWay);
        /// <summary>
        /// Свойство для типа клавиатуры которая будет показываться пользователю
        /// </summary>
        public Keyboard EntryKeyboard
        {
            // Changes reach TextEntry.Keyboard through OnPropertyChanged; the default
            // Keyboard.Text applies until a value is set.
            set => SetValue(EntryKeyboardProperty, value);
            get => (Keyboard)GetValue(EntryKeyboardProperty);
        }
        
        /// <summary>
        /// Регистрация свойства для свойства EntryText
        /// </summary>
        public static readonly BindableProperty EntryTextProperty =
            BindableProperty.Create(
                propertyName: nameof(EntryText),
                returnType: typeof(string),
                declaringType: typeof(BaseSecurityView),
                defaultValue: string.Empty,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: OnEntryTextPropertyChanged);

        /// <summary>
        /// Свойство для текста, который будет показываться после Title
        /// </summary>
        public string EntryText
        {
            // EntryText is TwoWay by default, so edits made in TextEntry flow back to a bound
            // source via TextEntry_TextChanged.
            set => SetValue(EntryTextProperty, value);
            get => (string)GetValue(EntryTextProperty);
        }

        /// <summary>
        /// Регистрация свойства для свойства IsPassword
        /// </summary>
        public static readonly BindableProperty IsPasswordProperty =
            BindableProperty.Create(
                propertyName: nameof(IsPassword),
                returnType: typeof(bool),
                declaringType: typeof(BaseSecurityView),
                defaultValue: false,
                defaultBindingMode: BindingMode.TwoWay);
        /// <summary>
        /// Свойство, указывающее, что вводимый текст скрывается как пароль
        /// </summary>
        public bool IsPassword
        {
            // Copied to TextEntry.IsPassword in OnPropertyChanged, and only when the two values
            // differ.
            set => SetValue(IsPasswordProperty, value);
            get => (bool)GetValue(IsPasswordProperty);
        }

        /// <summary>
        /// Регистрация свойства для свойства TextChangedCommand
        /// </summary>
        public static readonly BindableProperty TextChangedCommandProperty =
            BindableProperty.Create(
                propertyName: "TextChangedCommand",
                returnType: typeof(System.Windows.Input.ICommand),
                declaringType: typeof(BaseSecurityView),
                defaultValue: null,
                defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Регистрация свойства для свойства TitleIcon
        /// </summary>
        public static readonly BindableProperty TitleIconProperty =
            BindableProperty.Create(
                propertyName: nameof(TitleIcon),
                returnType: typeof(string),
                declaringType: typeof(BaseSecurityView),
                defaultValue: string.Empty,
                defaultBindingMode: BindingMode.OneWay);
        /// <summary>
        /// Свойство для Icon которая будет отображаться перед Title
        /// </summary>
        public string TitleIcon
        {
            // OnPropertyChanged ignores a null or empty value, so clearing TitleIcon leaves the
            // previous image in place.
            set => SetValue(TitleIconProperty, value);
            get => (string)GetValue(TitleIconProperty);
        }

        /// <summary>
        /// Регистрация свойства для свойства Title
        /// </summary>
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(
                propertyName: nameof(Title),
                returnType: typeof(string),
                declaringType: typeof(BaseSecurityView),
                defaultValue: string.Empty,
                defaultBindingMode: BindingMode.OneWay);
        /// <summary>
        /// Свойство заголовка для текста который будет перед Text
        /// </summary>
        public string Title
        {
            // Written straight to TitleLabel.Text in OnPropertyChanged.
            set => SetValue(TitleProperty, value);
            get => (string)GetValue(TitleProperty);
        }

        /// <summary>
        /// Регистрация свойства для свойства TitleStyle
        /// </summary>
        public static readonly BindableProperty TitleStyleProperty =
            BindableProperty.Create(
                propertyName: nameof(TitleStyle),
                returnType: typeof(Style),
                declaringType: typeof(BaseSecurityView),
                defaultValue: MainStyles.ExtendedEntryViewTitle,
                defaultBindingMode: BindingMode.OneWay);
        /// <summary>
        /// Свойство стиля заголовка
        /// </summary>
        public Style TitleStyle
        {
            // OnPropertyChanged applies this style to TitleLabel and then sets VerticalOptions
            // explicitly. That local value takes precedence over any VerticalOptions the style
            // sets.
            set => SetValue(TitleStyleProperty, value);
            get => (Style)GetValue(TitleStyleProperty);
        }

        /// <summary>
        /// Регистрация свойства для свойства HasDisclosureIndicator
        /// </summary>
        public static readonly BindableProperty HasDisclosureIndicatorProperty =
            BindableProperty.Create(
                propertyName: nameof(HasDisclosureIndicator),
                returnType: typeof(bool),
                declaringType: typeof(BaseSecurityView),
                defaultValue: false,
                defaultBindingMode: BindingMode.OneWay);

        private static readonly ImageSource HideInputImage = ImageHelper.GetImageSource("hide_password");
        private static readonly ImageSource ShowInputImage = ImageHelper.GetImageSource("view_password");
        /// <summary>
        /// Свойство для отображения индикатора раскрытия
        /// </summary>
        public bool HasDisclosureIndicator
        {
            set => SetValue(HasDisclosureIndicatorProperty, value);
            get => (bool)GetValue(HasDisclosureIndicatorProperty);
        }
        /// <summary>
        /// Свойство стиля для текста
        /// </summary>
        public Style TextStyle
        {
            // Write-only and not bindable: the style goes straight onto TextEntry, and there is no
            // getter.
            set => TextEntry.Style = value;
        }

        /// <summary>
        /// Событие, которое вызывается при изменении текста
        /// </summary>
        public event EventHandler<TextChangedEventArgs> OnTextChanged;
        /// <summary>
        /// Событие, которое вызывается при фокусе на текст
        /// </summary>
        public event EventHandler<FocusEventArgs> OnEntryFocused
        {
            // Handlers are attached to TextEntry.Focused itself, so the sender they receive is the
            // inner Entry, not this view.
            add => TextEntry.Focused += value;
            remove => TextEntry.Focused -= value;
        }

        /// <summary>
        /// Коллбек, который вызывается при изменении свойства EntryText
        /// </summary>
        /// <param name="bindable"></param>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        private static void OnEntryTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (BaseSecurityView)bindable;
            // Reads the value back through the property rather than using newValue.
            // OnPropertyChanged also handles EntryText, but it assigns only when the texts differ.
            control.TextEntry.Text = control.EntryText;
        }
        /// <summary>
        /// Коллбек, который вызывается при изменении свойства BindableProperty
        /// </summary>
        /// <param name="propertyName"></param>
        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // Calls the base first, so the normal PropertyChanged notification is raised before
            // the inner controls are updated.
            base.OnPropertyChanged(propertyName);

            if (propertyName == BaseSecurityView.EntryTextProperty.PropertyName)
            {
                // Skips null and unchanged text. When TextEntry_TextChanged writes EntryText from
                // the entry's own text, the entry is therefore not assigned again.
                if (EntryText != null &&
                    TextEntry.Text != EntryText)
                    TextEntry.Text = EntryText;
            }
            else if (propertyName == BaseSecurityView.EntryKeyboardProperty.PropertyName)
            {
                TextEntry.Keyboard = EntryKeyboard;
            }
            else if (propertyName == BaseSecurityView.IsPasswordProperty.PropertyName)
            {
                if (TextEntry.IsPassword != IsPassword)
                    TextEntry.IsPassword = IsPassword;
            }
            else if (propertyName == BaseSecurityView.TitleIconProperty.PropertyName)
            {
                if (!string.IsNullOrEmpty(TitleIcon))
                    TitleImage.Source = ImageHelper.GetImageSource(TitleIcon);
            }
            else if (propertyName == BaseSecurityView.TitleProperty.PropertyName)
            {
                TitleLabel.Text = Title;
            }
            else if (propertyName == BaseSecurityView.TitleStyleProperty.PropertyName)
            {
                TitleLabel.Style = TitleStyle;
                TitleLabel.VerticalOptions = LayoutOptions.Center;
            }

            // This is a separate if, outside the chain above, because AutomationId is a base-class
            // property. The view's AutomationId is copied only if the entry has none yet, so an id
            // set directly on TextEntry is kept.
            if (propertyName == AutomationIdProperty.PropertyName)
            {
                if (string.IsNullOrEmpty(TextEntry.AutomationId))
                    TextEntry.AutomationId = AutomationId;
            }
        }

        /// <summary>
        /// Обработчик события, которое вызывается при изменении текста
        /// </summary>
        protected void TextEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Writing EntryText first means OnTextChanged subscribers already see the updated
                // property; with a two-way binding, the bound source is updated too.
                EntryText = TextEntry.Text;
                // The sender is TextEntry, not this view; the args are rebuilt from the old and
                // new text of the original event.
                OnTextChanged?.Invoke(TextEntry, new TextChangedEventArgs(e.OldTextValue, e.NewTextValue));
            }
            catch (Exception ex)
            {
                // Exceptions from setting EntryText or from OnTextChanged subscribers are logged
                // and swallowed, so typing never throws out of this handler.
                Logger.LogException("BaseSecurityView", "Exception", ex, "TextEntry_TextChanged");
            }
        }

        protected double CalculateEntryWidth(int startColumn, int endColumn)
        {
            double column_1_width = GetColumnWidth(0);
            double column_2_width = GetColumnWidth(1);
            double column_3_width = GetColumnWidth(2);
            double column_4_width = GetColumnWidth(3);

            double totalWidth = DisplayHelper.DisplayWidth;
            // Width left for the two star columns once both absolute columns are removed.
            double totalColumn_23_width = (totalWidth - column_1_width) - column_4_width;


            // These are star weights, not pixels, because GetColumnWidth returns GridLength.Value.
            double totalStarWeight = column_2_width + column_3_width;

            // Only column 2, the text column, counts toward the result.
            double textColumnShare = column_3_width / totalStarWeight;

            double entryViewWidth = totalColumn_23_width * textColumnShare;

            return entryViewWidth;
        }

        /// <summary>
        /// Returns GridLength.Value, which is pixels for an absolute column but the weight for a
        /// star column; CalculateEntryWidth depends on that difference. A null definition counts as
        /// zero.
        /// </summary>
        private double GetColumnWidth(int column)
        {
            var columnDefinition = this.ColumnDefinitions[column];
            if (columnDefinition == null) return 0;
            return columnDefinition.Width.Value;
        }
    }
}
