/*
 * Contract for listing code table classes and reading their rows, either as raw list rows by table
 * name or as queryables by type.
 */
using Talrenia.CodeMaintenance.ViewModels;

namespace Talrenia.CodeMaintenance.Helpers;

public interface ICodeLogic<T> where T : class
{
    Task<List<CodeListViewModel>> GetCodes(string table);
    IQueryable<U>? GetCodes<U>() where U : class, T;
    IQueryable? GetCodes(Type type);
    string GetTableQuery(string table);

    Type? GetTableType(string table);
    Type[] GetTableTypes();
}
