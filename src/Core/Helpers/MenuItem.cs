/*
 * Menu entry whose enabled state, and so its icon name, comes from one of two sources picked by
 * the constructor. An Action-based item wraps the action in a CommandExt whose CanExecute reads a
 * settable flag. An item built on an existing ICommandExt mirrors that command's CanExecute and
 * relays its CanExecuteChanged as property-change notices. Dispose removes that relay.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Lightning.MAUI.Core.Infrastructure;
using System;
using System.Runtime.CompilerServices;

namespace Lightning.MAUI.Core.Helpers
{
	public sealed class MenuItem : ObservableObject, IDisposable
	{
		private const string INACTIVE_ICON_SUFFIX = "Inactive";
		private readonly bool _allowIsEnabledChange;
		private bool _disposed;
		private bool _isEnabled;

		private MenuItem(string iconName)
		{
			IconName = iconName;
		}

		public MenuItem(string iconName, Action command) : this(iconName)
		{
			Command = new CommandExt(command ?? throw new ArgumentNullException(nameof(command)), CanExecute);
			_allowIsEnabledChange = true;
		}

		public MenuItem(string iconName, ICommandExt command) : this(iconName)
		{
			Command = command ?? throw new ArgumentNullException(nameof(command));
			_allowIsEnabledChange = false;
			Command.CanExecuteChanged += Command_OnCanExecuteChanged;
		}

		public string Text
		{
			get; set;
		}
		public int SortOrder
		{
			get; set;
		}
		public string IconName
		{
			get;
		}

		public string IconImageSource
		{
			get
			{
				// A disabled item gets the suffix appended, so "home" becomes "homeInactive".
				return IsEnabled ? IconName : (IconName + INACTIVE_ICON_SUFFIX);
			}
		}

		public bool IsEnabled
		{
			get => CanExecute();
			set
			{
				// Only Action-based items accept writes, because a wrapped command decides its own
				// enabled state; _isEnabled starts false, so those items start disabled.
				if (!_allowIsEnabledChange)
				{
					throw new ArgumentException("Unable to change IsEnabled for this type of menu item");
				}

				_isEnabled = value;

				OnPropertyChanged(nameof(IsEnabled));
				OnPropertyChanged(nameof(IconImageSource));

				// Lets the command re-query CanExecute, which here reads the flag just set.
				Command.ChangeCanExecute();
			}
		}

		public ICommandExt Command { get; }

		public void Dispose()
		{
			Dispose(true);
		}

		private void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					Command.CanExecuteChanged -= Command_OnCanExecuteChanged;
				}
			}
			_disposed = true;
		}

		private bool CanExecute()
		{
			return _allowIsEnabledChange ? _isEnabled : Command.CanExecute(null);
		}

		private void Command_OnCanExecuteChanged(object sender, EventArgs e)
		{
			OnPropertyChanged(nameof(IsEnabled));
			OnPropertyChanged(nameof(IconImageSource));
		}
	}
}
