/*
 * Packs bytes into one named zip entry in memory and inflates them back by that name. Each call
 * builds and unlocks a fresh zip object with the shared unlock code, so no state passes between
 * calls.
 */
namespace EZCompressEncryptFilter
{
	using System.IO;

	public class ZipWrapper
	{
		public static string ProductKey = "YOUR-CHILKAT-UNLOCK-CODE";
		
		/// <summary>
		/// Compress input bytes.
		/// </summary>
		public static byte[] Compress(byte[] bytesToCompress, string entryName)
		{
			byte[] reply;

			Chilkat.Zip zip = new Chilkat.Zip();
			zip.UnlockComponent(ZipWrapper.ProductKey);

			// Both filters pass the same entry name here and to DeCompress, which looks the entry
			// up by it.
			Chilkat.ZipEntry entry = zip.AppendNew(entryName);
			entry.AppendData(bytesToCompress);

			reply = zip.WriteToMemory();

			return reply;
		}

		/// <summary>
		/// Decompress input bytes
		/// </summary>
		public static byte[] DeCompress(System.IO.MemoryStream inStream, string entryName) 
		{
			byte[] reply;

			Chilkat.Zip zip = new Chilkat.Zip();
			zip.UnlockComponent(ZipWrapper.ProductKey);

			// This overload copies the stream's whole contents, whatever its position.
			zip.OpenFromMemory(inStream.ToArray());

			Chilkat.ZipEntry entry = zip.GetEntryByName(entryName);

			reply = entry.Inflate();

			return reply;
		}

		/// <summary>
		/// Decompress input bytes
		/// </summary>
		public static byte[] DeCompress(byte[] inData, string entryName) 
		{
			byte[] reply;

			Chilkat.Zip zip = new Chilkat.Zip();
			zip.UnlockComponent(ZipWrapper.ProductKey);

			zip.OpenFromMemory(inData);

			Chilkat.ZipEntry entry = zip.GetEntryByName(entryName);

			reply = entry.Inflate();

			return reply;
		}

	}
}
