using System;

namespace Obnevio.BatchProcessor.ComponentModel.LFSO92
{
    /// <summary>
    /// Represents the information about a common stamp such as a name, whether it is public, and the owner.
    /// </summary>
    public class LfCommonStampData
    {
        public int Id;
        public String Name;
        public bool IsPublic;
        public String Repository;
        public String Owner;

        /// <summary>
        /// Saves the properties of the LfCommonStampData to the given writer.
        /// </summary>
        /// <param name="writer">The writer with which to save the properties.</param>
        [CLSCompliant(false)]
        public virtual void SaveProperties(BPIClientLib.IBPXMLMarkup writer)
        {
            writer.WriteAttribute("Id", Id.ToString());
            writer.WriteAttribute("Repository", Repository);
            // Unlike LfAnnotationData, IsPublic is written as is here: "1" for public, "0"
            // otherwise.
            writer.WriteAttribute("IsPublic", IsPublic ? "1" : "0");
            writer.WriteAttribute("Name", Name);
            writer.WriteAttribute("Owner", Owner);
        }

        /// <summary>
        /// Loads the properties for the LfCommonStampData from the specified reader.
        /// </summary>
        /// <param name="reader">The XML reader from which to load the properties.</param>
        [CLSCompliant(false)]
        public virtual void LoadProperties(BPIClientLib.IBPXMLMarkup reader)
        {
            // Attributes are read by name, so they need not come in the order SaveProperties
            // writes them. Only "1" loads as public.
            Id = System.Convert.ToInt32(reader.ReadAttribute("Id"));
            Repository = reader.ReadAttribute("Repository");
            IsPublic = reader.ReadAttribute("IsPublic") == "1" ? true : false;
            Owner = reader.ReadAttribute("Owner");
            Name = reader.ReadAttribute("Name");
        }
    }
}
