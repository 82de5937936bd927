/*
 * Lets a MAUI Command also be used as ICommandExt; every constructor passes straight through to
 * the matching Command constructor.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Maui.Controls;

namespace Lightning.MAUI.Core.Infrastructure;

public sealed class CommandExt : Command, ICommandExt
{
	/// <inheritdoc />
	public CommandExt(Action<object> execute) : base(execute)
	{
	}

	/// <inheritdoc />
	public CommandExt(Action execute) : base(execute)
	{
	}

	/// <inheritdoc />
	public CommandExt(Action<object> execute, [AllowNull] Func<object, bool> canExecute) : base(execute, canExecute)
	{
	}

	/// <inheritdoc />
	public CommandExt(Action execute, [AllowNull] Func<bool> canExecute) : base(execute, canExecute)
	{
	}

	/// <summary>
	/// This is an explicit implementation, so a caller holding only ICommandExt can still make
	/// bound controls re-query CanExecute.
	/// </summary>
	void ICommandExt.ChangeCanExecute()
	{
		ChangeCanExecute();
	}
}
