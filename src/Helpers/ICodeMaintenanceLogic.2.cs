/*
 * Contract for maintaining code tables: reading, creating, saving, deleting and renaming codes,
 * with a rename also carried into foreign keys through UpdateForeignKeys. Validation comes in two
 * forms. The string-table overloads return a ValidateCodeResult that may be null, and the Type
 * overload returns a ModelStateTracker directly. ValidateTable resolves the table class through
 * its out parameter. CheckNewCodeStatus reports whether a proposed new code can be used.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

using System.Linq.Expressions;

using Talrenia.CodeMaintenance.ViewModels;
using Talrenia.Common.Enumerable.Extensions;
using Talrenia.Common.Helpers;
using Talrenia.Common.Models;
using Talrenia.Common.Validation;

namespace Talrenia.CodeMaintenance.Helpers;

public interface ICodeMaintenanceLogic<TKey> : ICodeLogic<ICode> where TKey : struct, IEquatable<TKey>
{
    List<MaintenancePage<TKey>> MaintenancePages { get; }

    Task<object> AddCode(CodeViewModel viewmodel);

    Task<string> ChangeCode(string TableName, string NewCode, string OldCode);

    Task<CheckNewCodeStatus> CheckNewCode(string TableName, string NewCode);

    Task DeleteCode(string Table, string ID);

    Task<CodeListViewModel?> GetCode(string table, string code);

    Task<CodeViewModel?> NewCode(string table);

    Task<List<CodeListViewModel>> OldValueRead(string tableName);

    Task<object> SaveCode(CodeViewModel viewmodel);

    Task UpdateForeignKeys(string TableName, string OldCode, string NewCode);

    Task<ValidateCodeResult?> ValidateCode(ICode viewmodel, string Table);

    Task<ModelStateTracker> ValidateCode(ICode viewmodel, Type tableType);

    Task<ValidateCodeResult?> ValidateNewCode(ICode viewmodel, string Table);

    ModelStateTracker ValidateTable(string Table, out Type? tableType);
}

/// <summary>
/// Only InvalidTableName is negative, so a sign test alone does not separate the remaining
/// outcomes.
/// </summary>
public enum CheckNewCodeStatus
{
    InvalidTableName = -1,    // no Type mapping for the table name

    NewCodeDoesNotExist = 0,  // table type exists, newcode does not exist

    NewCodeAlreadyExists = 1,   // TableName and Code already Exist

    NewCodeIsBlank = 2,
}
