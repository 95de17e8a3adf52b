using System;

namespace Talrenia.CodeMaintenance.ViewModels
{
	/// <summary>
	/// Describes the maintenance page of a code table entity; Hidden leaves the table out of code
	/// maintenance.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class MaintenancePageAttribute : Attribute
	{
		public bool Hidden { get; set; }
		public string DisplayName { get; set; }
		public int Sequence { get; set; }
		public bool OnlyEditDescription { get; set; }
		public string Category { get; set; }
		public string CodePage { get; set; }
	}
}
