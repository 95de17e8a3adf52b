/*
 * Runs a console walk-through of the code maintenance logic over a freshly seeded example.db. One
 * logic covers the code tables and one covers the system code tables, both sharing one context.
 * The program lists pages, tables and codes. It then takes a GREEN colour through creation,
 * validation, add, read, save and delete, checks candidate new codes, and tries two code renames.
 * The steps depend on their order: GREEN must be added before it is read and deleted before
 * CheckNewCode, which therefore reports it as absent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Talrenia.CodeMaintenance.Helpers;
using Talrenia.CodeMaintenance.ViewModels;
using Talrenia.Common.Models;

namespace Talrenia.CodeMaintenance.Example
{
    public static class Program
    {
        public static async Task Main()
        {
            using ExampleDbContext db = ExampleDbContext.CreateFresh("example.db", "example");
            // Both logics share one context and so one connection and change tracker; the tests
            // show this one sees CodeColor, CodeSize and SysStatus, and the next only SysStatus.
            BaseCodeMaintenanceLogic<int> codes = new BaseCodeMaintenanceLogic<int>(db);
            BaseSysCodeLogic<int> sysCodes = new BaseSysCodeLogic<int>(db);

            foreach (MaintenancePage<int> page in codes.MaintenancePages)
            {
                Console.WriteLine($"Page: {page.TableName} \"{page.DisplayName}\" sequence {page.Sequence} category \"{page.Category}\"");
            }
            Console.WriteLine("Code tables: " + string.Join(", ", codes.GetTableTypes().Select(t => t.Name)));
            Console.WriteLine("System code tables: " + string.Join(", ", sysCodes.GetTableTypes().Select(t => t.Name)));
            Print("GetCodes(CodeSize)", await codes.GetCodes("CodeSize"));
            Print("System GetCodes(SysStatus)", await sysCodes.GetCodes("SysStatus"));
            Console.WriteLine("GetCodes<CodeColor>(): " + string.Join(", ", codes.GetCodes<CodeColor>().Select(c => c.Code)));
            // The Type overload returns untyped entities, hence the Cast; the tests show it throws
            // ArgumentException for a type outside the logic's tables.
            Console.WriteLine("GetCodes(typeof(SysStatus)): " + string.Join(", ", sysCodes.GetCodes(typeof(SysStatus)).Cast<ICode>().Select(c => c.Code)));

            // The tests expect sequence 3 after the two seeded colours, and active true; Table is
            // filled here, which AddCode and SaveCode later rely on.
            CodeViewModel green = await codes.NewCode("CodeColor");
            Console.WriteLine($"NewCode: table {green.Table} \"{green.TableDisplayName}\" sequence {green.Sequence} active {green.Active}");
            green.Code = "GREEN";
            green.Description = "Green";
            Console.WriteLine("ValidateNewCode GREEN: " + Errors(await codes.ValidateNewCode(green, "CodeColor")));
            // A blank code fails as non-alphanumeric, and the missing description is reported as
            // required.
            Console.WriteLine("ValidateCode blank: " + Errors(await codes.ValidateCode(new CodeViewModel { Code = " " }, "CodeColor")));
            // The hyphen fails the alphanumeric rule and 21 characters exceed the description's
            // limit of 20.
            Console.WriteLine("ValidateCode B-1, too long description: " + Errors(await codes.ValidateCode(new CodeViewModel { Code = "B-1", Description = new string('x', 21) }, "CodeColor")));
            // PURPLE has 6 characters against a limit of 5; ValidateCode checks only format, while
            // ValidateNewCode also refuses existing codes such as RED.
            Console.WriteLine("ValidateCode PURPLE: " + Errors(await codes.ValidateCode(new CodeViewModel { Code = "PURPLE", Description = "Purple" }, "CodeColor")));
            Console.WriteLine("ValidateNewCode RED: " + Errors(await codes.ValidateNewCode(new CodeViewModel { Code = "RED", Description = "Red" }, "CodeColor")));
            // An unknown table yields a single error under the key Table.
            Console.WriteLine("ValidateCode unknown table: " + Errors(await codes.ValidateCode(green, "CodeShape")));

            await codes.AddCode(green);
            CodeListViewModel added = await codes.GetCode("CodeColor", "GREEN");
            Console.WriteLine($"AddCode then GetCode: {added.Code} \"{added.Description}\" sequence {added.Sequence}");
            // STD is seeded inactive, but as a system code it is expected to come back active, and
            // stored that way.
            CodeListViewModel standard = await codes.GetCode("CodeSize", "STD");
            Console.WriteLine($"GetCode system code STD: active {standard.Active}");
            green.Description = "Leaf green";
            await codes.SaveCode(green);
            Console.WriteLine("SaveCode: " + (await codes.GetCode("CodeColor", "GREEN")).Description);
            await codes.DeleteCode("CodeColor", "GREEN");
            // GetCode returns null for a missing row, whereas SaveCode and DeleteCode throw.
            Console.WriteLine("DeleteCode, then GetCode: " + ((await codes.GetCode("CodeColor", "GREEN")) == null ? "none" : "still there"));

            // Expected results are InvalidTableName for the unknown table, NewCodeAlreadyExists
            // for RED and NewCodeDoesNotExist for the deleted GREEN.
            foreach ((string table, string code) in new[] { ("CodeShape", "X"), ("CodeColor", ""), ("CodeColor", "RED"), ("CodeColor", "GREEN") })
            {
                Console.WriteLine($"CheckNewCode({table}, \"{code}\"): {await codes.CheckNewCode(table, code)}");
            }
            // System codes are expected to be left out, so only S should print.
            Print("OldValueRead(CodeSize)", await codes.OldValueRead("CodeSize"));

            // STD is refused as a system code; RED to CRIMSON is expected to fail on SQLite with
            // the new row undone. The catch keeps the loop going so both outcomes print.
            foreach ((string table, string newCode, string oldCode) in new[] { ("CodeSize", "STANDARD", "STD"), ("CodeColor", "CRIMSON", "RED") })
            {
                try
                {
                    Console.WriteLine($"ChangeCode {oldCode} to {newCode}: " + await codes.ChangeCode(table, newCode, oldCode));
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"ChangeCode {oldCode} to {newCode} refused: {ex.Message}");
                }
            }
            Print("Colours after ChangeCode", await codes.GetCodes("CodeColor"));
        }

        private static void Print(string title, List<CodeListViewModel> list)
        {
            Console.WriteLine(title + ": " + string.Join(", ", list.Select(c => $"{c.Code} \"{c.Description}\" (active {c.Active}, system {c.SystemCode}, sequence {c.Sequence})")));
        }

        /// <summary>
        /// Flattens the error dictionary to "key: message" pairs joined by "; ", for example
        /// "Table: Table not found." for an unknown table.
        /// </summary>
        private static string Errors(ValidateCodeResult result)
        {
            return result.ModelState.IsValid ? "valid"
                : string.Join("; ", result.ModelState.Errors.SelectMany(e => e.Value.Select(message => e.Key + ": " + message)));
        }
    }
}
