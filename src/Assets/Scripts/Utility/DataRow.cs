/*
 * A string-keyed row whose indexer does not throw on a missing column.
 */
using System.Collections.Generic;

public class DataRow : Dictionary<string, object>
{
    /// <summary>
    /// Reading an absent column returns null; writing one adds it, otherwise overwrites.
    /// </summary>
    public object this[string column]
    {
        get
        {
            if (base.ContainsKey(column))
            {
                return base[column];
            }
            else
            {
                return null;
            }
        }
        set
        {
            if (base.ContainsKey(column))
            {
                base[column] = value;
            }
            else
            {
                base.Add(column, value);
            }
        }
    }
}
