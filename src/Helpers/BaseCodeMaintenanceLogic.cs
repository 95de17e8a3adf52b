/*
 * Provides generic maintenance for lookup "code" tables. It finds concrete entity classes that
 * implement ICode by reflection and matches a table name to a CLR type and its EF Core mapped
 * table. It then lists, validates, creates, edits, deletes and renames rows through the injected
 * IDbContext. Most operations begin by resolving the name with GetTableType, and a name that
 * matches nothing becomes null, a validation error or an exception. Renaming copies the old row to
 * the new key, repoints referencing columns found through SQL Server catalog views, deletes the
 * old row and logs the change, all inside one transaction.
 */
using System.Reflection;
using System.Reflection.Metadata;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using Talrenia.Common.Helpers;
using Talrenia.Common.EFCore;
using Talrenia.CodeMaintenance.Data;
using Talrenia.CodeMaintenance.Models;
using Talrenia.Common.Models;
using System;
using System.Threading.Tasks;
using Talrenia.CodeMaintenance.ViewModels;
using Talrenia.Common.Validation;
using System.Linq;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using Talrenia.Common.Enumerable.Extensions;
using Microsoft.EntityFrameworkCore.Metadata;

namespace Talrenia.CodeMaintenance.Helpers
{
    /// <summary>
    /// Works on any ICode entity without per-table code; TKey is only used for the MaintenancePage
    /// and maintenance-log key types, and every public member is virtual so a derived class can
    /// replace single steps.
    /// </summary>
    public class BaseCodeMaintenanceLogic<TKey>: ICodeMaintenanceLogic<TKey>, ICodeLogic<ICode> where TKey: struct, IEquatable<TKey>
    {
        /// <summary>
        /// Every query, add, remove and save goes through this one context, so a SaveChanges call
        /// in any method also persists whatever else the context is tracking at that moment.
        /// </summary>
        private readonly IDbContext db;

        public BaseCodeMaintenanceLogic(IDbContext db)
        {
            this.db = db;
        }

        /// <summary>
        /// Matches on the simple class name, case-sensitively, ignoring namespace, and rescans all
        /// types on every call; if two classes share a name the first in the array wins, and no
        /// match returns null.
        /// </summary>
        public virtual Type GetTableType(string table)
        {
            return GetTableTypes().Where(t => t.Name == table).FirstOrDefault();
        }

        public virtual Type[] GetTableTypes()
        {
            // Keeps concrete classes implementing ICode that are not [NotMapped]; inherit is true
            // here, so a NotMapped attribute on a base class also excludes its subclasses.
            List<Type> allClasses = TypeLoader
                .Instance
                .FindImplementingTypes<ICode>()
                .Where(t => t.IsAssignableTo(typeof(ICode)) &&
                            !t.GetCustomAttributes<NotMappedAttribute>(true).Any() &&
                            t.IsClass && !t.IsAbstract )
                .ToList();

            // Drops any class whose direct base class is also in the list, so from CodeA deriving
            // from concrete CodeBase only CodeBase remains; only the immediate base is checked,
            // and the MaintenancePage attribute is read without inheritance, so Hidden must be set
            // on the class itself.
            return allClasses
                .Except(allClasses.Where(t => t.BaseType != null && allClasses.Contains(t.BaseType)))
                .Select(t => new
                {
                    t,
                    attr = t.GetCustomAttributes(typeof(MaintenancePageAttribute), false).FirstOrDefault() as MaintenancePageAttribute
                })
                .Where(a => !(a.attr?.Hidden ?? false))
                .Select(a => a.t)
                .ToArray();
        }

        /// <summary>
        /// Builds an unfiltered SELECT over the schema-qualified mapped table, e.g. a type mapped
        /// to schema dbo and table CodeCountry gives "SELECT * FROM dbo.CodeCountry"; both an
        /// unknown name and a type outside the EF model throw the same message.
        /// </summary>
        public virtual string GetTableQuery(string table)
        {
            Type tableType = GetTableType(table);

            if (tableType == null)
            {
                throw new Exception("Table not found.");
            }

            // FindEntityType returns null for a class that passed the reflection filter but is not
            // part of this context's model.
            IEntityType mappingInfo = this.db.Model.FindEntityType(tableType);
            if(mappingInfo == null)
            {
                throw new Exception("Table not found.");
            }
            return "SELECT * FROM " + mappingInfo.GetSchemaQualifiedTableName();
        }

