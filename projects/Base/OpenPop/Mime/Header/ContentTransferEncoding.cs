using System.Text;

namespace OpenPop.Mime.Header
{
	/// <summary>
	/// Indicator of the Content-Transfer-Encoding header field. It indicates the sort of encoding that was performed
	/// on the body before sending/saving it in the mail file.
	/// </summary>
	public enum ContentTransferEncoding
	{
		/// <summary>
		/// Specified that the body of the mail is written using 7bit. In other words, nothing is encoding at all.
		/// </summary>
		SevenBit,

		/// <summary>
		/// Specified that the body of the mail is written using 8bit. In other words, nothing is encoding at all.
		/// </summary>
		EightBit,

		/// <summary>
		/// Specified that the body of the mail is encoded using quoted-printable encoding.
		/// </summary>
		QuotedPrintable,

		/// <summary>
		/// Specified that the body of the mail is encoded using base64 encoding.
		/// </summary>
		Base64,

		/// <summary>
		/// Specified that the body is in raw binary. This is slightly like <see cref="SevenBit"/> or <see cref="EightBit"/>
		/// but binary in general does not have the same restrictions as those.
		/// </summary>
		Binary
	}
}
