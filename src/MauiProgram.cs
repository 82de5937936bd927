/*
 * Builds the app's single MauiApp and reports fatal errors. The static constructor runs before any
 * member is used and makes a console-and-debug logger and a ConfigurationHelper bound to
 * appSettings.json. CreateMauiApp uses them to merge file configuration and, when Sentry options
 * load and the DSN is well formed, to turn on Sentry. It then chains builder extensions that
 * register singletons for services, clients, platform pieces, repositories and synchronizers, plus
 * transient page and view-model pairs. RecordSafeException logs at Critical level and forwards to
 * Sentry only when the SDK is enabled. Unhandled exceptions from anywhere in the process go
 * through the same path.
 */
using System.Runtime.CompilerServices;
using CommunityToolkit.Maui;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Hosting;
using Sentry;
using Lightning.Core.Repositories;
using Lightning.MAUI.Core.Contracts;
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Core.Framework.DataProvider;
using Lightning.MAUI.Core.Framework.Enums;
using Lightning.MAUI.Core.Framework.Settings;
using Lightning.MAUI.Core.Framework.Threading;
using Lightning.MAUI.Core.Helpers;
using Lightning.MAUI.Core.Infrastructure;
using Lightning.MAUI.Core.Model;
using Lightning.MAUI.Core.Notifications;
using Lightning.MAUI.Core.Plugins.Analytics.AppInsights;
using Lightning.MAUI.Core.Plugins.Analytics.Sentry;
using Lightning.MAUI.Core.Plugins.Biometric;
using Lightning.MAUI.Core.Plugins.Dialogs;
using Lightning.MAUI.Core.Plugins.Email;
using Lightning.MAUI.Core.Plugins.Hardware;
using Lightning.MAUI.Core.Plugins.Location;
using Lightning.MAUI.Core.Plugins.LocalStorage;
using Lightning.MAUI.Core.Plugins.Map;
using Lightning.MAUI.Core.Plugins.Media;
using Lightning.MAUI.Core.Plugins.PhoneDialer;
using Lightning.MAUI.Core.Plugins.Network;
using Lightning.MAUI.Core.Plugins.Network.Contracts;
using Lightning.MAUI.Core.Plugins.Validation;
using Lightning.MAUI.Core.Repositories;
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Core.Services.Clients;
using Lightning.MAUI.Core.Services.Clients.ActivityLog;
using Lightning.MAUI.Core.Services.Clients.ClaimInspection;
using Lightning.MAUI.Core.Services.Clients.Hover;
using Lightning.MAUI.Core.Services.Clients.Inspection;
using Lightning.MAUI.Core.Services.Clients.TimeNotesExpenses;
using Lightning.MAUI.Core.Services.Contracts;
using Lightning.MAUI.Services.Contracts;
using Lightning.MAUI.Services.Clients;
using Lightning.MAUI.Platforms.Android.Plugins.Location;
using Microsoft.Maui.Controls.Hosting;
using Microsoft.Maui.Controls.Maps;
using MetroLog.MicrosoftExtensions;
using Lightning.MAUI.Core.Synchronizers;
using Lightning.MAUI.Core.Services.Models.ActivityLog;
using Lightning.MAUI.Core.Services.Models.Claims;
using Lightning.MAUI.Core.Services.Models.Hover;
using Lightning.MAUI.Core.Services.Models.Inspection;
using Lightning.MAUI.Core.Services.Models.Media;
using Lightning.MAUI.Core.Services.Models.Reporting;
using Lightning.MAUI.Core.Services.Models.TimeNotesExpenses;
using Lightning.MAUI.Core.Services.Models.Trackings;
using Lightning.MAUI.Core.Services.Models.Users;
using Lightning.MAUI.Core.Shared.Cryptography;
using Lightning.MAUI.Core.ViewModels;
using Lightning.MAUI.Core.ViewModels.ActivityLog;
using Lightning.MAUI.Core.ViewModels.Details;
using Lightning.MAUI.Core.ViewModels.Gallery;
using Lightning.MAUI.Core.ViewModels.Hover;
using Lightning.MAUI.Core.ViewModels.Reports;
using Lightning.MAUI.Core.ViewModels.Security;
using Lightning.MAUI.Core.ViewModels.Toolbox;
using Lightning.MAUI.UI.Pages;
using Lightning.MAUI.UI.Pages.ActivityLog;
using Lightning.MAUI.UI.Pages.Details;
using Lightning.MAUI.UI.Pages.Gallery;
using Lightning.MAUI.UI.Pages.Hover;
using Lightning.MAUI.UI.Pages.Reports;
using Lightning.MAUI.UI.Pages.Security;
using Lightning.MAUI.UI.Pages.Toolbox;

namespace Lightning.MAUI;

/// <summary>
/// Static entry point for app construction. Its two static fields are shared by the setup steps,
/// the Sentry step and the exception helpers, so all of them log through the same logger.
/// </summary>
public static class MauiProgram
{
	#region Fields

