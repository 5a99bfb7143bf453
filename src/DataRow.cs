/*
 * Column-to-value dictionary whose indexer returns null for a missing column instead of throwing,
 * and whose setter adds or overwrites.
 */
using System.Collections.Generic;

public class DataRow : Dictionary<string, object> {
    public object this [string column] {
        get {
            if (ContainsKey(column)) {
                return base[column];
            }
            return null;
        }
        set {
            if (ContainsKey(column)) {
                base[column] = value;
            } else {
                Add(column, value);
            }
        }
    }
}
