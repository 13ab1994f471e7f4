/*
 * Declares lookups of string cells in a table by row key and column name.
 */
using System.Collections.Generic;

public interface IResTable
{
	string[] GetCol(string columnName);

	string Get(string key, string columnName);

	/// <summary>
	/// Because columnName is params, callers can pass several column names directly.
	/// </summary>
	string[] GetRow(string key, params string[] columnName);

	string[] GetRowAll(string key);

	bool GetRowAll(string key, List<string> row, List<string> colNameOfRow);

	bool HasKey(string key);
}
