/*
 * Data holders: NewVersionInfo is filled from the update server's version document, and
 * UserFeedback carries a feedback form's text and contact, fixed at construction.
 */
namespace GarroTra.Core.Model
{
    /// <summary>The version document the update server serves.</summary>
    public class NewVersionInfo
    {
        /// <summary>
        /// Read through Version.TryParse; a value that does not parse is never treated as newer.
        /// </summary>
        public string Version { get; set; }
        public string Url { get; set; }
        public long Size { get; set; }
        /// <summary>SHA-256 of the installer, hex.</summary>
        public string Checksum { get; set; }
        public string Notes { get; set; }
    }

    public class UserFeedback
    {
        public UserFeedback(string content, string contact)
        {
            Content = content;
            Contact = contact;
        }

        public string Content { get; }
        public string Contact { get; }
    }
}
