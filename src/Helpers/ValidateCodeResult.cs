/*
 * Pairs the validation state with the table class it was checked against, so callers get both from
 * one name-based validation call.
 */
using Talrenia.Common.Models;

namespace Talrenia.CodeMaintenance.Helpers;
public class ValidateCodeResult
{
    public Common.Validation.ModelStateTracker ModelState { get; set; }

    public Type TableType { get; set; }

    public ValidateCodeResult(Common.Validation.ModelStateTracker modelStateTracker, Type type)
    {
        ModelState = modelStateTracker;
        TableType = type;
    }
}
