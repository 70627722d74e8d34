namespace OpenPop.Pop3
{
	/// <summary>
	/// Indicator of different modes of the POP3 server. More info about the modes:
	/// http://www.ietf.org/rfc/rfc1939.txt
	/// </summary>
	internal enum ConnectionState
	{
		/// <summary>
		/// No connection has officially been established
		/// </summary>
		Disconnected,

		/// <summary>
		/// Authorization is needed before POP3 server enters <see cref="Transaction"/> mode
		/// </summary>
		Authorization,

		/// <summary>
		/// Commands for viewing/deleting messages are available
		/// </summary>
		Transaction
	}
}