	/// <summary>
	/// Captured once so the handler registered in CreateMauiApp is attached to the process-wide
	/// domain that raises UnhandledException.
	/// </summary>
	private static readonly AppDomain _lightningAppDomain = AppDomain.CurrentDomain;

	/// <summary>
	/// File name handed to ConfigurationHelper. Both the assembly configuration and the Sentry
	/// settings are read through that helper.
	/// </summary>
	private const string CONFIGURATION_FILE_NAME = "appSettings.json";

	/// <summary>
	/// Logger used before the DI container exists and, after startup, by the exception helpers. It
	/// comes from the factory built in the static constructor, not from the container.
	/// </summary>
	private static readonly ILogger _appSetupLog;
	/// <summary>
	/// Single helper instance. SetupSentry relies on its state: SentryEnvironment is read only
	/// after LoadSentryOptionsFromConfiguration has reported a value.
	/// </summary>
	private static readonly ConfigurationHelper _configurationHelper;

	#endregion

	#region Constructor

	/// <summary>
	/// Runs once, before the first access to any static member of the class, so both readonly
	/// fields are set before CreateMauiApp or the exception helpers run.
	/// </summary>
	static MauiProgram()
	{
		using ILoggerFactory loggerFactory = LoggerFactory.Create(builder =>
		{
			// Only console and debug providers are added here. The streaming file logger is added
			// later to the app builder's own logging pipeline, not to this setup logger.
			builder
				.AddConsole()   // Output to console
				.AddDebug();    // Output to Debug window in VS/VS Code
		});

		// Category is MauiApp, so setup messages appear under that category in the console and
		// debug output.
		_appSetupLog = loggerFactory.CreateLogger<MauiApp>();
		// Built after the logger because the helper receives it and can report configuration
		// problems through it.
		_configurationHelper = new ConfigurationHelper(_appSetupLog, CONFIGURATION_FILE_NAME);
	}

	#endregion

	#region Application Builder

	/// <summary>
	/// Builds the app once at start (MainApplication on Android calls it): configuration, Sentry,
	/// every registration and the handlers. The API base URL comes from the "Api:BaseUrl" setting
	/// when appSettings.json has it, else from the environment.
	/// </summary>
	public static MauiApp CreateMauiApp()
	{
		// Subscribed before the builder chain runs, so an exception that escapes any later setup
		// step in this method still reaches UnhandledExceptionHandler.
		_lightningAppDomain.UnhandledException += UnhandledExceptionHandler;

		var mauiAppBuilder = MauiApp.CreateBuilder()
			.UseMauiApp<App>()
			.UseMauiCommunityToolkit()
			.UseMauiCommunityToolkitCamera()
			.LoadConfiguration()
			.SetupSentry()
			.RegisterAppServices()
			.RegisterClientPlugins()
			.RegisterPlatformDependentServices()
			.RegisterRepositories()
			.RegisterPages()
			.InitializeHandlers();

		// Log files go under a "logs" subfolder of the app's private data directory, which
		// FileSystem.AppDataDirectory resolves per platform.
		mauiAppBuilder.Logging.AddStreamingFileLogger(options =>
		{
			options.FolderPath = Path.Combine(FileSystem.AppDataDirectory, "logs");
		});
		// Debug lines are written while the app's log level is Detailed (Verbose); otherwise the
		// default minimum, Information, holds.
		var userSettings = new SettingsService();
		// The minimum is lowered to Debug so Debug entries can reach the filter, which then
		// decides. The filter reads userSettings.LogLevel on every log call rather than once, and
		// this SettingsService is created directly here, not taken from the container.
		mauiAppBuilder.Logging.SetMinimumLevel(LogLevel.Debug)
			.AddFilter((_, level) => level >= LogLevel.Information || userSettings.LogLevel is Core.Enums.LogEventLevel.Verbose or Core.Enums.LogEventLevel.Debug);

		// The indexer returns null when no configuration source has the key, which selects the
		// fallback in the factory below.
		var baseUrl = mauiAppBuilder.Configuration["Api:BaseUrl"];
		// Registered as a factory, so it runs on first resolution of INetworkConfig, not at build
		// time. IAppSettings is resolved from the container only when baseUrl is null. The value
		// is then fixed for the app's lifetime because the registration is a singleton.
		mauiAppBuilder.Services.AddSingleton<INetworkConfig>(serviceProvider => new NetworkConfiguration
		{
			BaseUrl = baseUrl ?? serviceProvider.GetRequiredService<IAppSettings>().Environment.ToBaseUrl(),
			PingPath = "ping",
		});

		// Build freezes the service collection, so every registration above must be complete
		// before this call.
		return mauiAppBuilder.Build();
	}

	/// <summary>
	/// Adds the assembly-embedded configuration on top of the builder's existing sources. When the
	/// helper returns null, nothing is merged and later reads of keys such as "Api:BaseUrl" find no
	/// file value.
	/// </summary>
	private static MauiAppBuilder LoadConfiguration(this MauiAppBuilder mauiAppBuilder)
	{
		// Loading is delegated to the helper, which owns the file name given in the static
		// constructor.
		IConfiguration? configuration = _configurationHelper.LoadAssemblyConfiguration();
		if (configuration is not null)
		{
			// Sources added later take precedence, so keys from this file override matching keys
			// already in the builder's configuration.
			mauiAppBuilder.Configuration.AddConfiguration(configuration);
		}

		return mauiAppBuilder;
	}

