/*
 * Backs the main book list: it holds an observable list of book records read from the ORM context
 * and offers commands to reload, filter by name, import a file and delete the selected book. Each
 * command opens its own short-lived context, and AllBook is updated in step with the database. A
 * book is identified by the MD5 of its file content, and that hash also links it to its bookmarks
 * and notes. Importing copies the chosen file into App.FileSavePath before its record is stored.
 */
using BookReader.Epub;
using BookReader.Help;
using BookReader.Model;
using GalaSoft.MvvmLight.Command;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;

namespace BookReader.ViewModel
{
    public class MainViewModel : BaseService
    {
        /// <summary>
        /// The collection is changed in place by every command, not replaced, so the bound view
        /// keeps the same instance.
        /// </summary>
        ObservableCollection<BookInfo> allBook = new ObservableCollection<BookInfo>();
        public ObservableCollection<BookInfo> AllBook
        {
            get { return allBook; }
            set { allBook = value; }
        }

        /// <summary>
        /// The book the delete command acts on. When it is null, DeleteBook does nothing.
        /// </summary>
        BookInfo selectBookInfo;
        public BookInfo SelectBookInfo
        {
            get { return selectBookInfo; }
            set { selectBookInfo = value; }
        }

        bool infoMessage;

        public bool InfoMessage
        {
            get { return infoMessage; }
            set { infoMessage = value; }
        }

        public RelayCommand LoadedCommand { get; private set; }

        public RelayCommand AddBookCommand { get; private set; }

        public RelayCommand DeleteBookCommand { get; private set; }

        public RelayCommand<string> SearchBookCommand { get; private set; }

        /// <summary>
        /// Each command is given only an execute handler and no can-execute check.
        /// </summary>
        public MainViewModel()
        {
            LoadedCommand = new RelayCommand(Load);
            AddBookCommand = new RelayCommand(AddBook);
            DeleteBookCommand = new RelayCommand(DeleteBook);
            SearchBookCommand = new RelayCommand<string>(SearchBook);
        }

        /// <summary>
        /// The list is cleared first so that repeated loads do not duplicate entries. Every stored
        /// record is then added.
        /// </summary>
        public void Load()
        {
            AllBook.Clear();

            using (var context = new ORMContext())
            {
                context.ToDoBookInfoList.ToList().ForEach(x =>
                {
                    AllBook.Add(x);
                });
            }
        }

        /// <summary>
        /// Null or empty text leaves the list unchanged. Otherwise the list is replaced by books
        /// whose name contains the text, ignoring case, so "har" matches "Harbor".
        /// </summary>
        public void SearchBook(string bookName)
        {
            if (!string.IsNullOrEmpty(bookName))
            {
                AllBook.Clear();

                using (var context = new ORMContext())
                {
                    context.ToDoBookInfoList.ToList()
                           .Where(x => x.BookName.ToLower().Contains(bookName.ToLower()))
                           .ToList()
                           .ForEach(x =>
                           {
                               AllBook.Add(x);
                           });
                }
            }
        }

        /// <summary>
        /// Imports one chosen .txt or .epub file. If the file's MD5 already matches a stored book,
        /// nothing is copied or added.
        /// </summary>
        async void AddBook()
        {
            var dialog = new OpenFileDialog
            {
                Filter = "(*.txt,*.epub)|*.txt;*.epub",//设置读取类型
            };
            if (dialog.ShowDialog() == true)
            {
                var savefilpath = Path.Combine(App.FileSavePath, Path.GetFileName(dialog.FileName));

                var md5 = MD5Code.GetMD5HashFromFile(dialog.FileName);

                using (var context = new ORMContext())
                {
                    var book = context.ToDoBookInfoList.ToList().FirstOrDefault(x => x.BookMd5Code == md5);

                    if (book == null)
                    {
                        if (File.Exists(savefilpath) && MD5Code.GetMD5HashFromFile(savefilpath) != md5)//同名而内容不同的书籍，以 MD5 为文件名另存
                        {
                            // For example, importing a.txt when the folder already holds a
                            // different a.txt stores it as "<md5>.txt", so both files survive.
                            savefilpath = Path.Combine(App.FileSavePath, md5 + Path.GetExtension(dialog.FileName));
                        }
                        // If an identical file is already at the target path, the copy is skipped
                        // and that file is reused.
                        if (!File.Exists(savefilpath))
                        {
                            File.Copy(dialog.FileName, savefilpath);
                        }

                        var bookinfo = new BookInfo
                        {
                            BookMd5Code = MD5Code.GetMD5HashFromFile(savefilpath),
                            BookAddTime = DateTime.Now.ToString(),
                            BookPath = savefilpath,
                            BookName = Path.GetFileNameWithoutExtension(dialog.FileName),
                            BookExtension = Path.GetExtension(dialog.FileName)
                        };

                        // The extension is lowercased so that ".EPUB" files also have their cover
                        // read.
                        if (bookinfo.BookExtension.ToLower() == ".epub")
                        {
                            var epub = await EpubReader.Read(savefilpath, System.Text.Encoding.Default);

                            bookinfo.BookConver = epub.CoverImage;
                        }

                        // Both the list and the database are updated, so the new book shows
                        // without a reload.
                        AllBook.Add(bookinfo);
                        context.ToDoBookInfoList.Add(bookinfo);
                        context.SaveChanges();
                    }
                }
            }
        }

        /// <summary>
        /// Removes the selected book's record, the bookmarks and notes with the same MD5, its
        /// stored file and its list entry.
        /// </summary>
        void DeleteBook()
        {
            if (SelectBookInfo != null)
            {
                using (var context = new ORMContext())
                {
                    var bookinfo = context.ToDoBookInfoList.ToList().FirstOrDefault(x => x.BookMd5Code == SelectBookInfo.BookMd5Code);//查找得出当前查找数据

                    if (bookinfo != null)
                    {
                        context.ToDoBookInfoList.Remove(bookinfo);

                        var bookmarkQuery = context.ToDoBookMarkList.Where(x => x.BookMd5Code == SelectBookInfo.BookMd5Code);

                        if (bookmarkQuery.Count() > 0)
                        {
                            context.ToDoBookMarkList.RemoveRange(bookmarkQuery);
                        }

                        var annotatenoteQuery = context.ToDoAnnotateNoteList.Where(x => x.BookMd5Code == SelectBookInfo.BookMd5Code);

                        if (annotatenoteQuery.Count() > 0)
                        {
                            context.ToDoAnnotateNoteList.RemoveRange(annotatenoteQuery);
                        }

                        // The file is deleted only after this save, so if the save throws, the
                        // file stays on disk.
                        context.SaveChanges();//保存数据到数据库

                        var filpath = SelectBookInfo.BookPath;//书籍文件（同名书籍的文件名不同）

                        if (File.Exists(filpath))
                        {
                            File.Delete(filpath);//删除书籍文件
                        }

                        // Removal is by reference, so SelectBookInfo must be the same object that
                        // is held in AllBook.
                        AllBook.Remove(SelectBookInfo);
                    }
                }
            }
        }
    }
}
