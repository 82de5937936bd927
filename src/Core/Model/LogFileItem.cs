/*
 * Bindable log file entry with selection, name, path and date, each raising a change notice
 * through RaisePropertyChanged from NotifyItemBase; Selected starts true.
 */
using System;

namespace Lightning.MAUI.Core.Model
{
	public sealed class LogFileItem : NotifyItemBase
	{
		public bool Selected
		{
			get
			{
				return _Selected;
			}
			set
			{

				var raiseEvent = (_Selected == value) ? false : true;
				_Selected = value;

				if (raiseEvent)
				{
					RaisePropertyChanged(nameof(Selected));
				}

			}

		}


		public string Name
		{
			get
			{
				return _Name;
			}
			set
			{

				// Raises only when both the old and new names are non-empty and differ. Going from
				// the initial empty string to "app.log" raises nothing, and neither does clearing
				// it; Path follows the same rule.
				var raiseEvent = (String.IsNullOrEmpty(value) || String.IsNullOrEmpty(_Name) || _Name.Equals(value)) ? false : true;

				_Name = value;

				if (raiseEvent)
				{
					RaisePropertyChanged(nameof(Name));
				}

			}
		}


		public string Path
		{
			get
			{
				return _Path;
			}
			set
			{

				var raiseEvent = (String.IsNullOrEmpty(value) || String.IsNullOrEmpty(_Path) || _Path.Equals(value)) ? false : true;

				_Path = value;

				if (raiseEvent)
				{
					RaisePropertyChanged(nameof(Path));
				}

			}
		}


		public DateTime Date
		{
			get
			{
				return _Date;
			}
			set
			{

				var raiseEvent = (_Date == value) ? false : true;


				_Date = value;

				if (raiseEvent)
				{
					RaisePropertyChanged("Date");
				}

			}
		}


		private string _Name = string.Empty;
		private string _Path = string.Empty;
		private bool _Selected = true;
		private DateTime _Date;




	}
}