        /// <summary>
        /// Recomputed on every access; unlike GetTableTypes it also requires the class name to
        /// start with "Code", so a table can be resolvable by GetTableType yet have no page here.
        /// </summary>
        public List<MaintenancePage<TKey>> MaintenancePages
        {
            get
            {
                // The HashSet removes duplicate types before the base-class check below.
                HashSet<Type> allClasses = new HashSet<Type>(
                        TypeLoader
                        .Instance
                        .FindImplementingTypes<ICode>()
                        .Where(t => t.IsAssignableTo(typeof(ICode)) && 
                                    !t.GetCustomAttributes<NotMappedAttribute>(true).Any() &&
                                    t.IsClass && !t.IsAbstract  && t.Name.StartsWith("Code")) //Security: Only call classes that start with the Code keyword
                        .ToList());

                // Without an attribute a page shows the class name, Sequence 0, an empty Category,
                // OnlyEditDescription false and a null CodePage.
                List<MaintenancePage<TKey>> pages = allClasses
                    .Except(allClasses.Where(t => t.BaseType != null && allClasses.Contains(t.BaseType)))
                    .Select(t => new
                    {
                        t,
                        attr = t.GetCustomAttributes(typeof(MaintenancePageAttribute), false).FirstOrDefault() as MaintenancePageAttribute
                    })
                    .Where(a => !(a.attr?.Hidden ?? false))
                    .Select(a => new MaintenancePage<TKey>
                    {
                        TableName = a.t.Name,
                        DisplayName = a.attr?.DisplayName ?? a.t.Name,
                        Sequence = a.attr?.Sequence ?? 0,
                        OnlyEditDescription = a.attr?.OnlyEditDescription ?? false,
                        Category = a.attr?.Category ?? "",
                        CodePage = a.attr?.CodePage
                    })
                    .ToList();

                // Because the joined list is empty, DefaultIfEmpty always yields null, so each
                // output page is copied from its reflected page, with IDMaintenancePage left as it
                // was, never set above; pages are then sorted by Sequence and then DisplayName, so
                // Bank (0), Country (0), Airline (1) come out in that order.
                List<MaintenancePage<TKey>> empty = new List<MaintenancePage<TKey>>();
                return pages.GroupJoin(empty,
                    t => t.TableName,
                    d => d.TableName, (t, _d) => new { t, _d })
                    .SelectMany(a => a._d.DefaultIfEmpty(), (a, d) => new { a, d })
                    .Select(a => new { a, m = a.d ?? a.a.t })
                    .Select(a => new MaintenancePage<TKey>
                    {
                        Category = a.m.Category,
                        CodePage = a.m.CodePage,
                        DisplayName = a.m.DisplayName,
                        IDMaintenancePage = a.m.IDMaintenancePage,
                        OnlyEditDescription = a.m.OnlyEditDescription,
                        Sequence = a.m.Sequence,
                        TableName = a.m.TableName
                    })
                    .OrderBy(a => a.Sequence)
                    .ThenBy(a => a.DisplayName)
                    .ToList();
            }
        }

        /// <summary>
        /// Runs the raw SELECT from GetTableQuery and maps every row to CodeListViewModel; an
        /// unknown table name surfaces as the exception thrown by GetTableQuery.
        /// </summary>
        public virtual async Task<List<CodeListViewModel>> GetCodes(string table)
        {
            string SQL = GetTableQuery(table);

            return await this.db.ExecuteReaderAsync<CodeListViewModel>(SQL).ToListAsync();
        }

        /// <summary>
        /// Returns the DbSet as a deferred query; nothing reaches the database until the caller
        /// enumerates it.
        /// </summary>
        public virtual IQueryable<T> GetCodes<T>() where T : class, ICode
        {
            return this.db.Set<T>().AsQueryable();
        }

        /// <summary>
        /// Runtime-type version of the generic overload: after the ICode check it finds the
        /// parameterless Set method on the context's actual type and closes it over the given type.
        /// </summary>
        public virtual IQueryable GetCodes(Type type)
        {
            if (!typeof(ICode).IsAssignableFrom(type))
            {
                throw new ArgumentException($"Type {type.Name} does not implement ICode interface");
            }

            try
            {
                var setMethod = this.db.GetType().GetMethod("Set", new Type[] { });
                // This exception is raised inside the try, so callers receive it wrapped in the
                // ArgumentException below, like any other failure.
                if (setMethod == null)
                {
                    throw new InvalidOperationException("DbContext.Set method not found");
                }

                var genericMethod = setMethod.MakeGenericMethod(type);
                // The method takes no arguments, hence null; an exception thrown by Set itself
                // arrives as a TargetInvocationException and is wrapped below as well.
                return (IQueryable)genericMethod.Invoke(this.db, null);
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"Failed to get DbSet for type {type.Name}", ex);
            }
        }

