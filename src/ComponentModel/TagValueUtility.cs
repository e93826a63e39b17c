using System;
using Obnevio.Api.Errors;
using Obnevio.Collections;
using Obnevio.Serialization;
using System.Xml;

namespace Obnevio.BatchProcessor.ComponentModel
{
    public static class TagValueUtility
    {
        /// <summary>
        /// Checks two Tuple with a TagProperties first key, a boolean as a second key, and a string as 
        /// third.
        /// </summary>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        /// <returns>Returns true if the string / boolean values are different</returns>
        public static bool CheckIfTagValueDiffers(Obnevio.Collections.Tuple<TagProperties, bool, string> oldValue, Obnevio.Collections.Tuple<TagProperties, bool, string> newValue)
        {
            if (oldValue == null)
                throw new ArgumentNullException("oldValue");
            if (newValue == null)
                throw new ArgumentNullException("newValue");

            // When either tag is null, the values are reported as equal and no exception is
            // thrown.
            if ((newValue.First == null) || (oldValue.First == null))
            {
                return false;
            }

            if (!oldValue.First.Equals(newValue.First))
            {
                throw new ArgumentException("Can only compare two tag values of the same tag.");
            }

            // The second and third items are compared by value, since string != in C# compares
            // contents.
            return ((oldValue.Second != newValue.Second) || (oldValue.Third != newValue.Third));
        }

        public static void WriteEmptyStore(XmlWriter writer, IServiceProvider provider)
        {
            // This writes the same empty TagValues element that WriteXml writes for a store with
            // no tags.
            writer.WriteStartElement("TagValues");
            writer.WriteEndElement();
        }
    }
}
