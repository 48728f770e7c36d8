/*
 * Writes text or bytes to a file as a deflate-compressed stream through NZlib, and reads such
 * files back. The text pair treats each character as one byte: WriteCompressedFile narrows every
 * character with Convert.ToByte, and GetUncompressedFile widens every byte back to a character.
 * Text that holds only code points 0 to 255 therefore survives the round trip. The byte pair
 * copies data unchanged.
 */
using System;
using System.IO;
using NZlib;

namespace Dalleno.CE.BITE3
{
	public class CompressionHelper
	{

		public static void  WriteCompressedFile(string pstrText, string pstrFileName)
		{
			//Convert the text to a byte array to be compressed
			Stream myFilestream = new FileStream(pstrFileName, FileMode.Create);
			NZlib.Streams.DeflaterOutputStream myFileCompression = new NZlib.Streams.DeflaterOutputStream(myFilestream, new NZlib.Compression.Deflater(NZlib.Compression.Deflater.DEFAULT_COMPRESSION));
			// Convert.ToByte throws OverflowException for a character above 255; this method has
			// no catch, so the exception reaches the caller.
			char[] Temparray = pstrText.ToCharArray();
			byte[] TempBytes = new byte[Temparray.Length];
			for (int i = 0; i < TempBytes.Length; i++)
				TempBytes[i] = Convert.ToByte(Temparray[i]);

			myFileCompression.Write(TempBytes, 0, TempBytes.Length);
			// Finish writes the remaining compressed data and the stream trailer before the file
			// is closed; without it the inflater could not read the file to its end.
			myFileCompression.Finish();
			myFileCompression.Flush();
			myFilestream.Close();
		}
		public static string GetUncompressedFile(string pstrFileName)
		{

			try
			{
				MemoryStream tempBuffer = new MemoryStream();
				Stream myFilestream = new FileStream(pstrFileName, FileMode.Open);
				myFilestream = new NZlib.Streams.InflaterInputStream(myFilestream);
				const int _bufferLength = 1000;
				byte[] Buffer = new byte[_bufferLength];
				// Reads up to 1000 decompressed bytes at a time until Read returns 0, collecting
				// them in memory.
				int size = myFilestream.Read(Buffer, 0, _bufferLength);

				while (size > 0)
				{
					tempBuffer.Write(Buffer, 0, size);
					size = myFilestream.Read(Buffer, 0, _bufferLength);
				}
				myFilestream.Close();

				if (tempBuffer.Length > 0)
				{
					tempBuffer.Position = 0;
					char[] BufferArray = new char[tempBuffer.Length];
					for (int i = 0; i < BufferArray.Length; i++)
						BufferArray[i] = Convert .ToChar (tempBuffer  .ReadByte());

					return new string(BufferArray);
				}
				// An empty decompressed stream gives an empty string, and so does any error, after
				// it is logged.
				return "";

			}
			catch(Exception ex)
			{
				utility.LogError("clsCompression.GetUncompressedFile", ex.Message);
				return "";
			}
		}
		public static void WriteCompressedBytes(byte[] parrBytes, string pstrFileName)
		{
			// A null array returns before the file is opened, so nothing is created or
			// overwritten.
			if (parrBytes == null) return;

			Stream myFilestream = new FileStream(pstrFileName, FileMode.Create);
			NZlib.Streams.DeflaterOutputStream myFileCompression = new NZlib.Streams.DeflaterOutputStream(myFilestream, new NZlib.Compression.Deflater(NZlib.Compression.Deflater.DEFAULT_COMPRESSION));
			myFileCompression.Write(parrBytes, 0, parrBytes.Length);
			myFileCompression.Finish();
			myFileCompression.Flush();
			myFilestream.Close();

		}

		/// <summary>
		/// Unlike GetUncompressedFile, this method has no catch, so errors opening or inflating the
		/// file propagate to the caller.
		/// </summary>
		public static byte[] GetUncompressedBytes(string pstrFileName)
		{
			MemoryStream tempBuffer = new MemoryStream();
			Stream myFilestream = new FileStream(pstrFileName, FileMode.Open);
			myFilestream = new NZlib.Streams.InflaterInputStream(myFilestream);
			const int _bufferLength = 1000;
			byte[] Buffer = new byte[_bufferLength];
			int size;
			size = myFilestream.Read(Buffer, 0, _bufferLength);

			while (size > 0)
			{
				tempBuffer.Write(Buffer, 0, size);
				size = myFilestream.Read(Buffer, 0, _bufferLength);
			}
			myFilestream.Close();

			tempBuffer.Position = 0;
			return tempBuffer.ToArray();
		}


	}
}
