/*
 * Flat record implementing ISysCode, excluded from Entity Framework table mapping by NotMapped.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Talrenia.Common.Models;

namespace Talrenia.CodeMaintenance.ViewModels
{
	[NotMapped]
	public class SysCodeViewModel : ISysCode
	{
		public string Description { get; set; }
		/// <summary>
		/// Starts as an empty string rather than null.
		/// </summary>
		public string SysValue { get; set; } = "";
		public bool Active { get; set; }
		public bool SystemCode { get; set; }
		public int Sequence { get; set; }
	}
}
