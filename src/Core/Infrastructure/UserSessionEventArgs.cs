/*
 * Event data for a user session change: the session plus five flags, all readonly and set once by
 * the constructor.
 */
using System;
using Lightning.MAUI.Core.Model;

namespace Lightning.MAUI.Core.Infrastructure;

public sealed class UserSessionEventArgs : EventArgs
{
	public readonly bool Authenticated;
	public readonly bool Connected;
	public readonly bool Deleted;
	public readonly bool ForceLogout;
	public readonly bool FromLogin;
	public readonly UserSession UserSession;

	/// <summary>
	/// The argument order is connected, authenticated, fromLogin, forceLogout, deleted. Since all
	/// are bool, a swapped pair still compiles.
	/// </summary>
	public UserSessionEventArgs(UserSession userSession, bool connected, bool authenticated, bool fromLogin,
		bool forceLogout, bool deleted)
	{
		Authenticated = authenticated;
		Connected = connected;
		Deleted = deleted;
		ForceLogout = forceLogout;
		FromLogin = fromLogin;
		UserSession = userSession;
	}

	public override string ToString()
	{
		// FromLogin is not part of this text. The session part comes from UserSession.ToString.
		return $"{UserSession}|{Connected}|{Authenticated}|{ForceLogout}|{Deleted}";
	}
}
