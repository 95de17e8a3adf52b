namespace Talrenia.CodeMaintenance.Helpers
{
    /// <summary>
    /// One statement that repoints a foreign key column to a new code.
    /// </summary>
    public class SqlForeignKeyQuery
    {
        public string SQL { get; set; }
    }
}
