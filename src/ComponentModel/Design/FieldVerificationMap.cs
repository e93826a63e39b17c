/*
 * Tracks, per field name, the verification marks that are still outstanding. Setting a mark with
 * status Verified removes it, while any other status adds or replaces it by mark id, so a field
 * with no marks left counts as verified. IsFieldVerified first prunes marks whose ids are no
 * longer registered with FieldVerificationManager, then decides. The XML methods work one field at
 * a time and hand the mark list to FieldVerificationMarkMap.
 */
using Obnevio.Collections;
using Obnevio.Serialization;
using System;
using System.Collections.Generic;
using System.Xml;

namespace Obnevio.BatchProcessor.ComponentModel.Design
{
    public class FieldVerificationMap : DictionaryBase<string, FieldVerificationMarkMap>
    {
        private static List<string> emptyUnverifiedList = new List<string>();

        public FieldVerificationMap()
        {
        }

        public FieldVerificationMap(FieldVerificationMap copy)
        {
            this.Assign(copy);
        }

        public static IEnumerable<string> EmptyUnverifiedList => (IEnumerable<string>)emptyUnverifiedList;

        /// <summary>
        /// Counts every field entry, including fields whose mark maps have become empty.
        /// </summary>
        public int Count => this.InternalStore.Count;

        /// <summary>
        /// Builds a new list on each call, holding only the fields that have at least one mark.
        /// </summary>
        public IEnumerable<string> UnverifiedFields
        {
            get
            {
                List<string> list = new List<string>();
                foreach (KeyValuePair<string, FieldVerificationMarkMap> keyValuePair in this.InternalStore)
                {
                    if (keyValuePair.Value.Count > 0)
                        list.Add(keyValuePair.Key);
                }
                return (IEnumerable<string>)list;
            }
        }

        public void SetVerificationMark(string fieldName, FieldVerificationMark mark)
        {
            // The field's map is created even when the mark is being removed. This can leave an
            // empty entry, which UnverifiedFields and WriteXml skip.
            if (!this.InternalStore.ContainsKey(fieldName))
                this.InternalStore[fieldName] = new FieldVerificationMarkMap();
            FieldVerificationMarkMap verificationMarkMap = this.InternalStore[fieldName];
            if (mark.Status == FieldVerificationStatus.Verified)
                verificationMarkMap.RemoveMark(mark);
            else
                verificationMarkMap.AddMark(mark);
        }

        public void SetVerificationMark(
          string fieldName,
          string markId,
          string reason,
          FieldVerificationStatus status)
        {
            FieldVerificationMark mark = new FieldVerificationMark(markId, reason, status);
            this.SetVerificationMark(fieldName, mark);
        }

        public virtual void RemoveField(string fieldName) => this.InternalStore.Remove(fieldName);

        /// <summary>
        /// Copies only fields with marks, each into a mark map of its own, so later changes on one
        /// map leave the other alone; Add throws if a field is already present.
        /// </summary>
        public virtual void Assign(FieldVerificationMap copy)
        {
            foreach (string unverifiedField in copy.UnverifiedFields)
            {
                this.InternalStore.Add(unverifiedField, new FieldVerificationMarkMap());
                // Marks are routed through SetVerificationMark, so any mark with status Verified
                // is dropped rather than copied.
                this.Assign(unverifiedField, copy.InternalStore[unverifiedField]);
            }
        }

        /// <summary>
        /// A field with no entry counts as verified. Example: the field has marks "a" and "b", and
        /// only "a" is registered and alive. Verify removes "b", one mark remains, and the result
        /// is false.
        /// </summary>
        public bool IsFieldVerified(string fieldName)
        {
            bool flag = true;
            FieldVerificationMarkMap verificationMarkMap;
            if (!this.InternalStore.TryGetValue(fieldName, out verificationMarkMap))
                return flag;
            // Verify removes marks from this map for good, so this query also changes the map's
            // state.
            verificationMarkMap.Verify();
            return verificationMarkMap.Count == 0;
        }

        /// <summary>
        /// Checks the stored marks only. Unlike IsFieldVerified, it does not prune unregistered
        /// ones.
        /// </summary>
        public bool HasVerificationMark(string fieldName, string markId)
        {
            FieldVerificationMarkMap verificationMarkMap;
            return this.InternalStore.TryGetValue(fieldName, out verificationMarkMap) && verificationMarkMap.ContainsMark(markId);
        }

        /// <summary>
        /// Writes nothing for an unknown field or one with no marks, so a ValidationMarks element
        /// appears only for fields that have marks.
        /// </summary>
        public void WriteXml(string field, XmlWriter writer, IServiceProvider provider)
        {
            FieldVerificationMarkMap verificationMarkMap;
            if (!this.InternalStore.TryGetValue(field, out verificationMarkMap) || verificationMarkMap.Count <= 0)
                return;
            verificationMarkMap.WriteXml(writer, provider);
        }

        public void ReadXml(
          string fieldName,
          XmlReader reader,
          Version version,
          IServiceProvider provider)
        {
            // The mark map is read in full before it is added under fieldName.
            FieldVerificationMarkMap mark = new FieldVerificationMarkMap();
            mark.ReadXml(reader, version, provider);
            this.InternalStore.Add(fieldName, mark);
        }

        public void Assign(string fieldName, FieldVerificationMarkMap markMap)
        {
            // The FieldVerificationMark objects are added as they are, not copied.
            IDictionary<string, FieldVerificationMark> dictionary = (IDictionary<string, FieldVerificationMark>)markMap;
            foreach (string key in (IEnumerable<string>)dictionary.Keys)
                this.SetVerificationMark(fieldName, dictionary[key]);
        }
    }
}
