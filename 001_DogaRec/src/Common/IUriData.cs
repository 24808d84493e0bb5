/*
 * Describes a stream address and its RTMP connection options (app, play path, SWF check, token,
 * timeout and so on), with ToUri yielding a string form.
 */
using System;

namespace DogaRec.Common
{
	public interface IUriData
	{
		Uri Uri { get; }
		bool IsLiveStream { get; }
		string TcUri { get; set; }
		string App { get; set; }
		string PlayPath { get; set; }
		string SwfUri { get; set; }
		bool? VerifySwf { get; set; }
		string FlashVersion { get; set; }
		string Buffer { get; set; }
		string Timeout { get; set; }
		string Token { get; set; }
		string Conn { get; set; }
		string ToUri();
	}
}
