/*
 * Record of one crawl link: URL, level, filter and fetched flag.
 */
namespace DocSharer
{
    public class SpiderHref
    {
        public int Level = 0;
        public bool Fetched = false;
        public string Url = "";
        public string Filter = "";

        public SpiderHref()
        {
        }
    }
}
