/*
 * Defines the example's entities and the SQLite context they live in. The code tables are
 * CodeColor, CodeSize, CodeSecret and SysStatus, each keyed by its Code. Product points at a
 * colour through ColorCode, and MaintenanceLogEntry is the model's one class implementing
 * ICodeTableMaintenanceLog<int>. OnModelCreating declares the seed rows, and CreateFresh deletes
 * and recreates the file so that those rows are written. Program and the tests build their
 * maintenance logic over this context.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Talrenia.CodeMaintenance.Data;
using Talrenia.CodeMaintenance.Models;
using Talrenia.CodeMaintenance.ViewModels;
using Talrenia.Common.EFCore;
using Talrenia.Common.Models;

namespace Talrenia.CodeMaintenance.Example
{
    /// <summary>
    /// The attribute supplies the page's name, place and group, which the tests expect as
    /// "Colours", first, "Products"; Table maps the class onto the Colours table. The tests expect
    /// codes over 5 characters and descriptions over 20 to be refused, with messages naming these
    /// limits.
    /// </summary>
    [MaintenancePage(DisplayName = "Colours", Sequence = 1, Category = "Products"), Table("Colours")]
    public class CodeColor : ICode
    {
        [Key, StringLength(5)]
        public string Code { get; set; }
        [StringLength(20)]
        public string Description { get; set; }
        public bool Active { get; set; }
        public int Sequence { get; set; }
    }

    /// <summary>
    /// Through ISystemCode a row can be flagged as a system code; the tests expect GetCode to turn
    /// such a row active and save that, and ChangeCode to refuse it.
    /// </summary>
    [MaintenancePage(Sequence = 2)]
    public class CodeSize : ICode, ISystemCode
    {
        [Key]
        public string Code { get; set; }
        public string Description { get; set; }
        public bool Active { get; set; }
        public bool SystemCode { get; set; }
        public int Sequence { get; set; }
    }

    /// <summary>
    /// Hidden keeps this table out of both MaintenancePages and GetTableTypes, as the tests expect.
    /// </summary>
    [MaintenancePage(Hidden = true)]
    public class CodeSecret : ICode, ISysCode
    {
        [Key]
        public string Code { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// A system code table; its name does not start with "Code", so it has no maintenance page.
    /// </summary>
    public class SysStatus : ISysCode, ICode
    {
        [Key]
        public string Code { get; set; }
        public string Description { get; set; }
        public bool Active { get; set; }
        public int Sequence { get; set; }
    }

    /// <summary>
    /// The seeded Scarf row references RED, which is why renaming RED touches this table as well as
    /// Colours.
    /// </summary>
    public class Product
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string ColorCode { get; set; }
        [ForeignKey(nameof(ColorCode))]
        public CodeColor Color { get; set; }
    }

    /// <summary>
    /// GenericDbSet.New takes the first model entity type implementing the log interface, and in
    /// this model that is only this class.
    /// </summary>
    public class MaintenanceLogEntry : ICodeTableMaintenanceLog<int>
    {
        [Key]
        public int IDCodeTableMaintenanceLog { get; set; }
        public bool Active { get; set; }
        public string CodeTable { get; set; }
        public string Description { get; set; }
        public string NewValue { get; set; }
        public string OldValue { get; set; }
        public int Sequence { get; set; }
    }

    /// <summary>
    /// The application's context: a SQLite file, seeded when it is created. CodeColor's table is
    /// named Colours; the other tables are named after their classes.
    /// </summary>
    public class ExampleDbContext : DbContext, ICodeMaintenanceDbContext<int>
    {
        /// <summary>
        /// Used only by OnConfiguring; a second context given the same name reads the same data,
        /// which the tests rely on.
        /// </summary>
        private readonly string fileName;

        public ExampleDbContext(string fileName, string userName)
        {
            this.fileName = fileName;
            // The tests expect ChangeCode to refuse when this is null.
            this.UserName = userName;
            this.CodeTableMaintenanceLog = new GenericDbSet<ICodeTableMaintenanceLog<int>>(this);
        }

        public string UserName { get; }
        public GenericDbSet<ICodeTableMaintenanceLog<int>> CodeTableMaintenanceLog { get; }
        public DbSet<CodeColor> CodeColor { get; set; }
        public DbSet<CodeSize> CodeSize { get; set; }
        public DbSet<CodeSecret> CodeSecret { get; set; }
        public DbSet<SysStatus> SysStatus { get; set; }
        public DbSet<Product> Product { get; set; }
        public DbSet<MaintenanceLogEntry> MaintenanceLogEntry { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseSqlite("Data Source=" + this.fileName);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // HasData needs explicit key values, hence Product's Id = 1. Seeded: colours RED and
            // BLUE, sizes S and STD (inactive but a system code), status OPEN, and a red Scarf.
            modelBuilder.Entity<CodeColor>().HasData(
                new CodeColor { Code = "RED", Description = "Red", Active = true, Sequence = 1 },
                new CodeColor { Code = "BLUE", Description = "Blue", Active = true, Sequence = 2 });
            modelBuilder.Entity<CodeSize>().HasData(
                new CodeSize { Code = "S", Description = "Small", Active = true, Sequence = 1 },
                new CodeSize { Code = "STD", Description = "Standard", Active = false, SystemCode = true, Sequence = 2 });
            modelBuilder.Entity<SysStatus>().HasData(
                new SysStatus { Code = "OPEN", Description = "Open", Active = true, Sequence = 1 });
            modelBuilder.Entity<Product>().HasData(
                new Product { Id = 1, Name = "Scarf", ColorCode = "RED" });
        }

        /// <summary>
        /// Creates the database file anew, with its seed rows.
        /// </summary>
        public static ExampleDbContext CreateFresh(string fileName, string userName)
        {
            ExampleDbContext db = new ExampleDbContext(fileName, userName);
            // EnsureCreated does nothing when the database already exists, so deleting first is
            // what guarantees a new schema and the seed rows.
            db.Database.EnsureDeleted();
            db.Database.EnsureCreated();
            return db;
        }
    }
}
