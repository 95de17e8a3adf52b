// Stand-in for the maker's Talrenia.Common library: holds only what Talrenia.CodeMaintenance calls.
namespace Talrenia.Common.Models
{
    /// <summary>
    /// A row of a code table: the code is its key.
    /// </summary>
    public interface ICode
    {
        string Code { get; set; }
        string Description { get; set; }
    }

    /// <summary>
    /// A code that may be reserved by the system, which keeps it active.
    /// </summary>
    public interface ISystemCode
    {
        bool SystemCode { get; set; }
        bool Active { get; set; }
    }

    /// <summary>
    /// Marks a system code table.
    /// </summary>
    public interface ISysCode
    {
    }

    /// <summary>
    /// Marks an audited entity.
    /// </summary>
    public interface IAudit
    {
    }
}
