/*
 * Shelf entry stored by Entity Framework; the MD5 of the file content is the primary key, so two
 * entries with identical content cannot both be saved.
 */
using System.ComponentModel.DataAnnotations;

namespace BookReader.Model
{
    /// <summary>
    /// 书架上的书籍
    /// </summary>
    public class BookInfo
    {
        [Key]
        public string BookMd5Code { get; set; }

        public string BookName { get; set; }

        public string BookPath { get; set; }

        public string BookExtension { get; set; }

        public string BookAddTime { get; set; }

        /// <summary>
        /// 封面图片，txt 书籍没有
        /// </summary>
        public byte[] BookConver { get; set; }
    }
}
