/*
 * Shortens a string to its first len - 1 encoded bytes when it is longer, so a len of 256 keeps at
 * most 255 bytes.
 */
using System.Text;

namespace Evvivo.Vr24Importer
{
	public static class ExtensionMethod
	{
		public static string CutLeftString(this string str, int len, Encoding encoding)
		{
			if (encoding.GetByteCount(str) <= len - 1)
			{
				return str;
			}
			return encoding.GetString(encoding.GetBytes(str), 0, len - 1);
		}
	}
}