        /// <summary>
        /// Prepares an unsaved view model for a create form; First throws when the table has no
        /// maintenance page, for example when its class name does not start with "Code".
        /// </summary>
        public virtual async Task<CodeViewModel> NewCode(string table)
        {
            MaintenancePage<TKey> page = this.MaintenancePages.Where(a => a.TableName == table).First();
            // Sequence is the table's current maximum plus one: with a maximum of 7 it is 8, and
            // on an empty table MAX returns NULL, which GetValueOrDefault turns into 0, giving 1.
            return new CodeViewModel
            {
                Table = table,
                TableDisplayName = page.DisplayName,
                Sequence = (await db.ExecuteScalarAsync<int?>("SELECT MAX(Sequence) FROM " + this.db.Model.FindEntityType(this.GetTableType(table)).GetSchemaQualifiedTableName()))
                            .GetValueOrDefault() + 1,
                Active = true
            };
        }

        /// <summary>
        /// Returns an empty tracker when the name resolves; otherwise the tracker holds a "Table"
        /// error and tableType is null.
        /// </summary>
        public virtual ModelStateTracker ValidateTable(string Table, out Type tableType)
        {
            ModelStateTracker ModelState = new ModelStateTracker();

            tableType = this.GetTableType(Table);
            if(tableType == null)
            {
                ModelState.AddModelError("Table", "Table not found.");
            }

            return ModelState;
        }

        /// <summary>
        /// Runs the shared checks first and returns early when the table is unknown, so the
        /// duplicate lookup only runs with a resolved type; it treats Code as the primary key and
        /// runs even if Code already failed the format checks.
        /// </summary>
        public virtual async Task<ValidateCodeResult> ValidateNewCode(ICode viewmodel, string Table)
        {
            ValidateCodeResult result = await this.ValidateCode(viewmodel, Table);
            
            if(result.TableType == null)
            {
                return result;
            }

            if (await this.db.FindAsync(result.TableType, viewmodel.Code) != null)
            {
                result.ModelState.AddModelError("Code", "This code already exists.");
            }

            return result;
        }

        /// <summary>
        /// Field checks need the entity type for its length attributes, so they are skipped when
        /// the table does not resolve; the result carries both the errors and the resolved type for
        /// the caller to reuse.
        /// </summary>
        public virtual async Task<ValidateCodeResult> ValidateCode(ICode viewmodel, string Table)
        {
            ModelStateTracker ModelState = this.ValidateTable(Table, out Type tableType);
            if (tableType != null)
            {
                ModelState.AddErrors(await this.ValidateCode(viewmodel, tableType));
            }

            return new ValidateCodeResult(ModelState, tableType);
        }

        /// <summary>
        /// Errors accumulate rather than stopping at the first failure, so one Code value can carry
        /// both the alphanumeric and the length messages.
        /// </summary>
        public virtual Task<ModelStateTracker> ValidateCode(ICode viewmodel, Type tableType)
        {
            ModelStateTracker ModelState = new ModelStateTracker();

            // Char.IsLetter and Char.IsNumber accept any Unicode letter or digit, so "Ab1" passes
            // while "A-1", "A 1" and a blank value all fail with the same message.
            if (string.IsNullOrWhiteSpace(viewmodel.Code) || (viewmodel.Code.Any(a => !Char.IsLetter(a) && !Char.IsNumber(a)) ))
            {
                ModelState.AddModelError("Code", "Code must be alphanumeric characters only.");
            }
            if (string.IsNullOrWhiteSpace(viewmodel.Description))
            {
                ModelState.AddModelError("Description", "Description is required.");
            }

            // The limit comes from a StringLengthAttribute on the entity's Code property; the
            // exact type comparison skips subclasses of that attribute, and with MaximumLength 10
            // an 11-character code is rejected.
            object[]? attributesCode = tableType.GetProperty("Code")?.GetCustomAttributes(true);
            StringLengthAttribute? attrCode = (attributesCode?.Where(a => a.GetType() == typeof(StringLengthAttribute)).FirstOrDefault() as StringLengthAttribute);
            if (attrCode != null && viewmodel.Code?.Length > attrCode.MaximumLength)
            {
                ModelState.AddModelError("Code", $"Code must be {attrCode.MaximumLength} characters or less.");
            }

            // A null Description is skipped here because the required check above has already
            // reported it.
            object[]? attributesDescription = tableType.GetProperty("Description")?.GetCustomAttributes(true);
            StringLengthAttribute? attrDescription = (attributesDescription?.Where(a => a.GetType() == typeof(StringLengthAttribute)).FirstOrDefault() as StringLengthAttribute);
            if (viewmodel.Description != null && attrDescription != null && viewmodel.Description.Length > attrDescription.MaximumLength)
            {
                ModelState.AddModelError("Description", $"Description must be {attrDescription.MaximumLength} characters or less.");
            }

            // The checks are synchronous; the completed task only fits the async signature that
            // overrides may need.
            return Task.FromResult(ModelState);
        }

