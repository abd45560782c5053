namespace BookReader.Model
{
    /// <summary>
    /// 标注和笔记
    /// </summary>
    public class AnnotateNote
    {
        /// <summary>
        /// 0 means not saved yet; context.Update then inserts the row instead of updating it.
        /// </summary>
        public int Id { get; set; }

        public string BookMd5Code { get; set; }

        /// <summary>
        /// 章节序号
        /// </summary>
        public int ChapterIndex { get; set; }

        /// <summary>
        /// 标注的文字
        /// </summary>
        public string SelectText { get; set; }

        /// <summary>
        /// 标注的背景色，没有时为 null
        /// </summary>
        public string Background { get; set; }

        /// <summary>
        /// Notes created from a selection start with an empty string, not null.
        /// </summary>
        public string NoteContent { get; set; }
    }
}