	/// <summary>
	/// Sentry is wired only when two checks pass: options load from configuration, and the DSN is
	/// an absolute, well-formed URI. In every other case the builder comes back unchanged,
	/// SentrySdk.IsEnabled stays false and RecordSafeException only logs.
	/// </summary>
	private static MauiAppBuilder SetupSentry(this MauiAppBuilder mauiAppBuilder)
	{
		// A null result from LoadSentryOptionsFromConfiguration means no Sentry settings were
		// found, so setup stops here without logging.
		if (!_configurationHelper.LoadSentryOptionsFromConfiguration().HasValue)
			return mauiAppBuilder;

		// The null-forgiving operator assumes that a successful load above has set
		// SentryEnvironment. The value is upper-cased only for the log lines.
		EnvironmentEnum currentEnvironment = _configurationHelper.SentryEnvironment!.Value;
		var environmentName = currentEnvironment.ToStringValue().ToUpper();
		_appSetupLog.LogInformation("@@@ Build Environment = '{0}'", environmentName);

		// The DSN and debug flag are read after the environment is known; the helper is expected
		// to pick them for that environment.
		string sentryDataSourceName = _configurationHelper.GetSentryDataSourceName();
		bool sentryDebugMode = _configurationHelper.GetSentryDebugFlag();

		// The templates in this method use "{0}" and "{1}". Microsoft logging treats these as
		// named placeholders and fills them in argument order, not by index.
		if (!Uri.IsWellFormedUriString(sentryDataSourceName, UriKind.Absolute))
		{
			_appSetupLog.LogError("@@@ Bad Sentry Data Source Name for {0}: {1}", environmentName, sentryDataSourceName);
		}
		else
		{
			_appSetupLog.LogInformation("@@@ Sentry Data Source Name for {0}: '{1}'", environmentName, sentryDataSourceName);

			// Debug mode comes from configuration, so Sentry's own diagnostic output can be
			// switched per environment without a code change.
			mauiAppBuilder.UseSentry(options =>
			{
				options.Dsn = sentryDataSourceName;
				options.Debug = sentryDebugMode;
			});
		}

		// return typed builder
		return mauiAppBuilder;
	}

