namespace BookReader.Model
{
    /// <summary>
    /// 书签
    /// </summary>
    public class BookMark
    {
        public int Id { get; set; }

        /// <summary>
        /// Bookmarks of a book are loaded by this value; MarkIndex is the 0-based chapter index.
        /// </summary>
        public string BookMd5Code { get; set; }

        /// <summary>
        /// 章节序号
        /// </summary>
        public int MarkIndex { get; set; }

        /// <summary>
        /// 所在段落的开头
        /// </summary>
        public string MarkContent { get; set; }
    }
}
