// Stand-in for Firebase.Messaging (Xamarin.Firebase.Messaging): FirebaseMessagingService and RemoteMessage.
// With no Google Play services here, Deliver/DeliverToken hand a message or a new token to the app's
// messaging service as the device does when a push or a token arrives.
namespace Firebase.Messaging;

/// <summary>
/// A push message; Data holds its data payload.
/// </summary>
public class RemoteMessage(IDictionary<string, string> data)
{
	public IDictionary<string, string> Data { get; } = data;
}

/// <summary>
/// The service the device calls with each push message and each new registration token.
/// </summary>
public class FirebaseMessagingService
{
	public virtual void OnNewToken(string token) { }

	public virtual void OnMessageReceived(RemoteMessage message) { }

	/// <summary>Hands the message to a new instance of the app's messaging service.</summary>
	public static void Deliver(RemoteMessage message) => Create().OnMessageReceived(message);

	/// <summary>Hands a new registration token to a new instance of the app's messaging service.</summary>
	public static void DeliverToken(string token) => Create().OnNewToken(token);

	// The app's service is the subclass it declares, as its manifest names it on Android.
	static FirebaseMessagingService Create()
		=> (FirebaseMessagingService)Activator.CreateInstance(AppDomain.CurrentDomain.GetAssemblies()
			.Where(a => a.GetReferencedAssemblies().Any(n => n.Name == typeof(RemoteMessage).Assembly.GetName().Name))
			.SelectMany(a => a.GetTypes())
			.Single(t => t.IsSubclassOf(typeof(FirebaseMessagingService)) && !t.IsAbstract))!;
}
