/*
 * Extends a map pin with a claim number, a progress state and the claim itself, and turns a tap on
 * the marker into a call to PinClickedCommand. The constructor subscribes to MarkerClicked and the
 * finalizer unsubscribes.
 */
using Lightning.MAUI.Core.Model;
using Lightning.MAUI.Core.Services.Models.Claims;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Maps;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace Lightning.MAUI.UI.Components
{
    public sealed class ClaimPin : Pin
    {
        public static readonly BindableProperty ClaimNumberProperty = BindableProperty.Create(
            nameof(ClaimNumber),
            typeof(int),
            typeof(ClaimPin),
            defaultValue: 0,
            BindingMode.OneWay);

        public int ClaimNumber
        {
            get => (int)GetValue(ClaimNumberProperty);
            set => SetValue(ClaimNumberProperty, value);
        }

        /// <summary>
        /// Defaults to ClaimProgress.Unknown until a binding supplies a value.
        /// </summary>
        public static readonly BindableProperty ClaimProgressProperty = BindableProperty.Create(
            nameof(ClaimProgress),
            typeof(ClaimProgress),
            typeof(ClaimPin),
            defaultValue: ClaimProgress.Unknown,
            BindingMode.OneWay);

        public ClaimProgress ClaimProgress
        {
            get => (ClaimProgress)GetValue(ClaimProgressProperty);
            set => SetValue(ClaimProgressProperty, value);
        }

        public Claim Claim { get; set; }

        public Command PinClickedCommand { get; set; }

        public ClaimPin()
        {
            MarkerClicked += ExecutePinClickedCommand;
        }

        ~ClaimPin()
        {
            MarkerClicked -= ExecutePinClickedCommand;
        }

        /// <summary>
        /// Ignores the sender and the event data and executes the command with a null parameter.
        /// PinClickedCommand has to be assigned before the first marker click.
        /// </summary>
        void ExecutePinClickedCommand(object sender, PinClickedEventArgs e)
        {
            PinClickedCommand.Execute(null);
        }
    }
}
