/*
 * Holds one page waiting for the search index: its name, title, text and a date that defaults to
 * when the object was created.
 */
using System;

namespace DocSharer
{
    /// <summary>
    /// 待写入搜索引擎的一个页面
    /// </summary>
    public class SearchBuffer
    {
        public string Filename = "";
        public string Title = "";
        public string Text = "";
        public DateTime Date = DateTime.Now;
    }
}
