using System;

namespace LorsaRix.JalreZoCloudServices
{
    /// <summary>
    /// A file or folder in cloud storage. Google fills Created and Updated and gives the bare
    /// name as Path; Microsoft fills Name and LastModifiedTime and gives the full path.
    /// </summary>
    public class ItemInfo
    {
        public string Id { get; set; }
        public string Path { get; set; }
        public string Name { get; set; }
        public DateTimeOffset? Created { get; set; }
        public DateTimeOffset? Updated { get; set; }
        /// <summary>
        /// The same value as Updated.
        /// </summary>
        public DateTimeOffset? LastModifiedTime { get => Updated; set => Updated = value; }
    }

    public class CommonFileInfo : ItemInfo
    {
        public long? Size { get; set; }
        public string Sha1Hash { get; set; }
        public string ShareLink { get; set; }
    }

    public class CommonFolderInfo : ItemInfo
    {
        public int? ChildCount { get; set; }
    }
}
