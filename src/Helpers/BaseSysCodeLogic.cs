/*
 * Finds the concrete, mapped ISysCode classes that code maintenance may show, and turns a table
 * name into data access for one of them. GetTableTypes narrows the candidates from TypeLoader to
 * non-abstract classes without NotMapped, keeps only the root of each class hierarchy, and drops
 * classes whose MaintenancePage attribute is Hidden. GetTableType picks from that list by name,
 * GetTableQuery turns the match into a SELECT over the table the Entity Framework model maps it
 * to, and GetCodes(string) runs that SQL into view models. The other GetCodes overloads skip SQL
 * and return the context's set for the type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Reflection;
using Talrenia.Common.EFCore;
using System.Threading.Tasks;
using Talrenia.Common.Enumerable.Extensions;
using Talrenia.Common.Helpers;
using Talrenia.Common.Models;
using Talrenia.CodeMaintenance.ViewModels;
using Microsoft.EntityFrameworkCore;

namespace Talrenia.CodeMaintenance.Helpers
{
    public class BaseSysCodeLogic<TKey> : ISysCodeLogic
        where TKey : struct, IEquatable<TKey>
    {
        private readonly IDbContext db;

        public BaseSysCodeLogic(IDbContext db)
        {
            this.db = db;
        }

        public virtual Type GetTableType(string table)
        {
            // The match is on the simple class name and is case-sensitive, so hidden or derived
            // classes can never be found here; null is returned when nothing matches.
            return GetTableTypes().Where(t => t.Name == table).FirstOrDefault();
        }

        public virtual Type[] GetTableTypes()
        {
            var allClasses = TypeLoader.Instance.FindImplementingTypes<ISysCode>()
                .Where(t => t.IsAssignableTo(typeof(ISysCode)) && !t.GetCustomAttributes<NotMappedAttribute>(true).Any() && t.IsClass && !t.IsAbstract)
                .ToList();

            // A class whose base class is also a candidate is removed, so if B derives from mapped
            // A only A is listed; the attribute is read with inherit false, so Hidden counts only
            // when declared on the class itself, and a class without the attribute is visible.
            return allClasses
                .Except(
                    allClasses.Where(t => t.BaseType != null && allClasses.Contains(t.BaseType))
                )
                .Select(t => new
                {
                    t,
                    attr = t.GetCustomAttributes(typeof(MaintenancePageAttribute), false).FirstOrDefault() as MaintenancePageAttribute
                })
                .Where(a => !(a.attr?.Hidden ?? false))
                .Select(a => a.t)
                .ToArray();
        }

        public virtual string GetTableQuery(string table)
        {
            var type = GetTableType(table);

            if (type == null)
                throw new Exception("Table not found.");

            // A class found by reflection may still be absent from the model; both cases end in
            // the same exception.
            var et = db.Model.FindEntityType(type);

            if (et == null)
                throw new Exception("Table not found.");

            // The table name comes from the model mapping, not from the table argument, which only
            // selects the class.
            return $"SELECT * FROM {et.GetSchemaQualifiedTableName()}";
        }

        public virtual async Task<List<CodeListViewModel>> GetCodes(string table)
        {
            var query = GetTableQuery(table);

            // An unknown table throws in GetTableQuery before any query runs; each returned row
            // becomes one CodeListViewModel.
            return await db.ExecuteReaderAsync<CodeListViewModel>(query)
                .ToListAsync();
        }

        public virtual IQueryable<T> GetCodes<T>()
            where T : class, ISysCode
        {
            // Using Entity Framework Core to get the data
            return db.Set<T>().AsQueryable();
        }

        public virtual IQueryable GetCodes(Type type)
        {
            // Verify the type implements ISysCode
            if (!typeof(ISysCode).IsAssignableFrom(type))
            {
                throw new ArgumentException($"Type {type.Name} does not implement ISysCode interface");
            }

            // The type is only known at run time, so Set<T> is found and closed by reflection; any
            // failure, including the not-found case, is rethrown as an ArgumentException wrapping
            // the original.
            try
            {
                // Get the DbContext's Set<T> method
                var setMethod = db.GetType().GetMethod("Set", Type.EmptyTypes);
                if (setMethod == null)
                {
                    throw new InvalidOperationException("DbContext.Set method not found");
                }

                // Create a generic method for the specific type
                var genericSetMethod = setMethod.MakeGenericMethod(type);

                // Get the DbSet and return it as IQueryable
                var result = genericSetMethod.Invoke(db, null);

                // The set is returned without running a query, so the caller composes filters and
                // executes it.
                return (IQueryable)result;
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"Failed to get DbSet for type {type.Name}", ex);
            }
        }
    }

}
