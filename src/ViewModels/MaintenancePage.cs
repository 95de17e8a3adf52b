/*
 * Holds one maintenance page's category, code page, names, key, sort order and description-only
 * edit flag.
 */
using System;
using Talrenia.Common.Models;
using Talrenia.CodeMaintenance.Models;

namespace Talrenia.CodeMaintenance.ViewModels
{
	/// <summary>
	/// TKey must be a value type with equality, such as int or Guid.
	/// </summary>
	public class MaintenancePage<TKey> : IMaintenancePage<TKey> where TKey : struct, IEquatable<TKey>
	{
		public string Category { get; set; }
		public string CodePage { get; set; }
		public string DisplayName { get; set; }
		public TKey IDMaintenancePage { get; set; }
		public bool OnlyEditDescription { get; set; }
		public int Sequence { get; set; }
		public string TableName { get; set; }
	}
}
