/*
 * Holds the result types and the generic read contract shared by both code logic interfaces.
 * ValidateCodeResult pairs a validation outcome with the table type it resolved, so a caller gets
 * both from one call. CheckNewCodeStatus reports the outcome of CheckNewCode. ICodeLogic<T> limits
 * GetCodes<U> to subtypes of T, which lets one set of read operations serve ISysCode tables and
 * ICode tables alike.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Talrenia.Common.Validation;
using Talrenia.CodeMaintenance.ViewModels;

namespace Talrenia.CodeMaintenance.Helpers
{
    /// <summary>
    /// The result of a ValidateCode call
    /// </summary>
    public class ValidateCodeResult
    {
        /// <summary>
        /// The result of the validation
        /// </summary>
        public ModelStateTracker ModelState { get; set; }

        /// <summary>
        /// The Type of the table
        /// </summary>
        public Type TableType { get; set; }

        /// <summary>
        /// Validates the code and sets the type of the table
        /// </summary>
        public ValidateCodeResult(ModelStateTracker modelStateTracker, Type type)
        {
            // Both values are stored as given, with no null check, so TableType can be null when
            // the table was not resolved.
            ModelState = modelStateTracker;
            TableType = type;
        }
    }

    /// <summary>
    /// The status code of the CheckNewCode function
    /// </summary>
    public enum CheckNewCodeStatus
    {
        /// <summary>
        /// Only an invalid table name is negative; zero means the code is unused and free to take,
        /// while an existing code and a blank code get separate positive values.
        /// </summary>
        InvalidTableName = -1,
        NewCodeDoesNotExist = 0,
        NewCodeAlreadyExists = 1,
        NewCodeIsBlank = 2
    }

    /// <summary>
    /// General codefunctions
    /// </summary>
    public interface ICodeLogic<T>
        where T : class
    {
        /// <summary>
        /// Returns all codes from a table
        /// </summary>
        Task<List<CodeListViewModel>> GetCodes(string table);

        /// <summary>
        /// Returns an IQueryable of all codes from a table
        /// </summary>
        IQueryable<U> GetCodes<U>() where U : class, T;

        /// <summary>
        /// Returns an IQueryable of all codes from a table
        /// </summary>
        IQueryable GetCodes(Type type);

        /// <summary>
        /// Returns the sql statement to get all the codes from a table
        /// </summary>
        string GetTableQuery(string table);

        /// <summary>
        /// Returns the type of the table/Type/object
        /// </summary>
        Type GetTableType(string table);

        /// <summary>
        /// Returns the types of the code tables
        /// </summary>
        Type[] GetTableTypes();
    }
}
