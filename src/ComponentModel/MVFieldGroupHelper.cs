using System;
using System.Collections.Generic;
using LFSO110Lib;

namespace Obnevio.BatchProcessor.ComponentModel
{
    /// <summary>
    /// Reads and writes the values of multi-value fields and of fields in a multi-value group (a
    /// table on the template). The fields of one group are kept row-aligned: an empty cell stays
    /// in its row as null.
    /// </summary>
    internal static class MVFieldGroupHelper
    {
        /// <summary>
        /// Maps every field that holds a value to its values. A grouped field gets one entry per
        /// row of its group, with null for an empty cell.
        /// </summary>
        public static Dictionary<string, List<object>> BuildExpandedFieldNameMap(ILFFieldData fieldData)
        {
            var map = new Dictionary<string, List<object>>();
            var groupOfField = new Dictionary<string, int>();
            var rowsOfGroup = new Dictionary<int, int>();
            LFTemplate template = fieldData.Template;

            for (int i = 1; i <= fieldData.FieldCount; ++i)
            {
                string fieldName = fieldData.get_FieldName(i);
                object value = fieldData.get_Field(fieldName);
                int groupId = template == null ? 0 : template.GetTemplateFieldGroupByFieldName(fieldName);
                if (groupId > 0)
                {
                    groupOfField[fieldName] = groupId;
                }

                if (value == null)
                {
                    continue;
                }

                var values = new List<object>();
                if (value is Array && !(value is byte[]))
                {
                    foreach (object item in (Array)value)
                    {
                        values.Add(item);
                    }
                }
                else
                {
                    values.Add(value);
                }

                map[fieldName] = values;
                if (groupId > 0)
                {
                    int rows;
                    rowsOfGroup.TryGetValue(groupId, out rows);
                    rowsOfGroup[groupId] = Math.Max(rows, values.Count);
                }
            }

            // Pad the grouped fields to the row count of their group.
            foreach (KeyValuePair<string, int> grouped in groupOfField)
            {
                int rows;
                if (!rowsOfGroup.TryGetValue(grouped.Value, out rows))
                {
                    continue;
                }

                List<object> values;
                if (!map.TryGetValue(grouped.Key, out values))
                {
                    values = new List<object>();
                    map[grouped.Key] = values;
                }

                while (values.Count < rows)
                {
                    values.Add(null);
                }
            }

            return map;
        }

        /// <summary>
        /// Sets the values of a field that belongs to a group, one per row, an empty value leaving
        /// its cell empty. Returns false, setting nothing, for a field outside any group.
        /// </summary>
        public static bool SetExpandedFieldValues(string fieldName, object[] values, ILFFieldData fieldData)
        {
            LFTemplate template = fieldData.Template;
            if (template == null || template.GetTemplateFieldGroupByFieldName(fieldName) <= 0)
            {
                return false;
            }

            object[] row = new object[values == null ? 0 : values.Length];
            for (int i = 0; i < row.Length; i++)
            {
                row[i] = (values[i] as string) == string.Empty ? null : values[i];
            }

            fieldData.set_Field(fieldName, row.Length == 0 ? null : row);
            return true;
        }
    }
}
