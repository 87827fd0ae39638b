namespace DocSharer
{
    /// <summary>
    /// A name and value pair for one field of a form post.
    /// </summary>
    public class RemotePostVar
    {
        // Remote Global variables for Post method
        public string Name = "";
        public string Value = "";

        public RemotePostVar()
        {
        }

    }
}
