namespace BranoMex.Olympia
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// The sessions that one remoting server (a client of Olympia) listens to actively.
	/// </summary>
	public class ServerRegistrationInfo
	{
		public List<Guid> ActiveClients { get; } = new List<Guid>();
	}
}
