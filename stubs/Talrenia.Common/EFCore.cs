// Stand-in for the maker's Talrenia.Common library: holds only what Talrenia.CodeMaintenance calls.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage;

namespace Talrenia.Common.EFCore
{
    /// <summary>
    /// The DbContext members the application's logic calls, so that a plain DbContext subclass
    /// implements it, plus the name of the user making changes.
    /// </summary>
    public interface IDbContext
    {
        string UserName { get; }
        IModel Model { get; }
        DatabaseFacade Database { get; }
        DbSet<TEntity> Set<TEntity>() where TEntity : class;
        object Find(Type entityType, params object[] keyValues);
        ValueTask<object> FindAsync(Type entityType, params object[] keyValues);
        EntityEntry Add(object entity);
        EntityEntry Remove(object entity);
        int SaveChanges();
        Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// A set typed by an interface: the entity class behind it is the one of the context's model
    /// that implements T.
    /// </summary>
    public class GenericDbSet<T> where T : class
    {
        private readonly DbContext context;

        public GenericDbSet(DbContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// Creates an instance of the entity class that stands behind T.
        /// </summary>
        public T New()
        {
            Type entityType = this.context.Model.GetEntityTypes().Select(e => e.ClrType).First(t => typeof(T).IsAssignableFrom(t));
            return (T)Activator.CreateInstance(entityType);
        }

        public void Add(T entity)
        {
            this.context.Add(entity);
        }
    }

    /// <summary>
    /// Raw SQL over the context's own connection.
    /// </summary>
    public static class DbContextExtensions
    {
        /// <summary>
        /// Runs the query and maps each row to a new T, filling the properties whose names match
        /// the columns.
        /// </summary>
        public static IAsyncEnumerable<T> ExecuteReaderAsync<T>(this IDbContext db, string sql) where T : new()
        {
            return db.RawSqlQueryAsync(sql, reader =>
            {
                T item = new T();
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    var property = typeof(T).GetProperty(reader.GetName(i));
                    if (property != null && property.CanWrite)
                    {
                        property.SetValue(item, ConvertValue(reader.GetValue(i), property.PropertyType));
                    }
                }
                return item;
            }, null);
        }

        /// <summary>
        /// Returns the first column of the first row; null when the query gives no value.
        /// </summary>
        public static async Task<T> ExecuteScalarAsync<T>(this IDbContext db, string sql)
        {
            await db.Database.OpenConnectionAsync();
            try
            {
                using DbCommand command = CreateCommand(db, sql, null);
                return (T)ConvertValue(await command.ExecuteScalarAsync(), typeof(T));
            }
            finally
            {
                await db.Database.CloseConnectionAsync();
            }
        }

        public static List<T> RawSqlQuery<T>(this IDbContext db, string sql, Func<DbDataReader, T> map, Dictionary<string, object> args)
        {
            db.Database.OpenConnection();
            try
            {
                using DbCommand command = CreateCommand(db, sql, args);
                using DbDataReader reader = command.ExecuteReader();
                List<T> items = new List<T>();
                while (reader.Read())
                {
                    items.Add(map(reader));
                }
                return items;
            }
            finally
            {
                db.Database.CloseConnection();
            }
        }

        public static async IAsyncEnumerable<T> RawSqlQueryAsync<T>(this IDbContext db, string sql, Func<DbDataReader, T> map, Dictionary<string, object> args,
            [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            await db.Database.OpenConnectionAsync(cancellationToken);
            try
            {
                using DbCommand command = CreateCommand(db, sql, args);
                using DbDataReader reader = await command.ExecuteReaderAsync(cancellationToken);
                while (await reader.ReadAsync(cancellationToken))
                {
                    yield return map(reader);
                }
            }
            finally
            {
                await db.Database.CloseConnectionAsync();
            }
        }

        private static DbCommand CreateCommand(IDbContext db, string sql, Dictionary<string, object> args)
        {
            DbCommand command = db.Database.GetDbConnection().CreateCommand();
            command.Transaction = db.Database.CurrentTransaction?.GetDbTransaction();
            command.CommandText = sql;
            foreach (KeyValuePair<string, object> arg in args ?? new Dictionary<string, object>())
            {
                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = arg.Key;
                parameter.Value = arg.Value ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }
            return command;
        }

        /// <summary>
        /// Converts a provider's value to the wanted type, e.g. SQLite's integers to bool.
        /// </summary>
        private static object ConvertValue(object value, Type type)
        {
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || value is DBNull)
            {
                return target == type && type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            return target.IsInstanceOfType(value) ? value : Convert.ChangeType(value, target);
        }
    }
}