	/// <summary>
	/// Registers application services as singletons. Each is created on first resolution and shared
	/// for the app's lifetime, so any state it holds persists across pages.
	/// </summary>
	public static MauiAppBuilder RegisterAppServices(this MauiAppBuilder mauiAppBuilder)
	{
		mauiAppBuilder.Services.AddSingleton<IAppInsightsService, AppInsightsService>();
		mauiAppBuilder.Services.AddSingleton<ISentryService, SentryService>();
		mauiAppBuilder.Services.AddSingleton<IDataHasher, DataHasher>();
		mauiAppBuilder.Services.AddSingleton<IMauiThreadDispatcher, MauiThreadDispatcher>();
		mauiAppBuilder.Services.AddSingleton<ILegacyThreadDispatcher, LegacyThreadDispatcher>();
		mauiAppBuilder.Services.AddSingleton<IValidationService, ValidationService>();
		// Registers IHttpClientFactory and its supporting services. NetworkService and other
		// singletons can take the factory instead of creating HttpClient instances themselves.
		mauiAppBuilder.Services.AddHttpClient();
		mauiAppBuilder.Services.AddSingleton<INetworkService, NetworkService>();
		// Fully qualified because the platform also defines a TimeProvider type, which would make
		// the short name ambiguous.
		mauiAppBuilder.Services.AddSingleton<ITimeProvider, Lightning.MAUI.Core.Framework.DataProvider.TimeProvider>();
		mauiAppBuilder.Services.AddSingleton<ISettingsService, SettingsService>();
		mauiAppBuilder.Services.AddSingleton<INavigationService, NavigationService>();
		mauiAppBuilder.Services.AddSingleton<IActivityLogService, ActivityLogService>();
		mauiAppBuilder.Services.AddSingleton<IAppService, AppService>();
		mauiAppBuilder.Services.AddSingleton<IAppSettingsService, AppSettingsService>();
		mauiAppBuilder.Services.AddSingleton<IAuthenticationService, AuthService>();
		mauiAppBuilder.Services.AddSingleton<IBiometricService, BiometricService>();
		mauiAppBuilder.Services.AddSingleton<IClaimFormInputCopyService, ClaimFormInputCopyService>();
		mauiAppBuilder.Services.AddSingleton<IClaimsService, ClaimsService>();
		mauiAppBuilder.Services.AddSingleton<IDeviceService, DeviceService>();
		mauiAppBuilder.Services.AddSingleton<IDocumentationService, DocumentationService>();
		mauiAppBuilder.Services.AddSingleton<IHoverService, HoverService>();
		mauiAppBuilder.Services.AddSingleton<IInputCompletenessCalculatorService, InputCompletenessCalculatorService>();
		mauiAppBuilder.Services.AddSingleton<IInspectionDataManagerService, InspectionDataManagerService>();
		mauiAppBuilder.Services.AddSingleton<IInspectionService, InspectionService>();
		mauiAppBuilder.Services.AddSingleton<IMediaService, MediaService>();
		mauiAppBuilder.Services.AddSingleton<IPermissionService, PermissionService>();
		mauiAppBuilder.Services.AddSingleton<IPhotoCaptureService, PhotoCaptureService>();
		mauiAppBuilder.Services.AddSingleton<ISynchronizationService, SynchronizationService>();
		mauiAppBuilder.Services.AddSingleton<ITneEntryService, TneEntryService>();
		mauiAppBuilder.Services.AddSingleton<ITneEntrySynchronizer, TneEntrySynchronizer>();
		mauiAppBuilder.Services.AddSingleton<IUserService, UserService>();
		mauiAppBuilder.Services.AddSingleton<IWorkCodeService, WorkCodeService>();
		mauiAppBuilder.Services.AddSingleton<IContentInventorySheetService, ContentInventorySheetService>();
		mauiAppBuilder.Services.AddSingleton<IContentInventoryLogService, ContentInventoryLogService>();

		// Model Helpers
		mauiAppBuilder.Services.AddSingleton<Lightning.MAUI.Core.Model.IPhoneDialer, ClaimPhoneDialer>();
		mauiAppBuilder.Services.AddSingleton<IEmailSender, EmailSender>();
		mauiAppBuilder.Services.AddSingleton<IMapNavigator, MapNavigator>();

		// Database Support
		mauiAppBuilder.Services.AddSingleton<IDatabaseWorker, DatabaseWorker>();
		mauiAppBuilder.Services.AddSingleton<IMenuItemFactory, MenuItemFactory>();
		mauiAppBuilder.Services.AddSingleton<IIdProvider, IdProvider>();
		mauiAppBuilder.Services.AddSingleton<IEncryptionKeyProvider, EncryptionKeyProvider>();

		// MAUI Utilities
		mauiAppBuilder.Services.AddSingleton<ICameraService, CameraService>();

		// Adds the IStringLocalizer services used for localized strings.
		mauiAppBuilder.Services.AddLocalization();
		// Singleton, so every caller schedules background work through the same runner instance.
		mauiAppBuilder.Services.AddSingleton<IBackgroundTaskRunner, BackgroundTaskRunner>();

		return mauiAppBuilder;
	}

	/// <summary>
	/// Registers the HTTP service clients and the factories that go with them, all as singletons
	/// that share one instance across the app.
	/// </summary>
	public static MauiAppBuilder RegisterClientPlugins(this MauiAppBuilder mauiAppBuilder)
	{
		// Register Services (used for HTTP communication)
		mauiAppBuilder.Services.AddSingleton<ITrackingServiceClient, TrackingServiceClient>();
		mauiAppBuilder.Services.AddSingleton<INotificationServiceClient, NotificationServiceClient>();
		mauiAppBuilder.Services.AddSingleton<ILaunchedNotificationChecker, LaunchedNotificationChecker>();
		mauiAppBuilder.Services.AddSingleton<IMediaServiceClient, MediaServiceClient>();
		mauiAppBuilder.Services.AddSingleton<IDocumentationServiceClient, DocumentationServiceClient>();
		mauiAppBuilder.Services.AddSingleton<IUserServiceClient, UserServiceClient>();
		mauiAppBuilder.Services.AddSingleton<IDeviceServiceClient, DeviceServiceClient>();
		mauiAppBuilder.Services.AddSingleton<ITestServiceClient, TestServiceClient>();
		mauiAppBuilder.Services.AddSingleton<ILogsServiceClient, LogsServiceClient>();
		mauiAppBuilder.Services.AddSingleton<ITneEntryFactory, TneEntryFactory>();
		mauiAppBuilder.Services.AddSingleton<IQuanoVelServiceClient, QuanoVelServiceClient>();
		mauiAppBuilder.Services.AddSingleton<IAppSettingsClient, AppSettingsClient>();
		mauiAppBuilder.Services.AddSingleton<IHoverJobFactory, HoverJobFactory>();
		mauiAppBuilder.Services.AddSingleton<IHoverServiceClient, HoverServiceClient>();
		mauiAppBuilder.Services.AddSingleton<IActivityLogServiceClient, ActivityLogServiceClient>();
		mauiAppBuilder.Services.AddSingleton<IClaimContentInventorySheetServiceClient, ClaimContentInventorySheetServiceClient>();
		mauiAppBuilder.Services.AddSingleton<IClaimContentInventoryLogsServiceClient, ClaimContentInventoryLogsServiceClient>();

		// Registered with the clients, though it is a configuration object rather than an HTTP
		// client.
		mauiAppBuilder.Services.AddSingleton<IAIConfig, AIConfiguration>();

		return mauiAppBuilder;
	}

