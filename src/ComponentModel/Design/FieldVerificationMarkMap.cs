/*
 * Holds one field's verification marks keyed by mark id, so adding a mark whose id already exists
 * replaces the old one. ReadXml and WriteXml handle a ValidationMarks element that wraps one
 * ValidationMark element per mark. Verify prunes marks whose ids FieldVerificationManager no
 * longer reports as registered.
 */
using Obnevio.Collections;
using Obnevio.Serialization;
using System;
using System.Collections.Generic;
using System.Xml;

namespace Obnevio.BatchProcessor.ComponentModel.Design
{
    public class FieldVerificationMarkMap : DictionaryBase<string, FieldVerificationMark>
    {
        public int Count => this.InternalStore.Count;

        public void AddMark(FieldVerificationMark mark)
        {
            this.InternalStore[mark.MarkId] = mark;
        }

        public void RemoveMark(string markId) => this.InternalStore.Remove(markId);

        public void RemoveMark(FieldVerificationMark mark)
        {
            this.InternalStore.Remove(mark.MarkId);
        }

        public bool ContainsMark(string markId) => this.InternalStore.ContainsKey(markId);

        public void WriteXml(XmlWriter writer, IServiceProvider provider)
        {
            // The wrapper element is written even when the map is empty.
            writer.WriteStartElement("ValidationMarks");
            foreach (KeyValuePair<string, FieldVerificationMark> keyValuePair in this.InternalStore)
                keyValuePair.Value.WriteXml(writer, provider);
            writer.WriteEndElement();
        }

        public void ReadXml(XmlReader reader, Version version, IServiceProvider provider)
        {
            // The map is cleared first, so a reader that is not on ValidationMarks leaves it
            // empty.
            this.Clear();
            if (!(reader.Name == "ValidationMarks"))
                return;
            if (reader.IsEmptyElement)
            {
                reader.Read();
            }
            else
            {
                // Each FieldVerificationMark constructor reads its element and advances; the loop
                // ends when the closing ValidationMarks tag is reached. Whitespace between the marks
                // is passed over.
                reader.Read();
                reader.MoveToContent();
                do
                {
                    FieldVerificationMark mark = new FieldVerificationMark(reader, version, provider);
                    this.AddMark(mark);
                    reader.MoveToContent();
                }
                while (reader.Name != "ValidationMarks");
                reader.ReadEndElement();
            }
        }

        internal void Verify()
        {
            // Iterates over a copy of the keys, because removing entries from a dictionary while
            // enumerating its own key collection throws.
            foreach (string key in new List<string>((IEnumerable<string>)this.InternalStore.Keys))
            {
                if (!FieldVerificationManager.IsRegistered(key))
                    this.InternalStore.Remove(key);
            }
        }
    }
}
