// Stand-in for AndroidX.Core.App.NotificationCompat (Xamarin.AndroidX.Core) and
// AndroidX.AppCompat.Widget.AppCompatEditText (Xamarin.AndroidX.AppCompat).
using Android.App;
using Android.Content;

namespace AndroidX.Core.App
{
	public class NotificationCompat
	{
		/// <summary>
		/// Builds a notification for a channel.
		/// </summary>
		public class Builder
		{
			readonly Notification _notification;

			public Builder(Context context, string channelId) => _notification = new Notification { ChannelId = channelId };

			public Builder SetContentIntent(PendingIntent? intent) { _notification.ContentIntent = intent; return this; }
			public Builder SetSmallIcon(int icon) { _notification.SmallIcon = icon; return this; }
			public Builder SetContentTitle(string? title) { _notification.ContentTitle = title; return this; }
			public Builder SetAutoCancel(bool autoCancel) { _notification.AutoCancel = autoCancel; return this; }
			public Builder SetStyle(Style? style) { _notification.BigText = (style as BigTextStyle)?.Text; return this; }
			public Builder SetContentText(string? text) { _notification.ContentText = text; return this; }
			public Builder SetPriority(int priority) { _notification.Priority = priority; return this; }
			public Builder SetDefaults(int defaults) { _notification.Defaults = defaults; return this; }
			public Builder SetChannelId(string channelId) { _notification.ChannelId = channelId; return this; }
			/// <summary>
			/// Gives back the one Notification the setters change, so later setter calls still
			/// alter it, unlike AndroidX, where build() makes a new notification each time.
			/// </summary>
			public Notification Build() => _notification;
		}

		public abstract class Style
		{
		}

		public class BigTextStyle : Style
		{
			internal string? Text { get; private set; }

			public BigTextStyle BigText(string? text)
			{
				Text = text;
				return this;
			}
		}
	}
}

namespace AndroidX.AppCompat.Widget
{
	public class AppCompatEditText : Android.Views.View
	{
		public bool EmojiCompatEnabled { get; set; } = true;
	}
}
