/*
 * Exposes the code table maintenance log as a set on an IDbContext contract, generic over a struct
 * key type that supports equality.
 */
using Microsoft.EntityFrameworkCore;
using System;
using Talrenia.Common.EFCore;
using Talrenia.CodeMaintenance.Models;

namespace Talrenia.CodeMaintenance.Data
{
    public interface ICodeMaintenanceDbContext<TKey> : IDbContext
        where TKey : struct, IEquatable<TKey>
    {
        GenericDbSet<ICodeTableMaintenanceLog<TKey>> CodeTableMaintenanceLog { get; }
    }
}
