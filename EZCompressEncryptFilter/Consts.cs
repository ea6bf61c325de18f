/*
 * Holds the header tag and flag attribute names the filters share.
 */
namespace EZCompressEncryptFilter
{
	internal class Consts
	{
		public static string HeaderTag="CompressEncrypt";
		public static string IsEncryptedFlag="IsEncrypted";
		public static string IsZippedFlag="IsZipped";
	}
}
