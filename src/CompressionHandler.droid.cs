/*
 * Supplies gzip streams and checks once whether compression really works on the device.
 * PerformCompressionCheck compresses a short sample through
 * Device.PlatformServices.GetCompressedStream, decompresses it again and compares the bytes. The
 * outcome, including false after any exception, is kept in two static fields, so later calls
 * return it without redoing the round trip.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using Xamarin.InsightsCore.States;

namespace Xamarin.InsightsCore
{
	static class CompressionHandler
	{
		static bool checkPerformed;
		static bool cachedCheckResult;

		public static Stream GetCompressedStream(Stream stream, States.CompressionMode mode)
		{
			// The library's CompressionMode is mapped onto the System.IO.Compression enum:
			// Compress stays Compress, and any other value decompresses.
			return new GZipStream(stream, mode == States.CompressionMode.Compress ? System.IO.Compression.CompressionMode.Compress : System.IO.Compression.CompressionMode.Decompress);
		}

		static bool ByteArrayEquals(byte[] arr1, byte[] arr2)
		{
			if (arr1.Length != arr2.Length) {
				return false;
			}

			for (int i = 0; i < arr1.Length && i < arr2.Length; i++) {
				if (arr1[i] != arr2[i]) {
					return false;
				}
			}
			return true;
		}

		public static bool PerformCompressionCheck()
		{
			if (checkPerformed) {
				return cachedCheckResult;
			}

			try {
				byte[] bytes = Encoding.UTF8.GetBytes("hello world");
				var testMemoryStream = new MemoryStream();
				var testDecompressStream = new MemoryStream();

				Stream compressStream = Device.PlatformServices.GetCompressedStream(testMemoryStream, InsightsCore.States.CompressionMode.Compress);
				compressStream.Write(bytes, 0, bytes.Length);
				// Closing writes the gzip trailer, so a whole gzip stream is decompressed below.
				compressStream.Close();

				var compressResult = testMemoryStream.ToArray();

				// Output identical to the input means the stream passed the bytes through
				// unchanged, so compression is reported as unavailable.
				if (ByteArrayEquals(bytes, compressResult)) {
					//Compression didn't do anything, return false
					cachedCheckResult = false;
					return cachedCheckResult;
				}

				testMemoryStream = new MemoryStream(compressResult);
				Stream decompressStream = Device.PlatformServices.GetCompressedStream(testMemoryStream, InsightsCore.States.CompressionMode.Decompress);
				decompressStream.CopyTo(testDecompressStream);
				var decompressResult = testDecompressStream.ToArray();

				cachedCheckResult = ByteArrayEquals(bytes, decompressResult);
				return cachedCheckResult;
			} catch (Exception) {
				cachedCheckResult = false;
				return cachedCheckResult;
			} finally {
				// Set in finally so that success, a byte mismatch and an exception are all cached.
				checkPerformed = true;
			}
		}
	}
}
