/*
 * Opens fixed share and login pages for Facebook, Twitter and LINE in the user's default browser,
 * handing each URL to the shell through Process.Start. Failures are logged through ErrorLogs with
 * a tag naming the method and are not rethrown.
 */
using System;
using System.Diagnostics;

namespace DogaRec.Common
{
    class Sns
    {
        /// <summary>
        /// The share target and all other query values are fixed in these URL strings, already
        /// percent-encoded, so nothing is added at run time.
        /// </summary>
        static string urlFaceBookShare = "https://www.facebook.com/sharer/sharer.php?app_id=YOUR_FACEBOOK_APP_ID&u=https%3A%2F%2Fdogarec.example%2F&src=share_button";
        static string urlTwitter = "https://twitter.com/intent/tweet?hashtags=%E3%81%A9%E3%81%8C%E3%82%89%E3%81%98%2Cradiko&original_referer=https%3A%2F%2Fabout.twitter.com%2Fja%2Fresources%2Fbuttons&ref_src=twsrc%5Etfw&text=%E3%82%BF%E3%82%A4%E3%83%A0%E3%83%95%E3%83%AA%E3%83%BC%E3%81%AE%E9%8C%B2%E9%9F%B3%E3%81%AB%E5%AF%BE%E5%BF%9C%EF%BC%81%E3%81%A7%E3%81%8D%E3%82%8B%EF%BC%81%E4%BD%BF%E3%81%88%E3%82%8B%EF%BC%81%E8%BF%B7%E3%81%86%E3%81%93%E3%81%A8%E3%81%AA%E3%81%8F%E7%B0%A1%E5%8D%98%E6%93%8D%E4%BD%9C%EF%BC%81%E5%8B%95%E7%94%BB%E3%81%A8%E3%83%A9%E3%82%B8%E3%82%AA%E3%82%92%E3%82%81%E3%81%84%E3%81%A3%E3%81%B1%E3%81%84%E6%A5%BD%E3%81%97%E3%82%81%E3%82%8B%E3%83%95%E3%83%AA%E3%83%BC%E3%82%A2%E3%83%97%E3%83%AA%EF%BC%81%E3%80%90%E3%81%A9%E3%81%8C%E3%82%89%E3%81%98%E3%80%91&tw_p=tweetbutton&url=https%3A%2F%2Fdogarec.example%2F";
        static string urlLine = "https://access.line.me/dialog/oauth/weblogin?response_type=code&client_id=YOUR_LINE_CLIENT_ID&state=1497526840&redirect_uri=https%3A%2F%2Ftimeline.line.me%2Fauth%3FreturnUrl%3Dhttps%253A%252F%252Ftimeline.line.me%252Fsocial-plugin-widget%252Fclose";
        public static void OpenFaceBookShare()
        {
            try
            {
                // Process.Start with a URL relies on shell execution to pick the browser. If no
                // handler is registered it throws, and the catch below logs the error.
                Process.Start(urlFaceBookShare);
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "Sns.OpenFaceBockShare", null);
            }
        }

        public static void OpenTwitter()
        {
            try
            {
                Process.Start(urlTwitter);
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "Sns.OpenTwitter", null);
            }                                 
        }    
        
        
        public static void OpenLineGood()
        {
            try
            {
                Process.Start(urlLine);
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "Sns.OpenLineGood", null);
            }  
        }                    
    }
}