        /// <summary>
        /// Creates the entity with its parameterless constructor from the type found by name, fills
        /// it from the view model with ReflectionCopy, and inserts it; it relies on the caller
        /// having validated the table and code.
        /// </summary>
        public virtual async Task<object> AddCode(CodeViewModel viewmodel)
        {
            Type tableType = this.GetTableType(viewmodel.Table);

            ICode model = (ICode)Activator.CreateInstance(tableType);
            viewmodel.ReflectionCopy(model);

            this.db.Add(model);
            await this.db.SaveChangesAsync();

            return model;
        }

        /// <summary>
        /// Returns null when the row is missing but throws when the table is unknown.
        /// </summary>
        public virtual async Task<CodeListViewModel> GetCode(string table, string code)
        {
            Type tableType = this.GetTableType(table);
            if (tableType == null)
            {
                throw new Exception("Table not found.");
            }

            object model = await this.db.FindAsync(tableType, code);
            if(model == null)
            {
                return null;
            }

            //System code needs to always be active
            if (model is ISystemCode sysCode && sysCode.SystemCode && !sysCode.Active)
            {
                sysCode.Active = true;
                await this.db.SaveChangesAsync();
            }

            // The entity is copied into a full CodeViewModel and returned as the list view model
            // type; TableDisplayName stays null when the table has no maintenance page.
            CodeViewModel viewmodel = new CodeViewModel();
            model.ReflectionCopy(viewmodel);
            viewmodel.Table = table;
            viewmodel.TableDisplayName = MaintenancePages.Where(a => a.TableName == table).Select(a => a.DisplayName).FirstOrDefault();
            return viewmodel;
        }

        /// <summary>
        /// The row is found by the view model's Code, so this path can never change the key;
        /// renaming goes through ChangeCode.
        /// </summary>
        public virtual async Task<object> SaveCode(CodeViewModel viewmodel)
        {
            Type tableType = GetTableType(viewmodel.Table);
            if (tableType == null)
            {
                throw new Exception("Table not found.");
            }
            object model = await this.db.FindAsync(tableType, viewmodel.Code);
            if (model == null)
            {
                throw new Exception("Record not found.");
            }

            // The copied values land on an entity the context is tracking, so SaveChanges detects
            // and writes only the changed properties.
            viewmodel.ReflectionCopy(model);
            this.db.SaveChanges();

            return model;
        }

        /// <summary>
        /// ID is the primary key value; unknown tables and missing rows both throw before anything
        /// is removed.
        /// </summary>
        public virtual async Task DeleteCode(string Table, string ID)
        {
            Type tableType = this.GetTableType(Table);
            if (tableType == null)
            {
                throw new Exception("Table not found.");
            }
            object model = await this.db.FindAsync(tableType, ID);
            if (model == null)
            {
                throw new Exception("Record not found.");
            }

            this.db.Remove(model);
            await this.db.SaveChangesAsync();
        }

