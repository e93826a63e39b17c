using System;
using System.Collections.Generic;
using System.Linq;

namespace Obnevio.BatchProcessor.ComponentModel
{
    /// <summary>
    /// Provides methods for checking if values differ and for collecting field data from a collection of fields.
    /// </summary>
    public static class FieldValueUtility
    {
        /// <summary>
        /// Determines if two values are different.
        /// </summary>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        /// <returns></returns>
        public static bool FieldValueDiffers(object oldValue, object newValue)
        {
            // bIsEqual is set on every branch below, and the method returns its negation.
            bool bIsEqual;

            //test for null, it's different if one value is null and the other isn't
            //null values should not be allowed any more, but we may get this from some
            //versions, probably better to keep for now.
            bool bIsOldEmpty = IsEmpty(oldValue);
            // Empty means null, "", a zero-length array, or a one-element array holding null or
            // "".
            bool bIsNewEmpty = IsEmpty(newValue);

            // Two empty values of different kinds count as unchanged. For example, null and new
            // object[] { "" } do not differ.
            if (bIsOldEmpty && bIsNewEmpty)
            {
                //they are both empty
                return false;
            }
            // When exactly one side is empty, the values differ without further checks, so the
            // branches below only ever see non-empty values.
            if (bIsOldEmpty || bIsNewEmpty)
            {
                //one is empty the other isn't.
                return true;
            }

            // Boxed value types use Equals, which also checks the type, so a boxed int 5 and a
            // boxed long 5 count as different.
            if (newValue is ValueType)
            {
                bIsEqual = newValue.Equals(oldValue);
            }
            else if (newValue is Array && oldValue is Array)
            {
                // Arrays of different lengths differ without any element being compared.
                if (((Array)newValue).Length != ((Array)oldValue).Length)
                {
                    bIsEqual = false;
                }
                else
                {
                    bIsEqual = true;
                    // The loop condition tests bIsEqual, so it stops at the first mismatched
                    // element.
                    for (int oldIndex = 0, oldLength = ((Array)oldValue).Length;
                         oldIndex < oldLength && bIsEqual;
                         oldIndex++)
                    {
                        //NullReferenceExceptions were occurring when the values
                        //were accessed directly, since under certain circumstances
                        //they were not yet initialized.  The solution was to immediately
                        //assign the values to variables, in this case oldArrayValue
                        //and newArrayValue.
                        object oldArrayValue = ((Array)oldValue).GetValue(oldIndex);
                        object newArrayValue = ((Array)newValue).GetValue(oldIndex);

                        // A null element matches only another null element.
                        if (oldArrayValue == null)
                        {
                            if (newArrayValue != null)
                            {
                                bIsEqual = false;
                            }
                            else
                            {
                                //bIsEqual remains the same value
                                bIsEqual = bIsEqual;
                            }
                        }
                        else
                        {
                            if (newArrayValue != null)
                            {
                                // Elements are compared with Equals, so nested arrays inside the
                                // elements compare by reference.
                                bIsEqual &= oldArrayValue.Equals(newArrayValue);
                            }
                            else
                            {
                                bIsEqual = false;
                            }
                        }
                    }
                }
            }
            else if (oldValue != null)
            {
                // A string compared with a string[] reaches this branch and counts as different
                // unless Equals says otherwise.
                bIsEqual = oldValue.Equals(newValue);
            }
            else
            {
                bIsEqual = (oldValue == newValue);
            }

            return !bIsEqual;
        }

