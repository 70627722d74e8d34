namespace OpenPop.Pop3
{
	/// <summary>
	/// Indicator of different kinds of authentication method to use
	/// </summary>
	public enum AuthenticationMethod
	{
		/// <summary>
		/// Authenticate by using the USER and PASS commands
		/// </summary>
		UsernameAndPassword,

		/// <summary>
		/// Authenticate by using an encrypted timestamp as greeted by the POP3 Server
		/// </summary>
		Apop,

		/// <summary>
		/// Authenticate automatically by using the strongest method available
		/// </summary>
		Auto,

		/// <summary>
		/// Authenticate by using the CRAM-MD5 method.
		/// </summary>
		CramMd5
	}
}
