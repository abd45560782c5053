/*
 * SQLite context over BookReader.db in the program directory holding books, bookmarks and
 * annotations; callers open one per operation.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.IO;

namespace BookReader.Model
{
    /// <summary>
    /// 数据库（程序目录下的 BookReader.db），没有时创建
    /// </summary>
    public class ORMContext : DbContext
    {
        public DbSet<BookInfo> ToDoBookInfoList { get; set; }

        public DbSet<BookMark> ToDoBookMarkList { get; set; }

        public DbSet<AnnotateNote> ToDoAnnotateNoteList { get; set; }

        public ORMContext()
        {
            // Creates the file and tables when absent; an existing database is left as it is.
            Database.EnsureCreated();
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseSqlite("Data Source=" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BookReader.db"));
        }
    }
}
