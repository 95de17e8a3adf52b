/*
 * xUnit tests that run the maintenance logic over the example context and check results against
 * the seed rows. xUnit makes a new instance for each test, so the constructor gives every test its
 * own freshly created file, and Dispose deletes it. To prove a change was written to disk and not
 * only tracked, several tests read the file back through a second context.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Talrenia.CodeMaintenance.Example;
using Talrenia.CodeMaintenance.Helpers;
using Talrenia.CodeMaintenance.ViewModels;
using Xunit;

namespace Talrenia.CodeMaintenance.Tests
{
    /// <summary>
    /// Each test runs the library over the example's context, on a fresh seeded SQLite file.
    /// </summary>
    public class CodeMaintenanceTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance gives each test its own file, so one test's changes never reach
        /// another.
        /// </summary>
        private readonly string fileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        private readonly ExampleDbContext db;
        private readonly BaseCodeMaintenanceLogic<int> codes;
        private readonly BaseSysCodeLogic<int> sysCodes;

        public CodeMaintenanceTests()
        {
            this.db = ExampleDbContext.CreateFresh(this.fileName, "tester");
            this.codes = new BaseCodeMaintenanceLogic<int>(this.db);
            this.sysCodes = new BaseSysCodeLogic<int>(this.db);
        }

        public void Dispose()
        {
            // EnsureDeleted goes through this context, so it must run before Dispose.
            this.db.Database.EnsureDeleted();
            this.db.Dispose();
        }

        /// <summary>
        /// Table is set because AddCode and SaveCode take only the view model; Sequence 5 lets
        /// AddCodeThenGetCode see that the given value is kept.
        /// </summary>
        private static CodeViewModel Color(string code, string description) =>
            new CodeViewModel { Table = "CodeColor", Code = code, Description = description, Active = true, Sequence = 5 };

        [Fact]
        public void MaintenancePagesDropHiddenAndNonCodeClassesInSequenceOrder()
        {
            var pages = this.codes.MaintenancePages;

            // CodeSecret is hidden, and SysStatus, Product and the log entry get no page; the rest
            // are ordered by their Sequence values, 1 and 2.
            Assert.Equal(new[] { "CodeColor", "CodeSize" }, pages.Select(p => p.TableName));
            Assert.Equal(("Colours", "Products"), (pages[0].DisplayName, pages[0].Category));
        }

        [Fact]
        public void TableTypesOfBothLogics()
        {
            // Sorted by name because the order of types is not fixed; SysStatus counts as a code
            // table here even though it has no page.
            Assert.Equal(new[] { typeof(CodeColor), typeof(CodeSize), typeof(SysStatus) }, this.codes.GetTableTypes().OrderBy(t => t.Name));
            Assert.Equal(new[] { typeof(SysStatus) }, this.sysCodes.GetTableTypes());
        }

        [Fact]
        public async Task GetCodesOfBothLogics()
        {
            var sizes = await this.codes.GetCodes("CodeSize");
            // Unlike GetCode, GetCodes leaves the seeded STD inactive.
            Assert.Equal(new[] { ("S", true, false), ("STD", false, true) }, sizes.Select(c => (c.Code, c.Active, c.SystemCode)).OrderBy(c => c.Code));
            Assert.Equal("OPEN", Assert.Single(await this.sysCodes.GetCodes("SysStatus")).Code);
            Assert.Equal(2, this.codes.GetCodes<CodeColor>().Count());
            // Cast<SysStatus> succeeding shows the Type overload returns entity instances.
            Assert.Single(this.sysCodes.GetCodes(typeof(SysStatus)).Cast<SysStatus>());
        }

        [Fact]
        public void GetCodesByTypeRefusesOtherTypes()
        {
            Assert.Throws<ArgumentException>(() => this.codes.GetCodes(typeof(Product)));
            Assert.Throws<ArgumentException>(() => this.sysCodes.GetCodes(typeof(CodeColor)));
        }

        [Fact]
        public async Task NewCodeTakesNextSequenceAndIsActive()
        {
            CodeViewModel code = await this.codes.NewCode("CodeColor");

            // Sequence 3 follows the seeded colour sequences 1 and 2.
            Assert.Equal((3, true, "Colours"), (code.Sequence, code.Active, code.TableDisplayName));
        }

        [Fact]
        public async Task ValidateGoodCode()
        {
            Assert.True((await this.codes.ValidateNewCode(Color("GREEN", "Green"), "CodeColor")).ModelState.IsValid);
            // RED passes here because ValidateCode does not check for existing codes.
            Assert.True((await this.codes.ValidateCode(Color("RED", "Red"), "CodeColor")).ModelState.IsValid);
        }

        [Fact]
        public async Task ValidationMessages()
        {
            // A single space fails the alphanumeric rule, not a required rule.
            var blank = (await this.codes.ValidateCode(Color(" ", ""), "CodeColor")).ModelState.Errors;
            Assert.Equal("Code must be alphanumeric characters only.", Assert.Single(blank["Code"]));
            Assert.Equal("Description is required.", Assert.Single(blank["Description"]));

            var tooLong = (await this.codes.ValidateCode(Color("PURPLE", new string('x', 21)), "CodeColor")).ModelState.Errors;
            Assert.Equal("Code must be 5 characters or less.", Assert.Single(tooLong["Code"]));
            Assert.Equal("Description must be 20 characters or less.", Assert.Single(tooLong["Description"]));

            // The hyphen alone is enough to fail the code.
            Assert.Equal("Code must be alphanumeric characters only.", Assert.Single((await this.codes.ValidateCode(Color("B-1", "B"), "CodeColor")).ModelState.Errors["Code"]));
            Assert.Equal("This code already exists.", Assert.Single((await this.codes.ValidateNewCode(Color("RED", "Red"), "CodeColor")).ModelState.Errors["Code"]));

            var unknown = await this.codes.ValidateNewCode(Color("GREEN", "Green"), "CodeShape");
            // An unknown table leaves TableType null and reports under the key Table.
            Assert.Null(unknown.TableType);
            Assert.Equal("Table not found.", Assert.Single(unknown.ModelState.Errors["Table"]));
        }

        [Fact]
        public async Task AddCodeThenGetCode()
        {
            await this.codes.AddCode(Color("GREEN", "Green"));

            CodeListViewModel code = await this.codes.GetCode("CodeColor", "GREEN");
            Assert.Equal(("Green", 5), (code.Description, code.Sequence));
            // GetCode's result is a CodeViewModel at run time, which carries the table's display
            // name.
            Assert.Equal("Colours", ((CodeViewModel)code).TableDisplayName);
        }

        [Fact]
        public async Task GetCodeReactivatesInactiveSystemCode()
        {
            Assert.True((await this.codes.GetCode("CodeSize", "STD")).Active);

            using ExampleDbContext other = new ExampleDbContext(this.fileName, "tester");
            // A separate context proves GetCode saved the reactivation rather than only changing
            // the tracked entity.
            Assert.True(other.CodeSize.Single(c => c.Code == "STD").Active);
        }

        [Fact]
        public async Task SaveCode()
        {
            await this.codes.SaveCode(Color("RED", "Scarlet"));

            using ExampleDbContext other = new ExampleDbContext(this.fileName, "tester");
            Assert.Equal("Scarlet", other.CodeColor.Single(c => c.Code == "RED").Description);
        }

        [Fact]
        public async Task DeleteCode()
        {
            await this.codes.DeleteCode("CodeColor", "BLUE");

            // Deleting makes GetCode return null rather than throw.
            Assert.Null(await this.codes.GetCode("CodeColor", "BLUE"));
        }

        [Fact]
        public async Task UnknownTableAndMissingRecord()
        {
            // Assert.ThrowsAsync<Exception> matches the exact type, so throwing any derived
            // exception here would fail these tests.
            Assert.Equal("Table not found.", (await Assert.ThrowsAsync<Exception>(() => this.codes.GetCode("CodeShape", "X"))).Message);
            Assert.Equal("Table not found.", (await Assert.ThrowsAsync<Exception>(() => this.codes.SaveCode(new CodeViewModel { Table = "CodeShape" }))).Message);
            Assert.Equal("Table not found.", (await Assert.ThrowsAsync<Exception>(() => this.codes.DeleteCode("CodeShape", "X"))).Message);
            // The system code logic does not know CodeColor.
            Assert.Equal("Table not found.", (await Assert.ThrowsAsync<Exception>(() => this.sysCodes.GetCodes("CodeColor"))).Message);
            Assert.Equal("Record not found.", (await Assert.ThrowsAsync<Exception>(() => this.codes.SaveCode(Color("GREEN", "Green")))).Message);
            Assert.Equal("Record not found.", (await Assert.ThrowsAsync<Exception>(() => this.codes.DeleteCode("CodeColor", "GREEN"))).Message);
        }

        [Fact]
        public async Task CheckNewCodeStatuses()
        {
            // The table is checked first, so an empty code still reports InvalidTableName.
            Assert.Equal(CheckNewCodeStatus.InvalidTableName, await this.codes.CheckNewCode("CodeShape", ""));
            Assert.Equal(CheckNewCodeStatus.NewCodeIsBlank, await this.codes.CheckNewCode("CodeColor", " "));
            Assert.Equal(CheckNewCodeStatus.NewCodeAlreadyExists, await this.codes.CheckNewCode("CodeColor", "RED"));
            Assert.Equal(CheckNewCodeStatus.NewCodeDoesNotExist, await this.codes.CheckNewCode("CodeColor", "GREEN"));
        }

        [Fact]
        public async Task OldValueReadLeavesOutSystemCodes()
        {
            // STD is a system code, so only S is offered as an old value.
            Assert.Equal("S", Assert.Single(await this.codes.OldValueRead("CodeSize")).Code);
        }

        [Fact]
        public async Task ChangeCodeStopsAtSqlServerQueryAndUndoesNewRow()
        {
            // The red Scarf row references RED. The SQLite provider is expected to reject a
            // statement ChangeCode runs, and the CRIMSON row it inserted must be gone afterwards.
            Exception ex = await Assert.ThrowsAsync<Exception>(() => this.codes.ChangeCode("CodeColor", "CRIMSON", "RED"));

            Assert.StartsWith("SQLite Error", ex.Message);
            using ExampleDbContext other = new ExampleDbContext(this.fileName, "tester");
            Assert.Equal(new[] { "BLUE", "RED" }, other.CodeColor.Select(c => c.Code).OrderBy(c => c));
        }

        [Fact]
        public async Task ChangeCodeRefusals()
        {
            // A new code of only a space counts as missing.
            Assert.Equal("Table name, old value, and new value are all required.", (await Assert.ThrowsAsync<Exception>(() => this.codes.ChangeCode("CodeColor", " ", "RED"))).Message);
            Assert.Equal("Nothing happened. The old code, PINK, does not exist in the system.", (await Assert.ThrowsAsync<Exception>(() => this.codes.ChangeCode("CodeColor", "ROSE", "PINK"))).Message);
            Assert.Equal("Nothing happened. The old code, STD, is a system code and cannot be changed.", (await Assert.ThrowsAsync<Exception>(() => this.codes.ChangeCode("CodeSize", "STANDARD", "STD"))).Message);

            using ExampleDbContext anonymous = new ExampleDbContext(this.fileName, null);
            // With a null UserName the rename fails with this message rather than the SQLite error
            // seen for the same change above.
            Exception ex = await Assert.ThrowsAsync<Exception>(() => new BaseCodeMaintenanceLogic<int>(anonymous).ChangeCode("CodeColor", "CRIMSON", "RED"));
            Assert.Equal("ChangeUser is not set in the database context.", ex.Message);
        }
    }
}
