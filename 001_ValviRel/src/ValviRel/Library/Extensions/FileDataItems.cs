/*
 * Holds file data as plain immutable values: ContentFileInfo keeps a path and an optional last
 * write time, and ContentFile pairs that info with the file's text content.
 */
using System;

namespace Valvirel.Library.Extensions
{
    public class ContentFile
    {
        public ContentFile(ContentFileInfo info, string content)
        {
            Info = info;
            Content = content;
        }

        public ContentFileInfo Info { get;  }
        public string Content { get;  }
    }

    public class ContentFileInfo
    {
        public ContentFileInfo(string filePath, DateTime? lastWriteTime)
        {
            FilePath = filePath;
            LastWriteTime = lastWriteTime;
        }

        public string FilePath { get; }
        public DateTime? LastWriteTime { get; }
    }
}
