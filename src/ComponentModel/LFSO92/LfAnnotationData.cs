using System;

namespace Obnevio.BatchProcessor.ComponentModel.LFSO92
{
    /// <summary>
    /// Represents the information about an annotation which coordinate values and rotations do not reveal.
    /// </summary>
    public class LfAnnotationData
    {
        public int Id;
        public String Comment;
        public int PageNumber;
        public bool IsPrivate;
        public bool IsProtected;

        // XML ATTRIBUTE WRITERS/READERS
        /// <summary>
        /// Saves the properties of the annotation to the specified writer as attributes.
        /// </summary>
        /// <param name="writer">The writer with which to save the properties.</param>
        [CLSCompliant(false)]
        public void SaveProperties(BPIClientLib.IBPXMLMarkup writer)
        {
            // Every field is saved as an attribute on the current element. LoadProperties reads
            // them back by name.
            writer.WriteAttribute("Id", Id.ToString());
            writer.WriteAttribute("Comment", Comment);
            writer.WriteAttribute("PageNumber", PageNumber.ToString());
            // The private flag is stored inverted as IsPublic: a private annotation writes "0" and
            // a public one writes "1".
            writer.WriteAttribute("IsPublic", IsPrivate ? "0" : "1");
            writer.WriteAttribute("IsProtected", IsProtected ? "1" : "0");
        }


        /// <summary>
        /// Loads the properties for the LfAnnotationData from the specified reader.
        /// </summary>
        /// <param name="reader">The XML reader from which to load the properties.</param>
        [CLSCompliant(false)]
        public void LoadProperties(BPIClientLib.IBPXMLMarkup reader)
        {
            // Convert.ToInt32 turns a null string into 0 and throws FormatException on text that
            // is not a number.
            Id = Convert.ToInt32(reader.ReadAttribute("Id"));
            Comment = reader.ReadAttribute("Comment");
            PageNumber = Convert.ToInt32(reader.ReadAttribute("PageNumber"));
            // Only "0" loads as private. Any other value loads as public.
            IsPrivate = reader.ReadAttribute("IsPublic") == "0" ? true : false;
            IsProtected = reader.ReadAttribute("IsProtected") == "1" ? true : false;
        }
    }
}
