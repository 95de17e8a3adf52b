/*
 * Finds the concrete, mapped ISysCode entity classes by reflection and serves their data either as
 * raw rows or as EF Core queryables. GetTableTypes builds the visible class list; GetTableType
 * picks one by class name; GetTableQuery maps that class to its EF table and builds a SELECT; and
 * GetCodes(string) runs that query into CodeListViewModel rows. The generic and Type-based
 * GetCodes return the context's set for a class, the latter by calling the parameterless Set<T>()
 * through reflection. The only shared state is the injected context.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Reflection;

using Microsoft.EntityFrameworkCore;

using Talrenia.CodeMaintenance.ViewModels;
using Talrenia.Common.EFCore;
using Talrenia.Common.Enumerable.Extensions;
using Talrenia.Common.Helpers;
using Talrenia.Common.Models;

namespace Talrenia.CodeMaintenance.Helpers;

public class BaseSysCodeLogic<TKey> : ISysCodeLogic, ICodeLogic<ISysCode> where TKey : struct, IEquatable<TKey>
{
    private readonly IDbContext db;

    public BaseSysCodeLogic(IDbContext db)
    {
        this.db = db;
    }

    public virtual Type? GetTableType(string table)
    {
        // Matches the simple class name exactly, ignoring namespace, so if two classes share a
        // name the first in list order wins; the list is rebuilt on every call.
        return GetTableTypes().Where(t => t.Name == table).FirstOrDefault();
    }

    public virtual Type[] GetTableTypes()
    {
        // Keeps implementers that are concrete classes and carry no NotMapped attribute, with
        // inherited attributes counted.
        var allClasses = TypeLoader.Instance.FindImplementingTypes<ISysCode>()
                                            .Where(t => t.IsAssignableTo(typeof(ISysCode))
                                            && t.GetCustomAttributes<NotMappedAttribute>(true).Any() == false
                                            && t.IsClass && !t.IsAbstract)
                                            .ToList();

        // Drops any class whose direct base is also in the list, so only the topmost mapped class
        // of a hierarchy remains; for example, if B derives from A and both qualify, only A is
        // kept. A class with no MaintenancePage attribute stays visible, and only Hidden == true
        // removes it.
        var s = allClasses.Except(allClasses.Where(t => t.BaseType != null && allClasses.Contains(t.BaseType)))
                             .Select(t => new
                             {
                                 t,
                                 attr = t.GetCustomAttributes(typeof(MaintenancePageAttribute), false).FirstOrDefault() as MaintenancePageAttribute
                             })
                             .Where(a => a.attr?.Hidden != true)
                             .Select(a => a.t)
                             .ToArray();
        return s;
    }

    public virtual string GetTableQuery(string table)
    {
        var t = GetTableType(table);

        if (t == null)
        {
            throw new Exception("Table not found.");
        }

        // A discovered class may still be missing from the EF model, and that case fails with the
        // same message as an unknown name.
        var etype = db.Model.FindEntityType(t);
        if (etype == null)
        {
            throw new Exception("Table not found.");
        }
        // The table name comes from model metadata, and the caller's string only selects a class.
        var cmd = "SELECT * FROM " + etype.GetSchemaQualifiedTableName();
        return cmd;
    }

    public virtual async Task<List<CodeListViewModel>> GetCodes(string table)
    {
        var q = GetTableQuery(table);
        var res = await db.ExecuteReaderAsync<CodeListViewModel>(q).ToListAsync();
        return res;
    }

    public virtual IQueryable<T>? GetCodes<T>() where T : class, ISysCode

    {
        var q = db.Set<T>().AsQueryable();
        return q;
    }
    public virtual IQueryable? GetCodes(Type type)
    {
        // This check runs before the try, so its exception reaches the caller unwrapped.
        if (!typeof(ISysCode).IsAssignableFrom(type))
        {
            throw new ArgumentException($"Type {type.Name} does not implement {nameof(ISysCode)} interface");
        }

        try
        {
            // The empty type array selects the parameterless Set overload on the context's runtime
            // type.
            var method = db.GetType().GetMethod("Set", Array.Empty<Type>());
            if (method == null)
            {
                throw new InvalidOperationException("DbContext.Set method not found");
            }
            var enumerable = method.MakeGenericMethod(type);
            var res = (IQueryable)enumerable.Invoke(db, null)!;
            return res;
        }
        catch (Exception ex)
        {
            // Any failure here, including the not-found case thrown above, is rethrown as
            // ArgumentException with the original as inner exception.
            throw new ArgumentException($"Failed to get DbSet for type {type.Name}", ex);
        }
    }
}