	/// <summary>
	/// Registers services backed by device or platform features. All are singletons resolved
	/// through their interfaces.
	/// </summary>
	public static MauiAppBuilder RegisterPlatformDependentServices(this MauiAppBuilder mauiAppBuilder)
	{
		mauiAppBuilder.Services.AddSingleton<IAppLauncherService, AppLauncherService>();
		mauiAppBuilder.Services.AddSingleton<IImageAdjustmentService, ImageAdjustmentService>();
		mauiAppBuilder.Services.AddSingleton<ILocalStorageService, LocalStorageServiceBase>();
		mauiAppBuilder.Services.AddSingleton<IRestService, RestServiceBase>();
		mauiAppBuilder.Services.AddSingleton<IAppSettings, AppSettings>();
		mauiAppBuilder.Services.AddSingleton<IDialogsConfiguration, DialogsConfiguration>();
		mauiAppBuilder.Services.AddSingleton<IDialogService, DialogService>();
		mauiAppBuilder.Services.AddSingleton<IProgressDialog, ProgressDialog>();
		mauiAppBuilder.Services.AddSingleton<IValidationConfig, ValidationConfig>();
		mauiAppBuilder.Services.AddSingleton<IPlatformProvider, PlatformProvider>();
		mauiAppBuilder.Services.AddSingleton<IFingerprintService, FingerprintService>();
		mauiAppBuilder.Services.AddSingleton<INotificationManager, NotificationManager>();
		mauiAppBuilder.Services.AddSingleton<IHardwareService, HardwareService>();
		// Binds the Android location implementation directly. It comes from the Platforms.Android
		// namespace, so this registration depends on the Android target being built.
		mauiAppBuilder.Services.AddSingleton<ILocationService, LocationService_Android>();

		return mauiAppBuilder;
	}

