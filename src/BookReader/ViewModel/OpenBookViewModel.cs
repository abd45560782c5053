/*
 * Loads a book's chapters and bookmarks. EPUB chapters come from EpubReader; plain text is cut at
 * heading lines. Chapters are rendered into the reader's FlowDocument as Sections whose Tag is the
 * Chapter, so positions can be mapped back to chapters. LoadNextChapterBook and
 * LoadPreviousChapterBook extend the document at either end, and CurrentChapterPage follows the
 * view top. Bookmarks and annotations are stored through a fresh ORMContext per call, keyed by the
 * book's MD5, and highlight colours are re-applied by text search whenever a chapter section is
 * built. LoadBook must run first, and Reader must be set before any document method.
 */
using BookReader.Epub;
using BookReader.Model;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace BookReader.ViewModel
{
    public class OpenBookViewModel : BaseService
    {
        public BookInfo BookInfo { get; set; }

        /// <summary>
        /// 阅读窗口的 reader，每个章节是其文档中的一个 Section（Tag 为章节）
        /// </summary>
        public FlowDocumentReader Reader { get; set; }

        /// <summary>
        /// 滚动模式下上一次的滚动位置
        /// </summary>
        public double offset;

        public ObservableCollection<Chapter> ChapterCollection { get; } = new ObservableCollection<Chapter>();

        public ObservableCollection<BookMark> BookMarkCollection { get; } = new ObservableCollection<BookMark>();

        /// <summary>
        /// Holds Chapter.Index + 1 of the shown chapter, and 0 before any is shown; AddBookMark
        /// maps it back by subtracting 1.
        /// </summary>
        int currentChapterPage;
        /// <summary>
        /// 当前章节，从 1 开始
        /// </summary>
        public int CurrentChapterPage
        {
            get { return currentChapterPage; }
            set { currentChapterPage = value; RaisePropertyChanged(); }
        }

        AnnotateNote currentSelectAnnotateNote;
        /// <summary>
        /// 正在编辑的笔记
        /// </summary>
        public AnnotateNote CurrentSelectAnnotateNote
        {
            get { return currentSelectAnnotateNote; }
            set { currentSelectAnnotateNote = value; RaisePropertyChanged(); }
        }

        bool isEditNote;
        /// <summary>
        /// 笔记编辑框是否打开
        /// </summary>
        public bool IsEditNote
        {
            get { return isEditNote; }
            set { isEditNote = value; RaisePropertyChanged(); }
        }

        public RelayCommand AddBookMarkCommand { get; private set; }

        public RelayCommand SaveBookNoteCommand { get; private set; }

        public OpenBookViewModel()
        {
            AddBookMarkCommand = new RelayCommand(AddBookMark);
            SaveBookNoteCommand = new RelayCommand(SaveBookNote);
        }

        /// <summary>
        /// 读取书籍的章节和书签
        /// </summary>
        public async Task LoadBook(BookInfo bookInfo)
        {
            BookInfo = bookInfo;
            // Case is ignored, so ".EPUB" is read as EPUB; every other extension is read as plain
            // text.
            if (bookInfo.BookExtension.ToLower() == ".epub")
            {
                (await EpubReader.Read(bookInfo.BookPath, Encoding.Default)).Chapters.ForEach(x => ChapterCollection.Add(x));
            }
            else
            {
                var text = File.ReadAllText(bookInfo.BookPath);
                var title = bookInfo.BookName;
                var start = 0;
                // Multiline makes ^ and $ work per line. A heading is therefore a whole line
                // starting, after spaces, tabs or full-width spaces, with 第, a number in digits or
                // Chinese numerals, and 章; "读到第3章" inside a line does not match.
                foreach (Match match in Regex.Matches(text, @"^[ \t　]*第[0-9零〇一二三四五六七八九十百千万两]+章.*$", RegexOptions.Multiline))
                {
                    var content = text.Substring(start, match.Index - start);
                    // Only the leading chunk may be dropped, and only when it is blank; two
                    // headings in a row still give an empty chapter between them.
                    if (start > 0 || content.Trim().Length > 0)//第一个标题前的文字单独成章
                    {
                        // Index equals the chapter's list position, which the navigation methods
                        // use as a list index.
                        ChapterCollection.Add(new Chapter { Index = ChapterCollection.Count, Title = title, Content = content });
                    }
                    // With CRLF text, $ matches before \n, so Trim removes the trailing \r.
                    title = match.Value.Trim();
                    start = match.Index + match.Length;
                }
                // The tail is always added, so a text book has at least one chapter; with no
                // heading it is the whole file, titled with BookName.
                ChapterCollection.Add(new Chapter { Index = ChapterCollection.Count, Title = title, Content = text.Substring(start) });
            }

            using (var context = new ORMContext())
            {
                context.ToDoBookMarkList.Where(x => x.BookMd5Code == bookInfo.BookMd5Code).ToList().ForEach(x => BookMarkCollection.Add(x));
            }
        }

        /// <summary>
        /// 清空文档，显示该章节
        /// </summary>
        public void SwitchChapterBook(Chapter chapter)
        {
            Reader.Document.Blocks.Clear();
            AddChapterSection(chapter, false);
            CurrentChapterPage = chapter.Index + 1;
            Reader.UpdateLayout();
            Reader.Document.Blocks.FirstBlock.BringIntoView();//回到章节开头
        }

        /// <summary>
        /// 滚动到底部时，在文档后面加上下一章
        /// </summary>
        public void LoadNextChapterBook()
        {
            // Every top-level block comes from AddChapterSection, so its Tag is a Chapter.
            var last = (Chapter)Reader.Document.Blocks.LastBlock.Tag;
            if (last.Index + 1 < ChapterCollection.Count)
            {
                AddChapterSection(ChapterCollection[last.Index + 1], false);
            }
        }

        /// <summary>
        /// 滚动到顶部时，在文档前面加上上一章，视图停在原来的位置
        /// </summary>
        public void LoadPreviousChapterBook()
        {
            var first = Reader.Document.Blocks.FirstBlock;
            var index = ((Chapter)first.Tag).Index;
            if (index > 0)
            {
                AddChapterSection(ChapterCollection[index - 1], true);
                Reader.UpdateLayout();
                // Scrolling by the old top minus the new top, which is the inserted section's
                // height, keeps the same text in view: from the top, a 900-unit section scrolls to
                // 900. Without a scroll-mode viewer nothing scrolls.
                FindScrollViewer(Reader)?.ScrollToVerticalOffset(GetTop(first) - GetTop(Reader.Document.Blocks.FirstBlock));
            }
        }

        /// <summary>
        /// 滚动时把当前章节设为视图顶部的章节，向上滚动只往前，向下只往后
        /// </summary>
        public void ScrollContentSwicthChapter(bool up)
        {
            var documentTop = GetTop(Reader.Document.Blocks.FirstBlock);
            // The section at the view top is the last one starting at or above offset.
            var section = Reader.Document.Blocks.LastOrDefault(x => GetTop(x) - documentTop <= offset);
            if (section != null)
            {
                var page = ((Chapter)section.Tag).Index + 1;
                // The page only moves in the scroll direction: scrolling down at page 3 with
                // chapter 2 on top leaves the page at 3.
                if (up ? page < CurrentChapterPage : page > CurrentChapterPage)
                {
                    CurrentChapterPage = page;
                }
            }
        }

        /// <summary>
        /// 块开头在界面上的纵坐标
        /// </summary>
        static double GetTop(Block block)
        {
            // A Section's ContentStart is first moved to the next insertion position inside its
            // first paragraph, whose character rectangle gives the top.
            return block.ContentStart.GetInsertionPosition(LogicalDirection.Forward).GetCharacterRect(LogicalDirection.Forward).Top;
        }

        /// <summary>
        /// 滚动模式下 reader 里滚动文档的 ScrollViewer
        /// </summary>
        static ScrollViewer FindScrollViewer(DependencyObject element)
        {
            // Depth-first search for a ScrollViewer from a FlowDocumentScrollViewer template, as
            // in the reader's scroll mode; the result is null when none exists.
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);
                var result = child is ScrollViewer viewer && viewer.TemplatedParent is FlowDocumentScrollViewer ? viewer : FindScrollViewer(child);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// 把章节的标题和段落加入文档（before 时放在最前），并恢复已存的标注背景
        /// </summary>
        void AddChapterSection(Chapter chapter, bool before)
        {
            var section = new Section { Tag = chapter };
            section.Blocks.Add(new Paragraph(new Run(chapter.Title)) { FontSize = 24, FontWeight = FontWeights.Bold });
            // Each non-blank line becomes a paragraph; trimming also drops the \r of CRLF text and
            // the break left after a heading.
            foreach (var line in chapter.Content.Split('\n').Select(x => x.Trim()).Where(x => x.Length > 0))
            {
                section.Blocks.Add(new Paragraph(new Run(line)));
            }
            if (before)
            {
                Reader.Document.Blocks.InsertBefore(Reader.Document.Blocks.FirstBlock, section);
            }
            else
            {
                Reader.Document.Blocks.Add(section);
            }

            using (var context = new ORMContext())
            {
                // Only notes with a colour are re-applied.
                foreach (var note in context.ToDoAnnotateNoteList.Where(x => x.BookMd5Code == BookInfo.BookMd5Code && x.ChapterIndex == chapter.Index && x.Background != null).ToList())
                {
                    // Only the first occurrence is coloured; the searched text includes the title
                    // and the paragraph separators, counted the same way GetTextPosition counts
                    // them.
                    var index = new TextRange(section.ContentStart, section.ContentEnd).Text.IndexOf(note.SelectText, StringComparison.Ordinal);
                    if (index >= 0)
                    {
                        // Background holds Brush.ToString() from AddTextMarkBack, such as
                        // "#FFFFFF00" for a yellow SolidColorBrush, which BrushConverter parses
                        // back.
                        new TextRange(GetTextPosition(section.ContentStart, index), GetTextPosition(section.ContentStart, index + note.SelectText.Length))
                            .ApplyPropertyValue(TextElement.BackgroundProperty, new BrushConverter().ConvertFromString(note.Background));
                    }
                }
            }
        }

        /// <summary>
        /// 从 start 起第 index 个字符处的位置（按 TextRange.Text 计数）
        /// </summary>
        static TextPointer GetTextPosition(TextPointer start, int index)
        {
            // Walks symbol positions. At each text run, index drops by the characters
            // TextRange.Text reports since the previous run began, separators included. When the
            // rest fits in this run, the pointer is that far into it, and past the end the result
            // is null. With "Title", a two-character separator and "Line", index 8 skips the first
            // run (8 > 5); then 7 characters are subtracted at "Line", leaving offset 1.
            var last = start;
            for (var position = start; position != null; position = position.GetNextContextPosition(LogicalDirection.Forward))
            {
                if (position.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                {
                    index -= new TextRange(last, position).Text.Length;//只数上一段文字以来的字符
                    last = position;
                    if (index <= position.GetTextRunLength(LogicalDirection.Forward))
                    {
                        return position.GetPositionAtOffset(index);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 位置所在的章节
        /// </summary>
        static Chapter GetChapter(TextPointer position)
        {
            return (position.Paragraph?.Parent as Section)?.Tag as Chapter;
        }

        /// <summary>
        /// 为选中处或光标所在的段落添加书签，没有时用章节标题
        /// </summary>
        void AddBookMark()
        {
            if (ChapterCollection.Count == 0)
            {
                return;
            }
            // Without a paragraph at the selection, the mark uses the current chapter and its
            // title.
            var paragraph = Reader.Selection?.Start.Paragraph;
            var chapter = paragraph == null ? ChapterCollection[CurrentChapterPage - 1] : GetChapter(paragraph.ContentStart);
            var text = paragraph == null ? chapter.Title : new TextRange(paragraph.ContentStart, paragraph.ContentEnd).Text;
            var bookMark = new BookMark
            {
                BookMd5Code = BookInfo.BookMd5Code,
                MarkIndex = chapter.Index,
                MarkContent = text.Substring(0, Math.Min(30, text.Length))
            };
            using (var context = new ORMContext())
            {
                context.ToDoBookMarkList.Add(bookMark);
                // Saving assigns the Id by which DeleteBookMark's Remove later deletes the row.
                context.SaveChanges();
            }
            BookMarkCollection.Add(bookMark);
        }

        /// <summary>
        /// 跳转到书签：显示该章节，并把以 markContent 开头的段落滚动到视图中（flag 书签面板传 false，此处不用）
        /// </summary>
        public void JumpBookMark(int markIndex, string markContent, bool flag)
        {
            // markIndex must be a valid chapter index. The first paragraph of the chapter, title
            // included, that starts with markContent is scrolled to; otherwise the view stays at
            // the chapter start.
            SwitchChapterBook(ChapterCollection[markIndex]);
            ((Section)Reader.Document.Blocks.FirstBlock).Blocks
                .FirstOrDefault(x => new TextRange(x.ContentStart, x.ContentEnd).Text.StartsWith(markContent))?.BringIntoView();
        }

        /// <summary>
        /// 删除书签（数据库和列表）
        /// </summary>
        public void DeleteBookMark(BookMark bookMark)
        {
            using (var context = new ORMContext())
            {
                context.ToDoBookMarkList.Remove(bookMark);
                context.SaveChanges();
            }
            BookMarkCollection.Remove(bookMark);
        }

        /// <summary>
        /// 选中文字所在章节里与之重叠的标注
        /// </summary>
        List<AnnotateNote> GetSelectNotes(ORMContext context)
        {
            // The selection must start inside a chapter paragraph, or GetChapter gives null.
            var index = GetChapter(Reader.Selection.Start).Index;
            var text = Reader.Selection.Text;
            // Book and chapter are filtered in the database and the overlap test runs in memory. A
            // stored "春天来了" matches the selections "天来" and "春天来了花开" but not "来了花". An empty
            // selection matches every note of the chapter.
            return context.ToDoAnnotateNoteList.Where(x => x.BookMd5Code == BookInfo.BookMd5Code && x.ChapterIndex == index).ToList()
                          .Where(x => x.SelectText.Contains(text) || text.Contains(x.SelectText))
                          .ToList();
        }

        /// <summary>
        /// 选中文字的标注，没有时新建一个（未保存）
        /// </summary>
        AnnotateNote GetSelectNote(ORMContext context)
        {
            return GetSelectNotes(context).FirstOrDefault() ?? new AnnotateNote
            {
                BookMd5Code = BookInfo.BookMd5Code,
                ChapterIndex = GetChapter(Reader.Selection.Start).Index,
                SelectText = Reader.Selection.Text,
                NoteContent = ""
            };
        }

        /// <summary>
        /// 给选中的文字加上背景色，并保存标注
        /// </summary>
        public void AddTextMarkBack(Brush fill)
        {
            // The overlapping note, or a new one, gets Brush.ToString() as Background; an existing
            // note keeps its own SelectText.
            Reader.Selection.ApplyPropertyValue(TextElement.BackgroundProperty, fill);
            using (var context = new ORMContext())
            {
                var note = GetSelectNote(context);
                note.Background = fill.ToString();
                // Update inserts a note whose Id is still 0 and updates an existing one.
                context.Update(note);
                context.SaveChanges();
            }
        }

        /// <summary>
        /// 去掉选中文字的背景色，删除它覆盖的标注
        /// </summary>
        public void ClearStyle()
        {
            // Null clears the local background; every overlapping note, along with any note text,
            // is deleted.
            Reader.Selection.ApplyPropertyValue(TextElement.BackgroundProperty, null);
            using (var context = new ORMContext())
            {
                context.ToDoAnnotateNoteList.RemoveRange(GetSelectNotes(context));
                context.SaveChanges();
            }
        }

        /// <summary>
        /// 打开选中文字的笔记编辑框
        /// </summary>
        public void EditBookNote()
        {
            using (var context = new ORMContext())
            {
                CurrentSelectAnnotateNote = GetSelectNote(context);
            }
            IsEditNote = true;
        }

        /// <summary>
        /// 保存正在编辑的笔记，关闭编辑框
        /// </summary>
        void SaveBookNote()
        {
            using (var context = new ORMContext())
            {
                // EditBookNote must have set the note; a new one is inserted still without
                // Background, so AddChapterSection does not colour it.
                context.Update(CurrentSelectAnnotateNote);
                context.SaveChanges();
            }
            IsEditNote = false;
        }
    }
}
