namespace OpenPop.Common.Logging
{
	/// <summary>
	/// Interface resembling a simple logger with some common functionality that the OpenPop library uses.
	/// This logger could possibly log into a database, log to a file or even an email.
	/// </summary>
	public interface ILog
	{
        /// <summary>
        /// Must not throw, since callers log while already handling errors.
        /// </summary>
        void LogError(string message);
		void LogDebug(string message);
    }
}
