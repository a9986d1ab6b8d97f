/*
 * An in-memory table made of a column-name list and DataRow rows; AddRow pairs values with columns
 * by position.
 */
using System;
using System.Collections.Generic;

public class DataTable
{
    public DataTable()
    {
        Columns = new List<string>();
        Rows = new List<DataRow>();
    }
    public List<string> Columns { get; set; }
    public List<DataRow> Rows { get; set; }

    public DataRow this[int row]
    {
        get
        {
            return Rows[row];
        }
    }

    /// <summary>
    /// The value count must equal the column count, otherwise IndexOutOfRangeException is thrown; a
    /// repeated column name keeps the later value.
    /// </summary>
    public void AddRow(object[] values)
    {
        if (values.Length != Columns.Count)
        {
            throw new IndexOutOfRangeException("The number of values in the row must match the number of column");
        }
        DataRow row = new DataRow();
        for (int i = 0; i < values.Length; i++)
        {
            row[Columns[i]] = values[i];
        }
        Rows.Add(row);
    }
}