        /// <summary>
        /// Determines if a field value is empty.
        /// </summary>
        /// <param name="value">The field value.</param>
        /// <returns></returns>
        public static bool IsEmpty(object value)
        {
            if (value == null || (value is String && (((String)value) == String.Empty)) || (value is Array && ((Array)value).Length == 0))
            {
                return true;
            }

            if (value is Array)
            {
                Array arrayValue = value as Array;

                // Only a single-element array of null or "" is empty. { "", "" } is not.
                if (arrayValue.Length == 0
                    || (arrayValue.Length == 1 && arrayValue.GetValue(0) == null)
                    || (arrayValue.Length == 1 && arrayValue.GetValue(0) is String && ((String)arrayValue.GetValue(0) == string.Empty)))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Determines if values are equal
        /// </summary>
        /// <param name="fieldData">field value store </param>
        /// <param name="formFieldData">field value(s)</param>
        /// <param name="fieldProp">properties of the field definition</param>
        /// <param name="index">index of field value collection</param>
        /// <param name="forceBlank">force to clear</param>
        /// <returns>true if values are equal; otherwise, false.</returns>
        public static bool SetChildData(FieldValueStore fieldData, IList<string> formFieldData, FieldProperties fieldProp, int index, bool forceBlank = false)
        {
            // Contains key  & value != null;
            List<object> rValue = null;
            // Only a stored, non-null entry can take the early "unchanged" return.
            if (fieldData.ContainsField(fieldProp.Name) && fieldData[fieldProp.Name] != null)
            {
                bool exist = false;
                // The stored values are copied into a new list before they are checked.
                rValue = new List<object>(fieldData[fieldProp.Name]);
                int i = 0;
                foreach (object oValue in rValue)
                {
                    // i starts at 0 and only grows, so only the element at index is checked. With
                    // index -1 no element is checked, exist stays false, and the early return is
                    // never taken.
                    if (i == -1 || i == index)
                    {
                        if (oValue is string)
                        {
                            string sValue = (string)oValue;
                            // The stored value must still appear in the new list; otherwise the
                            // field is updated below.
                            if (!formFieldData.Contains(sValue))
                            {
                                exist = false;
                                break;
                            }
                            else
                            {
                                exist = true;
                            }

                        }
                    }
                    i++;
                }

                // Returns true only when the stored value is still allowed and the cached list
                // holds the same count and members as the new one.
                if (exist && CompareLists(fieldProp.ListValues, formFieldData))
                {
                    return true;
                }
            }
            // The cached list is replaced before the stored value is adjusted against it.
            fieldProp.ListValues = formFieldData;

            // A lone choice is filled in only when nothing is stored yet and forceBlank is false.
            if (formFieldData.Count == 1 && !forceBlank && (rValue == null || rValue.Count == 0))
            {
                fieldData[fieldProp.Name] = new object[] { formFieldData[0] };
            }
            else
            {
                // The whole field is cleared, not only the entry at index, when the value at index
                // is no longer in the new list.
                if (rValue != null && formFieldData.Count > 0 && index > -1)
                {
                    if (rValue.Count > index)
                    {
                        object oValue = rValue[index];
                        if (oValue != null && !formFieldData.Contains(oValue.ToString()))
                        {
                            fieldData[fieldProp.Name] = null;
                        }
                    }
                }
                else if (forceBlank)
                {
                    // forceBlank clears the field only when no index check could be made above.
                    fieldData[fieldProp.Name] = null;
                }
            }
            // false means the list or the stored value may have changed.
            return false;
        }

        /// <summary>
        /// Collects field values for a FieldDefinition's FormFieldDefinition's dependent fields.
        /// </summary>
        /// <param name="fieldData">Field Value Store</param>
        /// <param name="template">The template of the FieldDefinition.</param>
        /// <param name="formField">The FormFieldDefinition of FieldDefinition to collect fields for.</param>
        /// <param name="formFieldData">The field value collection.</param>
        /// <param name="index">The index of the FormFieldDefinition's fieldValue collection.</param>
        /// <returns>Returns a dictionary with Field definition associated with its data.</returns>
        public static Dictionary<string, object> CollectFormFieldData(FieldValueStore fieldData, TemplateProperties template, FieldProperties formField, object[] formFieldData, int index)
        {
            Dictionary<string, object> requiredFields = new Dictionary<string, object>();

            bool containsTokens = false;
            // Any string value that contains tokens stops collection.
            if (formFieldData != null && formFieldData.Length > 0)
            {
                for (int i = 0; i < formFieldData.Length && !containsTokens; i++)
                {
                    if (formFieldData[i] is string)
                    {
                        containsTokens = TokenParser.HasTokens((string)formFieldData[i]);
                    }
                }
            }
            // A tokenized value yields an empty dictionary, the same result as when no parent
            // group matches.
            if (containsTokens)
            {
                return requiredFields;
            }

            bool groupMatches;
            groupMatches = false;

            // This query is deferred and is re-evaluated on every Any call in the loop.
            IEnumerable<FieldProperties> parentFields = from f in template.Fields where f.IsParentFormField == true select f;

            // The field's own value is taken from index if it is in range, else from the first
            // value, else "".
            if (index > -1 && formFieldData != null && index < formFieldData.Length)
            {
                requiredFields.Add(formField.Name, formFieldData[index]);
            }
            else if (formFieldData != null && formFieldData.Length > 0)
            {
                requiredFields.Add(formField.Name, formFieldData[0]);
            }
            else
            {
                requiredFields.Add(formField.Name, string.Empty);
            }

            // An empty store counts as a match, so only the field's own entry is returned.
            groupMatches = (fieldData.FieldCount == 0);

            if (fieldData.FieldCount > 0)
            {
                foreach (KeyValuePair<string, object[]> kvp in fieldData)
                {
                    // Only parent form fields are collected. The field's own name is skipped
                    // because it was already added above.
                    if (parentFields.Any(f => f.Name == kvp.Key))
                    {
                        if (kvp.Key != formField.Name)
                        {
                            // The same index rule as for the field's own value applies: index if
                            // in range, else the first value, else "".
                            if (index > -1 && kvp.Value != null && index < kvp.Value.Length)
                            {
                                requiredFields.Add(kvp.Key, kvp.Value[index]);
                            }
                            else if (kvp.Value != null && kvp.Value.Length > 0)
                            {
                                requiredFields.Add(kvp.Key, kvp.Value[0]);
                            }
                            else
                            {
                                requiredFields.Add(kvp.Key, string.Empty);
                            }
                        }
                        if (!groupMatches)
                        {
                            groupMatches = true;
                        }
                    }
                }
                // A non-empty store with no parent field in it returns an empty dictionary.
                if (!groupMatches)
                {
                    return new Dictionary<string, object>();
                }
            }
            return requiredFields;
        }

        private static bool CompareLists(IEnumerable<string> fieldDefList, IList<string> formFieldList)
        {
            // Lists must have equal counts, and every definition value must appear in the form
            // list. Duplicates are not counted, so { "a", "a" } matches { "a", "b" }.
            if (fieldDefList == null || formFieldList == null || fieldDefList.Count() != formFieldList.Count)
            {
                return false;
            }

            foreach (string sValue in fieldDefList)
            {
                if (!formFieldList.Contains(sValue))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
