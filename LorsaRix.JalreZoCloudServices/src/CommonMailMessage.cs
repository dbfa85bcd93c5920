using System;
using System.Buffers.Text;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MimeKit;

namespace LorsaRix.JalreZoCloudServices
{
    /// <summary>
    /// A mail to send. To, Cc and Bcc hold addresses separated by commas or semicolons.
    /// </summary>
    public class CommonMailMessage
    {
        public string To { get; set; }
        public string Cc { get; set; }
        public string Bcc { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string HtmlBody { get; set; }
        /// <summary>
        /// Paths of the files to attach.
        /// </summary>
        public List<string> Attachments { get; set; } = new List<string>();
        /// <summary>
        /// Content id -> path of a file the HTML body refers to as "cid:id".
        /// </summary>
        public Dictionary<string, string> Resources { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Empty for null or empty input.
        /// </summary>
        public static IEnumerable<string> Split(string addresses)
        {
            return (addresses ?? "").Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        }

        /// <summary>
        /// The whole RFC 822 message, base64url-encoded without padding, as Gmail's raw field takes it.
        /// </summary>
        public string ToEncodedString()
        {
            var message = new MimeMessage();
            message.To.AddRange(Split(To).Select(MailboxAddress.Parse));
            message.Cc.AddRange(Split(Cc).Select(MailboxAddress.Parse));
            message.Bcc.AddRange(Split(Bcc).Select(MailboxAddress.Parse));
            message.Subject = Subject ?? "";
            var builder = new BodyBuilder { TextBody = Body, HtmlBody = HtmlBody };
            foreach (string path in Attachments)
            {
                builder.Attachments.Add(path);
            }
            foreach (var res in Resources)
            {
                builder.LinkedResources.Add(res.Value).ContentId = res.Key;
            }
            message.Body = builder.ToMessageBody();
            using (var stream = new MemoryStream())
            {
                message.WriteTo(stream);
                return Base64Url.EncodeToString(stream.ToArray());
            }
        }
    }
}