        public virtual async Task UpdateForeignKeys(string TableName, string OldCode, string NewCode)
        {
            //Use SqlServer features to find all foreign keys and build the query
            string MetadataSQL =
                @"select 'update ' + convert(sysname,o2.name)
                            + char(13) + char(10) + 
                                '   set ' + convert(sysname,o2.name) + '.' + convert(sysname,c2.name) + ' = ' + '''' + replace(@NewValue, '''', '''''') + '''' + ', '
                            + char(13) + char(10) +
                                '       ' + 'ChangeUser' + ' = ' + '''' + replace(@ChangeUser, '''', '''''') + '''' + ', '
                            + char(13) + char(10) +
                                '       ' + 'ChangeDate' + ' = ' + '''' + cast(cast(getdate() as datetime2) as varchar(max)) + '''' 
                            + char(13) + char(10) +
                                ' where ' + convert(sysname,o2.name) + '.' + convert(sysname,c2.name) + ' = ' + '''' + replace(@OldValue, '''', '''''') + ''''
                            + char(13) + char(10) +
                            + char(13) + char(10) as [SQL]
                from sys.all_objects o1,
                                sys.all_objects o2,
                                sys.all_columns c1,
                                sys.all_columns c2,
                                sys.foreign_keys f 
                                inner join sys.foreign_key_columns k 
                                on (k.constraint_object_id = f.object_id) 
                                inner join sys.indexes i
                                on (f.referenced_object_id = i.object_id and f.key_index_id = i.index_id)
                        where o1.object_id = f.referenced_object_id 
                            and o2.object_id = f.parent_object_id 
                            and c1.object_id = f.referenced_object_id 
                            and c2.object_id = f.parent_object_id 
                            and c1.column_id = k.referenced_column_id 
                            and c2.column_id = k.parent_column_id
                            and convert(sysname,o1.name) = @CodeTableToFind";

            // The generated SQL turns each foreign key that points at the code table into an
            // UPDATE that sets the child column, ChangeUser and ChangeDate, with quotes doubled;
            // for old "US" and new "USA" that yields "update Customer set Customer.CountryCode =
            // 'USA', ... where Customer.CountryCode = 'US'", so every referencing table needs
            // ChangeUser and ChangeDate columns.
            Dictionary<string, object> arguments = new Dictionary<string, object>();
            // The lookup uses the bare table name without its schema, because the catalog query
            // compares it with sys.all_objects names only.
            arguments.Add("@CodeTableToFind", this.db.Model.FindEntityType(this.GetTableType(TableName)).GetTableName());
            arguments.Add("@OldValue", OldCode);
            arguments.Add("@NewValue", NewCode);
            // The user name is written into every generated statement, so it is checked before any
            // query runs.
            if (db.UserName == null)
            {
                throw new Exception("ChangeUser is not set in the database context.");
            }
            arguments.Add("@ChangeUser", db.UserName);

            // Every statement is read before any is executed. Nothing here opens a transaction;
            // ChangeCode runs this inside its own, so a failure there undoes the earlier updates.
            List<SqlForeignKeyQuery> Metadatas = this.db.RawSqlQuery(MetadataSQL,
                                                                        x => new SqlForeignKeyQuery
                                                                        {
                                                                            SQL = (string)x[0]
                                                                        }, arguments);

            //Execute the query
            foreach (SqlForeignKeyQuery metadata in Metadatas)
            {
                // Statements run one at a time in the order the catalog query returned them.
                await this.db.Database.ExecuteSqlRawAsync(metadata.SQL);
            }
        }

