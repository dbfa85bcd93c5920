// Stand-in for Google's generated Gmail v1 API client package (not served; sign-in cannot run here).
// Sent messages are kept, raw, in gmail-sent.json under the stand-in folder; nothing leaves the machine.
using System;
using System.Collections.Generic;
using Google.Apis.Requests;
using Google.Apis.Services;

namespace Google.Apis.Gmail.v1.Data
{
    public class Message { public string Id { get; set; } public IList<string> LabelIds { get; set; } public string Raw { get; set; } }
}

namespace Google.Apis.Gmail.v1
{
    public class GmailService : BaseClientService
    {
        public GmailService(Initializer initializer) : base(initializer, Scope.MailGoogleCom, Scope.GmailSend)
        {
            Users = new UsersResource(this);
        }

        public static class Scope
        {
            public const string MailGoogleCom = "https://mail.google.com/";
            public const string GmailSend = "https://www.googleapis.com/auth/gmail.send";
        }

        public UsersResource Users { get; }
    }

    public class UsersResource(GmailService service)
    {
        public MessagesResource Messages { get; } = new MessagesResource(service);

        public class MessagesResource(GmailService service)
        {
            /// <summary>Stores the message (raw must be base64url) as sent and answers with its id and labels.</summary>
            public ClientServiceRequest<Data.Message> Send(Data.Message body, string userId)
            {
                return service.Request(() => LocalCloud.Use("gmail-sent", (List<Data.Message> sent) =>
                {
                    string raw = (body.Raw ?? "").Replace('-', '+').Replace('_', '/').TrimEnd('=');
                    try
                    {
                        Convert.FromBase64String(raw.PadRight(raw.Length + (4 - raw.Length % 4) % 4, '='));
                    }
                    catch (FormatException)
                    {
                        throw service.Error("Invalid value for ByteString: raw");
                    }
                    if (raw.Length == 0)
                    {
                        throw service.Error("Recipient address required");
                    }
                    string id = LocalCloud.NewId().Substring(0, 16);
                    sent.Add(new Data.Message { Id = id, LabelIds = new List<string> { "SENT" }, Raw = body.Raw });
                    return new Data.Message { Id = id, LabelIds = sent[^1].LabelIds };
                }));
            }
        }
    }
}
