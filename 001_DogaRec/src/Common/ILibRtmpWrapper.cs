/*
 * Contract over a native RTMP library handle passed as IntPtr: allocate and initialise it, set a
 * URL, connect and open the stream, read bytes into a caller's buffer, then close and free it.
 */
using System;

namespace DogaRec.Common
{
	public interface ILibRtmpWrapper
	{
		int LibVersion();
		IntPtr Alloc();
		void Free(IntPtr rtmp);
		void Init(IntPtr rtmp);
		void Close(IntPtr rtmp);
		void EnableWrite(IntPtr rtmp);
		int SetupUrl(IntPtr rtmp, IntPtr url);
		void LogSetLevel(int logLevel);
		int Connect(IntPtr rtmp, IntPtr cp);
		int ConnectStream(IntPtr rtmp, Int32 seekTime);
		int Read(IntPtr rtmp, byte[] buffer, Int32 size);
		int Pause(IntPtr rtmp, Int32 doPause);
		bool IsConnected(IntPtr rtmp);
		bool IsTimedout(IntPtr rtmp);
		double GetDuration(IntPtr rtmp);
	}
}
