/*
 * Describes one change record for a named code table, holding its old and new values alongside the
 * audit fields inherited from IAudit.
 */
using Talrenia.Common.Models;
using System;

namespace Talrenia.CodeMaintenance.Models
{
    public interface ICodeTableMaintenanceLog<TKey> : IAudit
        where TKey : struct, IEquatable<TKey>
    {
        bool Active { get; set; }
        string CodeTable { get; set; }
        string? Description { get; set; }
        /// <summary>
        /// The record's own identifier is an int, whatever TKey is.
        /// </summary>
        int IDCodeTableMaintenanceLog { get; set; }
        string? NewValue { get; set; }
        string? OldValue { get; set; }
        int Sequence { get; set; }
    }
}