        /// <summary>
        /// Note the argument order, NewCode before OldCode; every outcome other than success is
        /// raised as an exception carrying the status message, and success returns that message.
        /// </summary>
        public virtual async Task<string> ChangeCode(string TableName, string NewCode, string OldCode)
        {
            bool success = false;
            string statusMessage = "";

            // All three values must be non-blank before any lookup is attempted.
            if (string.IsNullOrWhiteSpace(NewCode) || string.IsNullOrWhiteSpace(OldCode) || string.IsNullOrWhiteSpace(TableName))
            {
                statusMessage = "Table name, old value, and new value are all required.";
            }
            else
            {
                Type tableType = GetTableType(TableName);
                // Treats the code as the primary key value for the lookup.
                object oldModel = this.db.Find(tableType, OldCode);
                if (oldModel == null) //Old code already doesn't exist?  So nothing to replace with!
                {
                    statusMessage = "Nothing happened. The old code, " + OldCode + ", does not exist in the system.";
                }
                else if (tableType.GetProperties().Select(a => a.Name).Contains("SystemCode") && oldModel.ReflectionGetValue<bool>("SystemCode", false))  //cannot change system codes
                {
                    // Reached when the entity type has a SystemCode property and it is true for
                    // this row.
                    statusMessage = "Nothing happened. The old code, " + OldCode + ", is a system code and cannot be changed.";
                }
                else
                {
                    try
                    { 
                        //Really we need to create a new code record and then transition the old code's children to it
                        //Cannot change a primary key at the database level
                        using var transaction = await this.db.Database.BeginTransactionAsync();
                        // If the new code already exists, that row is kept and the old code is
                        // merged into it: renaming "US" to an existing "USA" moves every reference
                        // to "USA" and deletes "US".
                        object newModel = this.db.Find(tableType, NewCode);
                        if (newModel == null)
                        {
                            // The copy keeps every value of the old row except Code, which is
                            // overwritten next.
                            newModel = Activator.CreateInstance(tableType);
                            oldModel.ReflectionCopy(newModel);
                            newModel.ReflectionSetValue("Code", NewCode, false);   //override the code property
                            this.db.Add(newModel);
                            // The new row has to be saved before the foreign keys are
                            // repointed, or the child updates would violate their constraints.
                            this.db.SaveChanges();
                        }
                        //Update foreign keys
                        await this.UpdateForeignKeys(TableName, OldCode, NewCode);

                        // The old row can only be removed after its children point elsewhere,
                        // otherwise the delete would hit their foreign keys.
                        this.db.Remove(oldModel);
                        await this.db.SaveChangesAsync();

                        statusMessage = "The code, " + OldCode + ", has been replaced with " + NewCode + ".";

                        //We can keep track of the changes with the ChangeCodeComplete method
                        await this.ChangeCodeComplete(TableName, NewCode, OldCode);

                        // The commit comes after the log entry, so the rename and its log record
                        // are saved or undone together.
                        await transaction.CommitAsync();
                        success = true;
                    }
                    catch (Exception ex)
                    {
                        // Leaving the using block without a commit disposes the transaction, which
                        // rolls back everything done since it began.
                        statusMessage = ex.Message;
                    }
                }
            }

            if (!success)
            {
                throw new Exception(statusMessage);
            }

            return statusMessage;
        }

        /// <summary>
        /// Logs only when the context implements ICodeMaintenanceDbContext for the same TKey; with
        /// any other context, or a different TKey, the method does nothing.
        /// </summary>
        protected async Task ChangeCodeComplete(string TableName, string NewCode, string OldCode)
        {
            if (this.db is ICodeMaintenanceDbContext<TKey> cmDb)
            {
                ICodeTableMaintenanceLog<TKey> hist = cmDb.CodeTableMaintenanceLog.New();
                hist.CodeTable = TableName;
                hist.NewValue = NewCode;
                hist.OldValue = OldCode;

                cmDb.CodeTableMaintenanceLog.Add(hist);
                await this.db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Lists the codes a user may rename, leaving out system codes, which ChangeCode refuses
        /// anyway.
        /// </summary>
        public virtual async Task<List<CodeListViewModel>> OldValueRead(string tableName)
        {
            List<CodeListViewModel> codes = await this.GetCodes(tableName);

            return codes.Where(a => a.SystemCode == false).ToList();
        }

        /// <summary>
        /// Checks run in a fixed order: unknown table first, then a blank new code, then an
        /// existing row with that code.
        /// </summary>
        public virtual async Task<CheckNewCodeStatus> CheckNewCode(string TableName, string NewCode)
        {
            Type tableType = GetTableType(TableName);
            if (tableType == null)
            {
                return CheckNewCodeStatus.InvalidTableName;
            }

            if (string.IsNullOrWhiteSpace(NewCode))
            {
                return CheckNewCodeStatus.NewCodeIsBlank;
            }
            else if (!string.IsNullOrWhiteSpace(TableName))
            {
                // The new code goes in as a parameter, and only the number of rows matters, not
                // which columns the SELECT returns.
                string SQL = this.GetTableQuery(TableName) + " WHERE Code = @Code";

                Dictionary<string, object> arguments = new Dictionary<string, object>();
                arguments.Add("@Code", NewCode);

                List<CodeViewModel> existingCodes = await this.db.RawSqlQueryAsync(SQL, x => new CodeViewModel
                {
                    Code = (string)x[0]
                }, arguments).ToListAsync();

                if (existingCodes != null && existingCodes.Count > 0)
                {
                    return CheckNewCodeStatus.NewCodeAlreadyExists;
                }
            }

            return CheckNewCodeStatus.NewCodeDoesNotExist;
        }
    }
}
