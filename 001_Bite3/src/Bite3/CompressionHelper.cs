/*
 * Stores strings and byte arrays in files as deflate-compressed data through SharpZipLib and reads
 * them back. The text pair maps each char to one byte and back, so text survives the round trip
 * only when every char is at most 255. The byte pair copies data unchanged. Both readers pull the
 * inflated data into a MemoryStream in 1000-byte chunks.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Zip.Compression;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace Bite3
{
	public class CompressionHelper
	{
		public static void WriteCompressedFile(string pstrText, string pstrFileName)
		{
			Stream objStream = new FileStream(pstrFileName, FileMode.Create);
			DeflaterOutputStream deflateOut = new DeflaterOutputStream(objStream, new Deflater(Deflater.DEFAULT_COMPRESSION));

			// Each char becomes one byte: "Hi" gives 72, 105. A char above 255 makes
			// Convert.ToByte throw OverflowException.
			char[] chrArray = pstrText.ToCharArray();
			byte[] bytData = new byte[chrArray.Length];
			for (int i = 0; i < bytData.Length; i++)
			{
				bytData[i] = System.Convert.ToByte(chrArray[i]);
			}
			deflateOut.Write(bytData, 0, bytData.Length);

			// Finish writes out the remaining compressed data and the stream trailer, which the
			// inflater needs to read the file to its end.
			deflateOut.Finish();
			deflateOut.Flush();
			objStream.Close();
		}

		public static string GetUncompressedFile(string pstrFileName)
		{
			try
			{
				MemoryStream objMemoryStream = new MemoryStream();
				Stream objZipStream = new FileStream(pstrFileName, FileMode.Open);

				objZipStream = new InflaterInputStream(objZipStream);

				byte[] arrTemp = new byte[1000];
				int bytesRead = objZipStream.Read(arrTemp, 0, 1000);
				while (bytesRead > 0)
				{
					objMemoryStream.Write(arrTemp, 0, bytesRead);
					bytesRead = objZipStream.Read(arrTemp, 0, 1000);
				}
				objZipStream.Close();
				// A file that inflates to nothing yields "". So does any exception, after it is
				// logged.
				if(objMemoryStream.Length <= 0)
				{
					return "";
				}

				objMemoryStream.Position = 0;

				char[] chrRet = new char[objMemoryStream.Length];
				for (int i = 0; i < chrRet.Length; i++)
				{
					// ReadByte returns 0 to 255 here, so each char is U+0000 to U+00FF, the
					// inverse of the byte mapping in WriteCompressedFile.
					chrRet[i] = System.Convert.ToChar(objMemoryStream.ReadByte());
				}

				return new string(chrRet);
			}
			catch (Exception e)
			{
				utility.LogError("clsCompression.GetUncompressedFile", e.Message);
				return "";
			}
		}

		public static void WriteCompressedBytes(byte[] parrBytes, string pstrFileName)
		{
			// A null array returns before the file is opened, so an existing file keeps its
			// content; otherwise FileMode.Create truncates it.
			if(parrBytes == null)
			{
				return;
			}
			Stream objStream = new FileStream(pstrFileName , FileMode.Create);
			DeflaterOutputStream deflateOut = new DeflaterOutputStream(objStream, new Deflater(Deflater.DEFAULT_COMPRESSION));

			deflateOut.Write(parrBytes, 0, parrBytes.Length);
			deflateOut.Finish();
			deflateOut.Flush();
			objStream.Close();
		}

		public static byte[] GetUncompressedBytes(string pstrFileName)
		{
			// Unlike GetUncompressedFile, this has no catch: a missing file or bad data throws to
			// the caller.
			MemoryStream objMemoryStream = new MemoryStream();
			Stream objZipStream = new FileStream(pstrFileName, FileMode.Open);

			objZipStream = new InflaterInputStream(objZipStream);

			byte[] arrTemp = new byte[1000];
			int bytesRead = objZipStream.Read(arrTemp, 0, 1000);
			while (bytesRead > 0)
			{
				objMemoryStream.Write(arrTemp, 0, bytesRead);
				bytesRead = objZipStream.Read(arrTemp, 0, 1000);
			}
			objZipStream.Close();

			objMemoryStream.Position = 0;

			return objMemoryStream.ToArray();
		}

	}
}
