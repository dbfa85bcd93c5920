/*
 * Helpers for the converters: one turns a file on disk into a Graph file attachment, and one joins
 * a Graph postal address into a single line for event locations.
 */
using System.IO;
using System.Linq;
using MimeKit;

namespace LorsaRix.JalreZoCloudServices
{
    public static partial class CommonConverters
    {
        internal static Microsoft.Graph.FileAttachment CreateAttachmentItem(string path, string id)
        {
            // The whole file is read into memory, and a missing path throws here.
            byte[] bytes = System.IO.File.ReadAllBytes(path);
            string mtype = MimeTypes.GetMimeType(path);
            return new Microsoft.Graph.FileAttachment
            {
                ODataType = "#microsoft.graph.fileAttachment",
                ContentBytes = bytes,
                ContentType = mtype,
                ContentId = id ?? MimeKit.Utils.MimeUtils.GenerateMessageId(),
                Name = System.IO.Path.GetFileName(path)
            };
        }

        /// <summary>The address's non-empty parts joined by ", "; null when all are empty.</summary>
        internal static string JoinAddress(Microsoft.Graph.PhysicalAddress address)
        {
            // Parts are joined in the order street, city, state, postal code, country. Blank or
            // whitespace-only parts are skipped, and a null address yields no parts.
            string[] parts = new[] { address?.Street, address?.City, address?.State, address?.PostalCode, address?.CountryOrRegion }.Where(x => !string.IsNullOrWhiteSpace(x)).ToArray();
            return parts.Length > 0 ? string.Join(", ", parts) : null;
        }
    }
}
