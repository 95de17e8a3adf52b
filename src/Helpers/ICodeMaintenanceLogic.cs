/*
 * Declares the contracts the code maintenance pages are written against. ISysCodeLogic narrows the
 * shared read operations of ICodeLogic to ISysCode tables and adds no members; BaseSysCodeLogic
 * implements it. ICodeMaintenanceLogic applies the same reads to ICode tables and adds the page
 * list, table validation, and the operations that create, save, rename, check and delete codes.
 * Renaming is split between ChangeCode, which replaces the old code, and UpdateForeignKeys, which
 * rewrites the records that refer to it. The TKey value type only shapes the MaintenancePage
 * entries.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Talrenia.Common.Validation;
using Talrenia.Common.Helpers;
using Talrenia.CodeMaintenance.ViewModels;
using Talrenia.Common.Models;

namespace Talrenia.CodeMaintenance.Helpers
{
    /// <summary>
    /// The logic used by the code maintenance pages.
    /// </summary>
    public interface ISysCodeLogic : ICodeLogic<ISysCode>
    {
    }

    /// <summary>
    /// The logic used by the code maintenance pages.
    /// </summary>
    public interface ICodeMaintenanceLogic<TKey> : ICodeLogic<ICode>
            where TKey : struct, IEquatable<TKey>
    {
        /// <summary>
        /// Each page entry is typed by the same TKey as the logic that serves it.
        /// </summary>
        List<MaintenancePage<TKey>> MaintenancePages { get; }
        
        #region Codes
        /// <summary>
        /// Returns a result object with the newly updated code
        /// </summary>
        Task<object> AddCode(CodeViewModel viewmodel);

        /// <summary>
        /// Returns the updated code. Deletes the old code
        /// </summary>
        Task<string> ChangeCode(string TableName, string NewCode, string OldCode);

        /// <summary>
        /// Checks to see if the new code is a valid code, and if it already has been used
        /// </summary>
        Task<CheckNewCodeStatus> CheckNewCode(string TableName, string NewCode);

        /// <summary>
        /// Deletes a system code
        /// </summary>
        Task DeleteCode(string Table, string ID);

        /// <summary>
        /// Returns a non-doc/sys code
        /// </summary>
        Task<CodeListViewModel> GetCode(string table, string code);

        /// <summary>
        /// Returns a new code of the provided table, with default values
        /// </summary>
        Task<CodeViewModel> NewCode(string table);

        /// <summary>
        /// Returns the same list shape as GetCodes for a table name.
        /// </summary>
        Task<List<CodeListViewModel>> OldValueRead(string tableName);

        /// <summary>
        /// Returns a result object with the newly updated code
        /// </summary>
        Task<object> SaveCode(CodeViewModel viewmodel);

        /// <summary>
        ///  Goes through the Db Model, and updates all the relationship
        /// </summary>
        Task UpdateForeignKeys(string TableName, string OldCode, string NewCode);

        /// <summary>
        /// Wrapper function for validating the provided code
        /// </summary>
        Task<ValidateCodeResult> ValidateCode(ICode viewmodel, string Table);

        /// <summary>
        /// Unlike the string overload, the table type is already known here, so only the validation
        /// state comes back rather than a ValidateCodeResult.
        /// </summary>
        Task<ModelStateTracker> ValidateCode(ICode viewmodel, Type tableType);

        /// <summary>
        /// Wrapper function for validating the provided code (as a new code)
        /// </summary>
        Task<ValidateCodeResult> ValidateNewCode(ICode viewmodel, string Table);
        #endregion

        #region Table
        /// <summary>
        /// Checks to see if the table name exists in the system tables, and if it does, returns an
        /// error. It also checks to make sure the type exists through reflection. Both things need
        /// to be true for it to validate
        /// </summary>
        ModelStateTracker ValidateTable(string Table, out Type tableType);
        #endregion
    }
}
