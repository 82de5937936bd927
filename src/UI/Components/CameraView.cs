/*
 * Acts as a cross-platform camera control that carries its settings as bindable properties and its
 * actions as events. Callers drive the camera through the On... methods, and each one raises the
 * matching event with this view as sender, so the camera work happens in whatever has subscribed.
 * A captured image travels the other way: OnPictureTaken hands the bytes to PictureTakenCommand
 * instead of raising an event. No call order is enforced here, and each method does nothing when
 * nothing is attached.
 */
using Microsoft.Maui.Controls;
using System;
using System.Windows.Input;
namespace Lightning.MAUI.UI.Components
{
    public sealed class CameraView : View
    {
        /// <summary>
        /// This flag and the next two default to true and bind one way, from the source into the
        /// view.
        /// </summary>
        public static readonly BindableProperty IsRapidModeProperty = BindableProperty.Create(
            nameof(IsRapidMode),
            typeof(bool),
            typeof(CameraView),
            defaultValue: true,
            BindingMode.OneWay
        );

        public static readonly BindableProperty IsFlashProperty = BindableProperty.Create(
            nameof(IsFlash),
            typeof(bool),
            typeof(CameraView),
            defaultValue: true,
            BindingMode.OneWay
        );

        public static readonly BindableProperty IsRearInitializeProperty = BindableProperty.Create(
            nameof(IsRearInitialize),
            typeof(bool),
            typeof(CameraView),
            defaultValue: true,
            BindingMode.OneWay
        );

        /// <summary>
        /// A counter that starts at 0. Bindable properties raise a change notification only when
        /// the value actually changes, so setting the same number again goes unnoticed.
        /// </summary>
        public static readonly BindableProperty RequestRedrawCountProperty = BindableProperty.Create(
            nameof(RequestRedrawCount),
            typeof(long),
            typeof(CameraView),
            defaultValue: 0L,
            BindingMode.OneWay
        );

        /// <summary>
        /// Unlike the other flags, this one defaults to false; it also binds one way.
        /// </summary>
        public static readonly BindableProperty IsCameraReadyProperty = BindableProperty.Create(
            nameof(IsCameraReady),
            typeof(bool),
            typeof(CameraView),
            defaultValue: false,
            BindingMode.OneWay
        );

        /// <summary>
        /// This is the only property here that binds two way by default, so a command set on the
        /// view can also flow back to the source.
        /// </summary>
        public static readonly BindableProperty PictureTakenCommandProperty = BindableProperty.Create(
            propertyName:nameof(PictureTakenCommand),
            returnType:typeof(ICommand),
            declaringType: typeof(CameraView),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay
        );

        /// <summary>
        /// OnPreviewAvailable raises this event with null as its arguments, so handlers receive no
        /// PictureTakenEventArgs and cannot read e.Image.
        /// </summary>
        public event EventHandler<PictureTakenEventArgs> PreviewAvailable;

        public event EventHandler SwitchCameraSide;

        public event EventHandler TakePicture;

        public event EventHandler RefreshCamera;

        public event EventHandler SuspendCamera;

        public event EventHandler DisposeCamera;

        public bool IsRapidMode
        {
            get => (bool)GetValue(IsRapidModeProperty);
            set => SetValue(IsRapidModeProperty, value);
        }

        public bool IsFlash
        {
            get => (bool)GetValue(IsFlashProperty);
            set => SetValue(IsFlashProperty, value);
        }

        public bool IsRearInitialize
        {
            get => (bool)GetValue(IsRearInitializeProperty);
            set => SetValue(IsRearInitializeProperty, value);
        }
        public long RequestRedrawCount
        {
            get => (long)GetValue(RequestRedrawCountProperty);
            set => SetValue(RequestRedrawCountProperty, value);
        }
        public bool IsCameraReady
        {
            get => (bool)GetValue(IsCameraReadyProperty);
            set => SetValue(IsCameraReadyProperty, value);
        }

        public ICommand PictureTakenCommand
        {
            get => (ICommand)GetValue(PictureTakenCommandProperty);
            set => SetValue(PictureTakenCommandProperty, value);
        }

        /// <summary>
        /// Passes the raw image bytes as the command parameter. If no command is bound, the image
        /// is dropped.
        /// </summary>
        public void OnPictureTaken(byte[] image)
        {
            PictureTakenCommand?.Execute(image);
        }

        public void OnPreviewAvailable()
        {
            PreviewAvailable?.Invoke(this, null);
        }

        public void OnSwitchCameraSide()
        {
            SwitchCameraSide?.Invoke(this, new EventArgs());
        }

        public void OnTakePicture()
        {
            TakePicture?.Invoke(this, new EventArgs());
        }

        public void OnRefreshCamera()
        {
            RefreshCamera?.Invoke(this, new EventArgs());
        }

        public void OnSuspendCamera()
        {
            SuspendCamera?.Invoke(this, new EventArgs());
        }
        public void OnDisposeCamera()
        {
            DisposeCamera?.Invoke(this, new EventArgs());
        }

    }

    /// <summary>
    /// Wraps captured image bytes for event handlers. The array is stored as given, not copied.
    /// </summary>
    public class PictureTakenEventArgs : EventArgs
    {
        public PictureTakenEventArgs(byte[] image)
        {
            this.Image = image;
        }

        public byte[] Image { get; }
    }
}
