using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;

using SQLite;
#if UNITY_EDITOR || UNITY_STANDALONE
using Mono.Data.Sqlite;
#endif

public class DataTable
{
	public DataTable ()
	{
		Columns = new List<string> ();
		Rows = new List<DataRow> ();
	}

	public List<string> Columns { get; set; }
	public List<DataRow> Rows { get; set; }
	public DataRow this [int row] {
		get { 
			return Rows [row];
		}
	}

	public void AddRow (object[] values)
	{
		if (values.Length != Columns.Count) {
			throw new IndexOutOfRangeException ("The number of values in the row must match the number of column");
		}

		DataRow newRow = new DataRow ();
		for (var i = 0; i < values.Length; i++) {
			newRow [Columns [i]] = values [i];

		}
		Rows.Add (newRow);
	}
}
