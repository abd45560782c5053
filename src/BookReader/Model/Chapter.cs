namespace BookReader.Model
{
    /// <summary>
    /// 章节（不存入数据库）
    /// </summary>
    public class Chapter
    {
        /// <summary>
        /// 0-based position in the chapter list; CurrentChapterPage shows it plus one.
        /// </summary>
        public int Index { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// 正文，每行一段
        /// </summary>
        public string Content { get; set; }
    }
}
