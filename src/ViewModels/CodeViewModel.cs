/*
 * Adds the owning table, its display name and a description-only edit flag to the code record.
 */
namespace Talrenia.CodeMaintenance.ViewModels
{
	public class CodeViewModel : CodeListViewModel
	{
		public string Table { get; set; } = "";
		public string TableDisplayName { get; set; }
		public bool OnlyEditDescription { get; set; }
	}
}
