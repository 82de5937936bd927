/*
 * Extends MauiAppBuilder with Android-specific handler setup during startup. Appended mapper
 * entries clear the native background tint on pickers, entries and editors, and Map controls get a
 * custom handler. The same builder is returned so the call can be chained.
 */
using Microsoft.Maui.Handlers;
using Android.Content.Res;
using Android.Graphics;
using Android.Views;

namespace Lightning.MAUI;

public static class HandlersExtensions
{
    public static MauiAppBuilder InitializeHandlers(this MauiAppBuilder builder)
    {
        SearchBarHandler.Mapper.AppendToMapping("SearchBarHandler", (handler, view) =>
        {
		});

		DatePickerHandler.Mapper.AppendToMapping("DatePickerHandler", (handler, view) =>
		{
		});

		TimePickerHandler.Mapper.AppendToMapping("TimePickerHandler", (handler, view) =>
		{
		});

		PickerHandler.Mapper.AppendToMapping("PickerHandler", (handler, view) =>
        {
            ((Android.Views.View)handler.PlatformView).BackgroundTintList = ColorStateList.ValueOf(Android.Graphics.Color.Transparent);
        });

        EntryHandler.Mapper.AppendToMapping("EntryHandler", (handler, view) =>
        {
            ((Android.Views.View)handler.PlatformView).BackgroundTintList = ColorStateList.ValueOf(Android.Graphics.Color.Transparent);
        });

        EditorHandler.Mapper.AppendToMapping("EntryHandler", (handler, view) =>
        {
            ((Android.Views.View)handler.PlatformView).BackgroundTintList = ColorStateList.ValueOf(Android.Graphics.Color.Transparent);
        });

        builder.ConfigureMauiHandlers(handlers =>
        {
            // Maps each Map control to CustomMapHandler in place of the default map handler.
            handlers.AddHandler<Microsoft.Maui.Controls.Maps.Map, UI.Handlers.CustomMapHandler.CustomMapHandler>();
        });

        return builder;
    }
}
