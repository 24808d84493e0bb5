/*
 * Reports a page view to an analytics collection endpoint as a form-encoded POST. Send swallows
 * any exception, and the post is started asynchronously with its result never awaited. The app
 * version sent comes from Update.GetVersion.
 */
using System;
using System.Net;
using System.Net.Http;

namespace DogaRec.Common
{
	class WebAnalytics
	{
		const string URL = "https://analytics.example/analytics/DogaRec/";
		const string TRACKINGID = "UA-XXXXXXXX-X";
		public static void Send(string pagename, string cid)
		{
			try
			{
				postGoogleAnalytics(TRACKINGID, pagename, cid);
			}
			catch
			{
			}
		}
	
		static void postGoogleAnalytics(string trackingId, string pagename, string cid)
		{
			// MACアドレスが未取得のため MACアドレスが取得されていなかったらMACアドレスを取得
			if(string.IsNullOrEmpty(cid))
			{
				cid = PCInfomation.GetPhysicalAddressString();
			}
			using(var wc = new WebClient())
			{
				var update = new Update();
				// pagename follows an encoded leading slash, so "home" is reported as the path
				// /home.
				var data = "v=1&tid=" + trackingId + "&cid=" + cid + "&t=pageview&an="+"DogaRec"+"&av=" + update.GetVersion() + "&dp=%2F" + pagename;
				wc.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
				wc.UploadStringAsync(new Uri("https://www.google-analytics.com/collect"), data);
			}
		}
	}
}
