/*
 * Interop declarations for the Win32 SendInput call, limited to mouse input: INPUT wraps one
 * MOUSEINPUT, the constants are its dwFlags bits, and SCREEN_LENGTH is the 65536-wide span of
 * absolute coordinates.
 */
using System;
using System.Runtime.InteropServices;

namespace DogaRec.Common
{
	struct INPUT
	{
		public int type;
		public MOUSEINPUT mi;
	}

	struct MOUSEINPUT
	{
		public int dx;
		public int dy;
		public int mouseData;
		public int dwFlags;
		public int time;
		public IntPtr dwExtraInfo;
	}
	class SendInputInterrop
	{
		public const int MOUSEEVENTF_MOVED = 0x0001;
		public const int MOUSEEVENTF_LEFTDOWN = 0x0002;
		public const int MOUSEEVENTF_LEFTUP = 0x0004;
		public const int MOUSEEVENTF_RIGHTDOWN = 0x0008;
		public const int MOUSEEVENTF_RIGHTUP = 0x0010;
		public const int MOUSEEVENTF_MIDDLEDOWN = 0x0020;
		public const int MOUSEEVENTF_MIDDLEUP = 0x0040;
		public const int MOUSEEVENTF_WHEEL = 0x0080;
		public const int MOUSEEVENTF_XDOWN = 0x0100;
		public const int MOUSEEVENTF_XUP = 0x0200;
		public const int MOUSEEVENTF_ABSOLUTE = 0x8000;
		public const int SCREEN_LENGTH = 0x10000;

		/// <summary>
		/// cbSize is the byte size of one INPUT; the return value is how many events were inserted
		/// into the input stream.
		/// </summary>
		[DllImport("user32.dll", CallingConvention = CallingConvention.Winapi)]
		public static extern uint SendInput(uint nInputs, INPUT[] pInputs, int cbSize);
	}
}
