/*
 * Describes a maintenance page entry that ties a display name, category and sequence to a table.
 */
using System;

namespace Talrenia.CodeMaintenance.Models
{
    public interface IMaintenancePage<TKey>
        where TKey : struct, IEquatable<TKey>
    {
        string Category { get; set; }
        string CodePage { get; set; }
        string DisplayName { get; set; }
        /// <summary>
        /// Unlike the log's int identifier, this one uses TKey.
        /// </summary>
        TKey IDMaintenancePage { get; set; }
        bool OnlyEditDescription { get; set; }
        int Sequence { get; set; }
        string TableName { get; set; }
    }
}
