using System;
using System.Text;

namespace Xamarin.InsightsCore
{
	// this is here to alleviate a crash when logcat processor is constantly streaming data
	class RotatingBuffer
	{
		const int maxBufferSize = 65536;
		const int minBufferSize = maxBufferSize - 16384;

		readonly byte[] buffer = new byte[maxBufferSize * 2];

		readonly object syncLock = new object();

		int bufferSeekPos;

		public void AddToBuffer(byte[] newBuffer, int length)
		{
			lock(syncLock) {
				if (bufferSeekPos + length > maxBufferSize) {
					TrimBuffer();
				}

				Buffer.BlockCopy(newBuffer, 0, buffer, bufferSeekPos, length);
				bufferSeekPos += length;
			}
		}

		public string GetRepresentation()
		{
			string ret;
			lock(syncLock) {
				// Decodes only the filled part; NUL characters are stripped from the text.
				ret = Encoding.UTF8.GetString(buffer, 0, bufferSeekPos).Replace("\0", "");
			}

			return ret;
		}

		void TrimBuffer()
		{
			// Keeps the filled bytes after the first newline from bufferSeekPos - 48 KB on, so the
			// kept text starts on a whole line.
			var bufferStep = bufferSeekPos - minBufferSize;
			if (bufferStep < 0) {
				return;
			}

			var newLineDelimiter = Convert.ToByte('\n');
			while (bufferStep < bufferSeekPos && buffer[bufferStep++] != newLineDelimiter) {
			}

			Buffer.BlockCopy(buffer, bufferStep, buffer, 0, bufferSeekPos - bufferStep);
			// set the seek pos
			bufferSeekPos -= bufferStep;
		}
	}
}
