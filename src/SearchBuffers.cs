/*
 * Buffers search entries in memory and writes them in batches to a Lucene index under the web
 * root. Add appends an entry under a lock on Items. SaveLucene decides whether a flush is due,
 * takes up to 100 entries from the front of the queue under that same lock, then writes them
 * outside it, keyed on a checksum of each filename. Running and RunAt carry state between calls,
 * and RunAt is reset after every batch that had entries.
 */
using System;
using System.Collections.Generic;

using System.Data;

using System.IO;
using DocSharer.Web.Basic;
using DocSharer.Web.Entity;

namespace DocSharer
{
    public class SearchBuffers
    {
        private bool Running;
        /// <summary>
        /// Holds the message of the last exception caught while writing the index.
        /// </summary>
        private string err = "";


        /// <summary>
        /// Add and SaveLucene both lock on this list object itself.
        /// </summary>
        public List<SearchBuffer> Items = new List<SearchBuffer>();
                
        /// <summary>
        /// The index folder is the web root plus a backslash-separated lucene subfolder.
        /// </summary>
        private string LuceneRoot = SQLiteBase.webRoot + "\\lucene";
        private DateTime RunAt = DateTime.Now;

        public SearchBuffers()
        {
            // The timed flush first becomes due two minutes after the buffer is created.
            this.RunAt = DateTime.Now;
        }

        public void Add(string filename, string title, string text, DateTime date)
        {
            SearchBuffer sd = new SearchBuffer();
            sd.Filename = filename;
            sd.Title = title;
            sd.Text = text;
            sd.Date = date;

            lock (this.Items)
            {
                this.Items.Add(sd);
            }
        }


        //**************************************
        //
        //  转存到 lucene 搜索引擎
        //

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void SaveLucene(bool run,XDirectory pd,int cpusage)
        {
            if (this.Items.Count < 1)
            {
                return;
            }
            // Calls on one buffer run one at a time (Synchronized), so no two of them write the
            // index together; Running stays set while a write is under way.
            if (this.Running)
            {
                return;
            }

            
            // A flush is due when run is set, when 100 or more entries are queued, or when two
            // minutes have passed since RunAt. For example, with run false, 30 entries and the
            // last flush 90 seconds ago, the method returns without writing.
            Boolean Ok = false;

            if (run)
            {
                Ok = true;
            }

            if (Ok == false && this.Items.Count >= 100)
            {
                Ok = true;
            }


            if (Ok == false && DateTime.Now >= this.RunAt.AddMinutes(2))
            {
                Ok = true;
            }

            if(Ok == false)
            {
                return;
            }

            //*****************************
            //
            //  准备

            System.Threading.Monitor.Enter(this.Items);
            

            List<SearchBuffer> temp = new List<SearchBuffer>();

            // At most 100 entries leave the queue per call, so a queue of 250 needs three flushes.
            // An entry whose Text or Filename is blank is removed without being indexed.
            for (int k = 0; k < 100 && this.Items.Count > 0; k++)
            {
                SearchBuffer s = this.Items[0];
                if (s.Text.Trim().Length > 0 && s.Filename.Trim().Length>0)
                {
                    // Each entry is copied into the batch, and the queued original is blanked
                    // before it is removed.
                    SearchBuffer ss = new SearchBuffer();
                    ss.Filename = s.Filename;
                    ss.Text = s.Text;
                    ss.Title = s.Title;
                    ss.Date = s.Date;

                    temp.Add(ss);

                    s.Filename = "";
                    s.Title = "";
                    s.Text = "";
                }

                this.Items.RemoveAt(0);

            }

            // The lock is released before the slow index write, so Add is not held up while
            // writing runs.
            System.Threading.Monitor.Exit(this.Items);

            //***********************
            //
            //  只要接到命令写

            if(temp.Count > 0)
            {
                Lucene.Net.Index.IndexWriter writer = null;
                try
                {
                    this.Running = true;


                    Lucene.Net.Analysis.Analyzer analyzer = new Lucene.Net.Analysis.Standard.StandardAnalyzer(Lucene.Net.Util.LuceneVersion.LUCENE_48);

                    Lucene.Net.Store.FSDirectory fsdir = Lucene.Net.Store.FSDirectory.Open(new DirectoryInfo(this.LuceneRoot), new Lucene.Net.Store.NativeFSLockFactory());

                    bool Created = Lucene.Net.Index.DirectoryReader.IndexExists(fsdir);

                    // If an index already exists and is locked, its lock is removed by force
                    // before the writer opens.
                    if (Created && Lucene.Net.Index.IndexWriter.IsLocked(fsdir))
                    {
                        Lucene.Net.Index.IndexWriter.Unlock(fsdir);
                    }


                    // The create argument is true only when no index exists yet; otherwise
                    // a document replaces the one of the same checksum.
                    writer = new Lucene.Net.Index.IndexWriter(fsdir, new Lucene.Net.Index.IndexWriterConfig(Lucene.Net.Util.LuceneVersion.LUCENE_48, analyzer) { OpenMode = Created ? Lucene.Net.Index.OpenMode.APPEND : Lucene.Net.Index.OpenMode.CREATE });

                    for (int i = 0; i < temp.Count; i++)
                    {
                        SearchBuffer ss = temp[i];

                        Lucene.Net.Documents.Document doc = new Lucene.Net.Documents.Document();

                        // The checksum of the filename is the document key. Two filenames with the
                        // same checksum replace each other.
                        doc.Add(new Lucene.Net.Documents.Field("checksum", CheckSum.Value(ss.Filename).ToString(), Lucene.Net.Documents.Field.Store.YES, Lucene.Net.Documents.Field.Index.ANALYZED));

                        doc.Add(new Lucene.Net.Documents.Field("filename", ss.Filename, Lucene.Net.Documents.Field.Store.YES, Lucene.Net.Documents.Field.Index.NOT_ANALYZED));

                        doc.Add(new Lucene.Net.Documents.Field("title", ss.Title, Lucene.Net.Documents.Field.Store.YES, Lucene.Net.Documents.Field.Index.NOT_ANALYZED));

                        doc.Add(new Lucene.Net.Documents.Field("create", ss.Date.ToString(SQLiteBase.timePattern), Lucene.Net.Documents.Field.Store.YES, Lucene.Net.Documents.Field.Index.NOT_ANALYZED));

                        doc.Add(new Lucene.Net.Documents.Field("contents", ss.Text, Lucene.Net.Documents.Field.Store.YES, Lucene.Net.Documents.Field.Index.ANALYZED));

                        // UpdateDocument deletes any document holding this checksum term and then
                        // adds the new one.
                        writer.UpdateDocument(new Lucene.Net.Index.Term("checksum", doc.Get("checksum")), doc);

                    }

                    // Merging everything into one segment happens only when cpusage is below 20.
                    if(cpusage<20)
                    {
                        writer.ForceMerge(1);
                    }


                    writer.Dispose();

                    this.Running = false;
                }
                catch (Exception ef)
                {
                    // On failure the message is stored and logged and the writer is disposed. The
                    // batch already taken from Items is not put back, so those entries are not
                    // retried.
                    this.Running = false;
                    this.err = ef.Message;
                    XLogs xlog = new XLogs();
                    xlog.SavetoFile("程序：Files.Buffer.SaveLucene\n" + "错误:" + ef.Message);
                    if (writer != null)
                    {
                        writer.Dispose();
                    }
                }

                // RunAt resets after a failed write as well as a successful one.
                this.RunAt = DateTime.Now;
            }
        }


    }
}