	/// <summary>
	/// Registers one IRepository&lt;T&gt; per stored entity, then synchronizers keyed by entity and
	/// key type, then the service clients they use. Key types differ: WorkCode uses string keys,
	/// and the other entities here use Guid?.
	/// </summary>
	public static MauiAppBuilder RegisterRepositories(this MauiAppBuilder mauiAppBuilder)
	{
		// Core dependencies shared with Services
		mauiAppBuilder.Services.AddSingleton<IIdProvider, IdProvider>();

		// Core repositories
		mauiAppBuilder.Services.AddSingleton<IRepository<ActivityLogData>, ActivityLogRepository>();
		// Each entity has its own closed generic registration. Resolving IRepository<T> for an
		// entity not listed in this method finds no registration.
		mauiAppBuilder.Services.AddSingleton<IRepository<AssetCategory>, AssetCategoryRepository>();
		mauiAppBuilder.Services.AddSingleton<IRepository<ClaimFormInput>, ClaimFormInputRepository>();
		mauiAppBuilder.Services.AddSingleton<IRepository<ClaimInputResult>, ClaimInputResultRepository>();
		mauiAppBuilder.Services.AddSingleton<IRepository<Claim>, ClaimRepository>();
		mauiAppBuilder.Services.AddSingleton<IRepository<ClaimResult>, ClaimResultRepository>();
		mauiAppBuilder.Services.AddSingleton<IRepository<ClaimAssetCategory>, ClaimsAssetCategoryRepository>();
		mauiAppBuilder.Services.AddSingleton<IRepository<FormInputType>, FormInputTypeRepository>();
		mauiAppBuilder.Services.AddSingleton<IRepository<FormOption>, FormOptionRepository>();
		mauiAppBuilder.Services.AddSingleton<IRepository<FormOptionType>, FormOptionTypeRepository>();
		mauiAppBuilder.Services.AddSingleton<IRepository<FormLineOfBusiness>, FormLineOfBusinessRepository>();
		mauiAppBuilder.Services.AddSingleton<IRepository<Lightning.MAUI.Core.Services.Models.Inspection.Form>, FormRepository>();
		mauiAppBuilder.Services.AddSingleton<IRepository<FormText>, FormTextRepository>();
		mauiAppBuilder.Services.AddSingleton<IRepository<FormInput>, FormInputRepository>();
		mauiAppBuilder.Services.AddSingleton<IRepository<HoverJob>, HoverJobRepository>();
		mauiAppBuilder.Services.AddSingleton<IRepository<LineOfBusiness>, LineOfBusinessRepository>();
		mauiAppBuilder.Services.AddSingleton<IRepository<MediaAsset>, MediaRepository>();
		mauiAppBuilder.Services.AddSingleton<IRepository<TneEntry>, TneEntryRepository>();
		mauiAppBuilder.Services.AddSingleton<IRepository<TrackingNote>, TrackingNoteRepository>();
		mauiAppBuilder.Services.AddSingleton<IRepository<Tracking>, TrackingRepository>();
		mauiAppBuilder.Services.AddSingleton<IRepository<TrackingType>, TrackingTypeRepository>();
		mauiAppBuilder.Services.AddSingleton<IRepository<Lightning.MAUI.Core.Services.Models.Users.User>, UserDataRepository>();
		mauiAppBuilder.Services.AddSingleton<IRepository<WorkCode>, WorkCodeRepository>();

		// Client repositories
		mauiAppBuilder.Services.AddSingleton<IRepository<ContentInventorySheetItem>, ContentInventorySheetItemRepository>();
		mauiAppBuilder.Services.AddSingleton<IRepository<ContentInventoryLog>, ContentInventoryLogRepository>();
		mauiAppBuilder.Services.AddSingleton<IRepository<ContentInventoryLogItem>, ContentInventoryLogItemRepository>();

		// Core synchronizers
		mauiAppBuilder.Services.AddSingleton<IReadOnlySynchronizer<WorkCode, string>, ActivityCodeSynchronizer>();
		// Read-only synchronizers only pull data. The Claim result types below use
		// IBulkCrudSynchronizer, with a third type argument of Guid alongside Guid?.
		mauiAppBuilder.Services.AddSingleton<IReadOnlySynchronizer<Claim, Guid?>, ClaimSynchronizer>();
		// Bulk CRUD synchronizers pair with the IBulkCrudClient registrations at the end of this
		// method, which use the same entity and key types.
		mauiAppBuilder.Services.AddSingleton<IBulkCrudSynchronizer<ClaimFormInput, Guid?, Guid>, ClaimFormInputSynchronizer>();
		mauiAppBuilder.Services.AddSingleton<IBulkCrudSynchronizer<ClaimInputResult, Guid?, Guid>, ClaimInputResultSynchronizer>();
		mauiAppBuilder.Services.AddSingleton<IBulkCrudSynchronizer<ClaimResult, Guid?, Guid>, ClaimResultSynchronizer>();
		mauiAppBuilder.Services.AddSingleton<IReadOnlySynchronizer<FormInputType, Guid?>, FormInputTypeSynchronizer>();
		mauiAppBuilder.Services.AddSingleton<IReadOnlySynchronizer<FormLineOfBusiness, Guid?>, FormLineOfBusinessSynchronizer>();
		mauiAppBuilder.Services.AddSingleton<IReadOnlySynchronizer<FormOption, Guid?>, FormOptionSynchronizer>();
		mauiAppBuilder.Services.AddSingleton<IReadOnlySynchronizer<FormOptionType, Guid?>, FormOptionTypeSynchronizer>();
		mauiAppBuilder.Services.AddSingleton<IReadOnlySynchronizer<Lightning.MAUI.Core.Services.Models.Inspection.Form, Guid?>, FormSynchronizer>();
		mauiAppBuilder.Services.AddSingleton<IReadOnlySynchronizer<FormText, Guid?>, FormTextSynchronizer>();
		mauiAppBuilder.Services.AddSingleton<IReadOnlySynchronizer<LineOfBusiness, Guid?>, LineOfBusinessSynchronizer>();
		mauiAppBuilder.Services.AddSingleton<IReadOnlySynchronizer<FormInput, Guid?>, FormInputSynchronizer>();

		// Client synchronizers
		mauiAppBuilder.Services.AddSingleton<ISynchronizerNew<TrackingNote, Guid?>, TrackingNoteSynchronizer>();
		mauiAppBuilder.Services.AddSingleton<ISynchronizerNew<Tracking, Guid?>, TrackingSynchronizer>();
		// SynchronizationService looks the tracking clients up by ICrudNew; both are the one tracking client.
		mauiAppBuilder.Services.AddSingleton<ICrudNew<Tracking, Guid?>>(sp => sp.GetRequiredService<ITrackingServiceClient>());
		mauiAppBuilder.Services.AddSingleton<ICrudNew<TrackingNote, Guid?>>(sp => sp.GetRequiredService<ITrackingServiceClient>());
		mauiAppBuilder.Services.AddSingleton<IContentInventorySheetItemSynchronizer, ContentInventorySheetItemSynchronizer>();

		// Core services
		mauiAppBuilder.Services.AddSingleton<IReadyOnlyClient<Claim, Guid?>, ClaimServiceClient>();
		// WorkCode is keyed by string here, matching the WorkCode synchronizer registered above.
		mauiAppBuilder.Services.AddSingleton<IReadyOnlyClient<WorkCode, string>, ActivityCodeClient>();
		mauiAppBuilder.Services.AddSingleton<IReadyOnlyClient<Lightning.MAUI.Core.Services.Models.Inspection.Form, Guid?>, FormClient>();
		mauiAppBuilder.Services.AddSingleton<IReadyOnlyClient<FormInput, Guid?>, FormInputClient>();
		mauiAppBuilder.Services.AddSingleton<IReadyOnlyClient<FormInputType, Guid?>, FormInputTypeClient>();
		mauiAppBuilder.Services.AddSingleton<IReadyOnlyClient<FormLineOfBusiness, Guid?>, FormLineOfBusinessClient>();
		mauiAppBuilder.Services.AddSingleton<IReadyOnlyClient<FormOption, Guid?>, FormOptionClient>();
		mauiAppBuilder.Services.AddSingleton<IReadyOnlyClient<FormOptionType, Guid?>, FormOptionTypeClient>();
		mauiAppBuilder.Services.AddSingleton<IReadyOnlyClient<FormRule, Guid?>, FormRuleClient>();
		mauiAppBuilder.Services.AddSingleton<IReadyOnlyClient<FormText, Guid?>, FormTextClient>();
		mauiAppBuilder.Services.AddSingleton<IReadyOnlyClient<LineOfBusiness, Guid?>, LineOfBusinessClient>();
		// Bulk clients for the three Claim result types, resolved by the bulk synchronizers
		// registered above with the same type arguments.
		mauiAppBuilder.Services.AddSingleton<IBulkCrudClient<ClaimResult, Guid?, Guid>, ClaimResultClient>();
		mauiAppBuilder.Services.AddSingleton<IBulkCrudClient<ClaimFormInput, Guid?, Guid>, ClaimFormInputClient>();
		mauiAppBuilder.Services.AddSingleton<IBulkCrudClient<ClaimInputResult, Guid?, Guid>, ClaimInputResultClient>();
		return mauiAppBuilder;
	}

