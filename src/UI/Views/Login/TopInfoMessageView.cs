/*
 * Shows a one-line status bar whose text and background colour are chosen from a
 * TopInfoMessageType value. Setting Type goes through OnPropertyChanged to SetMessageAndColor,
 * which writes both the label text and the background of the inner layout. Setting MessageStyle
 * restyles the label. The inner StackLayout, not the view itself, carries the colour, so the outer
 * view's own background is left unchanged.
 */
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Resources;
using Lightning.MAUI.Resources.Styles;
using System.Runtime.CompilerServices;

namespace Lightning.MAUI.UI.Views.Login;

public sealed class TopInfoMessageView : StackLayout
{
    /// <summary>
    /// Defaults to Empty. No change fires for the default, so the label stays blank and the bar
    /// stays transparent until a different type is set.
    /// </summary>
    public static readonly BindableProperty TypeProperty =
                                            BindableProperty.Create(nameof(Type),
                                                                    typeof(TopInfoMessageType),
                                                                    typeof(TopInfoMessageView),
                                                                    TopInfoMessageType.Empty);

    /// <summary>
    /// The default style is read once in the constructor and applied to the label; later changes
    /// are forwarded by OnPropertyChanged.
    /// </summary>
    public static readonly BindableProperty MessageStyleProperty =
                                            BindableProperty.Create(nameof(MessageStyle),
                                                                    typeof(Style),
                                                                    typeof(TopInfoMessageView),
                                                                    MainStyles.TopInfoMessage);

    private readonly StackLayout ContentLayout;
    private readonly Label MessageLabel;

    public TopInfoMessageView()
    {
        // The height request stays fixed at 33; because the label allows at most two lines with
        // tail truncation, longer text is cut off with an ellipsis.
        HeightRequest = 33;

        // Style comes from MessageStyle, which at this point still holds its default,
        // MainStyles.TopInfoMessage.
        MessageLabel = new Label
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            HorizontalTextAlignment = TextAlignment.Start,
            Padding = new Thickness(10, 0, 0, 0),
            Style = MessageStyle,
            LineBreakMode = LineBreakMode.TailTruncation,
            MaxLines = 2
        };

        // Carries the background colour set by SetMessageAndColor; it starts transparent, so an
        // Empty type shows nothing.
        ContentLayout = new StackLayout
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            Padding = 0,
            Spacing = 0,
            Margin = 0,
            Children = { MessageLabel },
            BackgroundColor = Colors.Transparent,
        };

        Children.Add(ContentLayout);
    }

    public TopInfoMessageType Type
    {
        get => (TopInfoMessageType)GetValue(TypeProperty);
        set => SetValue(TypeProperty, value);
    }

    public Style MessageStyle
    {
        get => (Style)GetValue(MessageStyleProperty);
        set => SetValue(MessageStyleProperty, value);
    }

    protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        // Compared against the registered names, which equal nameof(Type) and
        // nameof(MessageStyle); any other property change reaches only the base.
        if (propertyName == TypeProperty.PropertyName)
        {
            SetMessageAndColor(Type);
        }
        else if (propertyName == MessageStyleProperty.PropertyName)
        {
            MessageLabel.Style = MessageStyle;
        }
    }

    /// <summary>
    /// Maps each type to fixed text and a colour; for example, Type = Lock2AttemptsLeft shows the
    /// two-tries warning on orange. Every branch sets both values, so switching types never leaves
    /// stale text or colour from the previous type.
    /// </summary>
    private void SetMessageAndColor(TopInfoMessageType type)
    {
        switch (type)
        {
            case TopInfoMessageType.CredentialsNotValid:
                MessageLabel.Text = "The credentials entered are not valid.";
                ContentLayout.BackgroundColor = Colors.Red;
                break;
            case TopInfoMessageType.CurrentPasswordInvalid:
                MessageLabel.Text = "The Current Password entered is not valid.";
                ContentLayout.BackgroundColor = Colors.Red;
                break;
            case TopInfoMessageType.NewPasswordNotValid:
                MessageLabel.Text = "The New Password entered is not valid.";
                ContentLayout.BackgroundColor = Colors.Red;
                break;
            case TopInfoMessageType.PasswordConfirmationNotMatch:
                MessageLabel.Text = "Your New Password and its confirmation do not match.";
                ContentLayout.BackgroundColor = Colors.Red;
                break;
            case TopInfoMessageType.CurrentAndNewPasswordTheSame:
                MessageLabel.Text = "Your current and new password must not be the same";
                ContentLayout.BackgroundColor = Colors.Red;
                break;
            // Connection loss uses a colour from BaseTheme instead of one of the built-in named
            // colours.
            case TopInfoMessageType.LostConnection:
                MessageLabel.Text = "Internet Connection Lost";
                ContentLayout.BackgroundColor = BaseTheme.AlvonexOrange;
                break;
            // This is the only message read from AppResources; all the others are fixed literals.
            // It is also the only green state.
            case TopInfoMessageType.PasswordChanged:
                MessageLabel.Text = AppResources.PasswordChanged;
                ContentLayout.BackgroundColor = Colors.LimeGreen;
                break;
            case TopInfoMessageType.RenewValidationCode:
                MessageLabel.Text = "Please, login online and re-enter your validation code";
                ContentLayout.BackgroundColor = Colors.Red;
                break;
            // The countdown colours differ: three tries left is shown on black, while two and one
            // tries left are shown on orange.
            case TopInfoMessageType.Lock3AttemptsLeft:
                MessageLabel.Text = "You have 3 more tries before data is deleted from device";
                ContentLayout.BackgroundColor = Colors.Black;
                break;
            case TopInfoMessageType.Lock2AttemptsLeft:
                MessageLabel.Text = "You have 2 more tries before data is deleted from device";
                ContentLayout.BackgroundColor = Colors.Orange;
                break;
            case TopInfoMessageType.Lock1AttemptsLeft:
                MessageLabel.Text = "You have 1 more try before data is deleted from device";
                ContentLayout.BackgroundColor = Colors.Orange;
                break;
            case TopInfoMessageType.LockUserLock:
                MessageLabel.Text = "Your account is temporarily locked.";
                ContentLayout.BackgroundColor = BaseTheme.AlvonexOrange;
                break;
            // The user and device lock variants share the same text and red background, so the bar
            // alone does not tell them apart.
            case TopInfoMessageType.LockUserSoftLock:
                MessageLabel.Text = "Soft Lock";
                ContentLayout.BackgroundColor = Colors.Red;
                break;
            case TopInfoMessageType.LockUserDeactivated:
                MessageLabel.Text = "Hard Lock";
                ContentLayout.BackgroundColor = Colors.Red;
                break;
            case TopInfoMessageType.LockDeviceSoftLock:
                MessageLabel.Text = "Soft Lock";
                ContentLayout.BackgroundColor = Colors.Red;
                break;
            case TopInfoMessageType.LockDeviceHardLock:
                MessageLabel.Text = "Hard Lock";
                ContentLayout.BackgroundColor = Colors.Red;
                break;
            // Empty, and any value not listed above, clears the text and makes the bar
            // transparent.
            default:
                MessageLabel.Text = string.Empty;
                ContentLayout.BackgroundColor = Colors.Transparent;
                break;
        }
    }
}
