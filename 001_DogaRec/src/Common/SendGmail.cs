/*
 * Sends one mail through Gmail's SMTP server, authenticating as the sender address with the given
 * password and optionally attaching one file. SendAsync runs the same send on a thread-pool
 * thread, where any exception ends up in the returned Task. Subject and body are encoded as
 * ISO-2022-JP.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Threading.Tasks;

namespace DogaRec.Common
{
    class SendGmail
    {
        /// <summary>
        /// サブスレッドでGmail送信
        /// </summary>
        /// <param name="to"></param>
        /// <param name="from"></param>
        /// <param name="pwd"></param>
        /// <param name="subject"></param>
        /// <param name="body"></param>
        /// <param name="attachmentFile"></param>
        /// <returns></returns>
        public Task SendAsync(String to, String from, String pwd,
                                              String subject, String body , String attachmentFile= "")
        {
            return Task.Run(() =>
            {
                this.Send(to, from, pwd, subject, body, attachmentFile);
            });
        }


        /// <summary>
        /// Gmail送信
        /// </summary>
        /// <param name="to"></param>
        /// <param name="from"></param>
        /// <param name="pwd"></param>
        /// <param name="subject"></param>
        /// <param name="body"></param>
        public void Send(String to, String from, String pwd, 
                                              String subject, String body, String attachmentFile = "")
        {
            // A malformed to or from address makes these constructors throw before any connection
            // is made.
            MailAddress toAddress = new MailAddress(to);
            MailAddress fromAddress = new MailAddress(from);

            SmtpClient client = new SmtpClient();
            
            client.Host = "smtp.gmail.com";
            // Port 587 with EnableSsl upgrades the plain connection through STARTTLS.
            client.Port = 587;
            client.EnableSsl = true;
            client.DeliveryMethod = SmtpDeliveryMethod.Network;
            client.UseDefaultCredentials = false;
            //認証情報を設定
            client.Credentials = new NetworkCredential(fromAddress.Address, pwd);

            //メール作成
            MailMessage msg =
                new MailMessage(fromAddress, toAddress);

            msg.Subject = EncodeMailHeader(subject);
            msg.Body = body;
            //日本語のときは、日本語を送る設定が必須？
            msg.BodyEncoding = System.Text.Encoding.GetEncoding("iso-2022-jp");


            //メール送信
            using (MailMessage message = msg)
            {
                //添付ファイル
                if (!String.IsNullOrEmpty(attachmentFile))
                {
                    // The file is opened from this path when the attachment is created. The using
                    // block disposes the message, and with it the attachment, after sending.
                    message.Attachments.Add(new Attachment(attachmentFile));
                }

                client.Send(msg);
            }
        }

        /// <summary>
        /// EncodeMailHeader
        /// </summary>
        /// <param name="subject"></param>
        /// <returns></returns>
        static string EncodeMailHeader(string subject)
        {
            string enc = System.Convert.ToBase64String(Encoding
                .GetEncoding("iso-2022-jp")
                .GetBytes(subject));

            // Produces a MIME encoded-word. For example, the subject Hi gives bytes 48 69, Base64
            // SGk=, and the header text =?iso-2022-jp?B?SGk=?=.
            return string.Format("=?{0}?B?{1}?=", "iso-2022-jp", enc);
        }

    }
}