	/// <summary>
	/// Registers each page with its view model as transient, so every resolution during navigation
	/// builds a fresh page and a fresh view model, while the singletons they depend on stay shared.
	/// </summary>
	public static MauiAppBuilder RegisterPages(this MauiAppBuilder mauiAppBuilder)
	{
		// Core Pages
		mauiAppBuilder.Services.AddTransient<SplashPageViewModel>();
		// Fully qualified to select the UI page type in Lightning.MAUI.UI.Pages over any other
		// type named SplashPage in the imported namespaces.
		mauiAppBuilder.Services.AddTransient<Lightning.MAUI.UI.Pages.SplashPage>();

		mauiAppBuilder.Services.AddTransient<MapViewModel>();
		mauiAppBuilder.Services.AddTransient<MapPage>();

		mauiAppBuilder.Services.AddTransient<LogsViewModel>();
		mauiAppBuilder.Services.AddTransient<LogsPage>();

		mauiAppBuilder.Services.AddTransient<CaptureTimeNotesExpenseViewModel>();
		mauiAppBuilder.Services.AddTransient<CaptureTimeNotesExpensePage>();

		mauiAppBuilder.Services.AddTransient<TneViewViewModel>();
		mauiAppBuilder.Services.AddTransient<TneViewPage>();

		mauiAppBuilder.Services.AddTransient<ActivityLogPageViewModel>();
		mauiAppBuilder.Services.AddTransient<ActivityLogPage>();

		mauiAppBuilder.Services.AddTransient<SubmissionLogPageViewModel>();
		mauiAppBuilder.Services.AddTransient<SubmissionLogPage>();

		mauiAppBuilder.Services.AddTransient<ClaimDetailsPageViewModel>();
		mauiAppBuilder.Services.AddTransient<ClaimDetailsPage>();

		mauiAppBuilder.Services.AddTransient<InsurerDetailsPageViewModel>();
		mauiAppBuilder.Services.AddTransient<InsurerDetailsPage>();

		mauiAppBuilder.Services.AddTransient<PolicyDetailsPageViewModel>();
		mauiAppBuilder.Services.AddTransient<PolicyDetailsPage>();

		mauiAppBuilder.Services.AddTransient<ClaimGalleryPageViewModel>();
		mauiAppBuilder.Services.AddTransient<ClaimGalleryPage>();

		mauiAppBuilder.Services.AddTransient<ImageDetailsPageViewModel>();
		mauiAppBuilder.Services.AddTransient<ImageDetailsPage>();

		mauiAppBuilder.Services.AddTransient<PhotoCapturePageViewModel>();
		mauiAppBuilder.Services.AddTransient<PhotoCapturePage>();

		mauiAppBuilder.Services.AddTransient<AreaPageViewModel>();
		mauiAppBuilder.Services.AddTransient<AreaPage>();

		mauiAppBuilder.Services.AddTransient<ContentsReportPageViewModel>();
		mauiAppBuilder.Services.AddTransient<ContentsReportPage>();

		mauiAppBuilder.Services.AddTransient<DateTimePageViewModel>();
		mauiAppBuilder.Services.AddTransient<DateTimePage>();

		mauiAppBuilder.Services.AddTransient<DimensionPageViewModel>();
		mauiAppBuilder.Services.AddTransient<DimensionPage>();

		mauiAppBuilder.Services.AddTransient<FieldReportPageViewModel>();
		mauiAppBuilder.Services.AddTransient<FieldReportPage>();

		mauiAppBuilder.Services.AddTransient<HoverPageViewModel>();
		mauiAppBuilder.Services.AddTransient<HoverPage>();

		mauiAppBuilder.Services.AddTransient<HoverExteriorPageViewModel>();
		mauiAppBuilder.Services.AddTransient<HoverExteriorPage>();

		mauiAppBuilder.Services.AddTransient<LengthPageViewModel>();
		mauiAppBuilder.Services.AddTransient<LengthPage>();

		mauiAppBuilder.Services.AddTransient<MandatorySelectAddPageViewModel>();
		mauiAppBuilder.Services.AddTransient<MandatorySelectAddPage>();

		mauiAppBuilder.Services.AddTransient<MandatorySelectPageViewModel>();
		mauiAppBuilder.Services.AddTransient<MandatorySelectPage>();

		mauiAppBuilder.Services.AddTransient<MultiSelectAddPageViewModel>();
		mauiAppBuilder.Services.AddTransient<MultiSelectAddPage>();

		mauiAppBuilder.Services.AddTransient<MultiSelectPageViewModel>();
		mauiAppBuilder.Services.AddTransient<MultiSelectPage>();

		mauiAppBuilder.Services.AddTransient<RejectionDetailsPageViewModel>();
		mauiAppBuilder.Services.AddTransient<RejectionDetailsPage>();

		mauiAppBuilder.Services.AddTransient<SingleSelectPageViewModel>();
		mauiAppBuilder.Services.AddTransient<SingleSelectPage>();

		mauiAppBuilder.Services.AddTransient<TextPageViewModel>();
		mauiAppBuilder.Services.AddTransient<TextPage>();

		mauiAppBuilder.Services.AddTransient<ContentInventorySheetPageViewModel>();
		mauiAppBuilder.Services.AddTransient<ContentInventorySheetPage>();

		mauiAppBuilder.Services.AddTransient<ContentInventoryLogPageViewModel>();
		mauiAppBuilder.Services.AddTransient<ContentInventoryLogPage>();

		mauiAppBuilder.Services.AddTransient<AccountPageViewModel>();
		mauiAppBuilder.Services.AddTransient<AccountPage>();

		mauiAppBuilder.Services.AddTransient<AuthCodePageViewModel>();
		mauiAppBuilder.Services.AddTransient<AuthCodePage>();

		mauiAppBuilder.Services.AddTransient<ForgotPasswordPageViewModel>();
		mauiAppBuilder.Services.AddTransient<ForgotPasswordPage>();

		mauiAppBuilder.Services.AddTransient<LoginPageViewModel>();
		mauiAppBuilder.Services.AddTransient<LoginPage>();

		mauiAppBuilder.Services.AddTransient<TermsAndConditionsPageViewModel>();
		mauiAppBuilder.Services.AddTransient<TermsAndConditionsPage>();

		mauiAppBuilder.Services.AddTransient<UpdatePasswordPageViewModel>();
		mauiAppBuilder.Services.AddTransient<UpdatePasswordPage>();

		mauiAppBuilder.Services.AddTransient<ToolboxPageViewModel>();
		mauiAppBuilder.Services.AddTransient<ToolboxPage>();

		return mauiAppBuilder;
	}

	#endregion

	#region Event Helpers

	/// <summary>
	/// Entry point for handled exceptions that should still be reported. When callers omit the last
	/// two arguments, the compiler fills in the caller's source file path and member name.
	/// </summary>
	public static void RecordSafeExceptionWithLocation(
		string message,
		Exception exception,
		[CallerFilePath] string filePath = "",
		[CallerMemberName] string methodName = "")
	{
		// AddCallerDetailsToMessage builds the final text from the message and the caller details,
		// and that text is then logged and reported.
		var locationMessage = message.AddCallerDetailsToMessage(filePath, methodName);
		RecordSafeException(locationMessage, exception);
	}

	/// <summary>
	/// Logs at Critical level through the setup logger and, if Sentry is enabled, sends the
	/// exception there. The exception is not rethrown, so the caller continues.
	/// </summary>
	public static void RecordSafeException(string locationMessage, Exception exception)
	{
		// locationMessage is passed as the message template, so any braces in it are read as
		// placeholders rather than literal text.
		_appSetupLog.LogCritical(exception, locationMessage);
		// SentrySdk.IsEnabled is false when SetupSentry skipped UseSentry, so in that case the
		// exception is only logged.
		if (SentrySdk.IsEnabled)
		{
			SentrySdk.CaptureException(exception);
		}
	}

	/// <summary>
	/// Runs for every exception that escapes to the AppDomain. The handler can only record the
	/// exception; it cannot stop the process from ending when IsTerminating is true.
	/// </summary>
	private static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args)
	{
		// ExceptionObject is typed as object and may not be an Exception, in which case the cast
		// yields null.
		var exception = args.ExceptionObject as Exception;
		// IsTerminating is written into the message, so logs and reports show whether the process
		// was about to end.
		var message = "@@@ UNHANDLED EXCEPTION - IsTerminating " + args.IsTerminating;

		// Only a real Exception can go to Sentry, so that case takes the full reporting path.
		if (exception != null)
		{
			RecordSafeException(message, exception);
		}
		else
		{
			// With no Exception instance, the event is only logged and is not sent to Sentry.
			_appSetupLog.LogCritical(message);
		}
	}

	#endregion
}
