using System;
using System.Xml;
using BPINTERFACES81Lib;

namespace Obnevio.BatchProcessor.ComponentModel.Annotations
{
    /// <summary>
    /// Summary description for StampAnnotation.
    /// </summary>
    public class StampAnnotation : BitmapAnnotation
    {
        /// <summary>
        /// Gets or sets whether the stamp is custom.
        /// </summary>
        /// <returns>true if the stamp is custom, false if the stamp is not custom</returns>        
        public bool IsCustomStamp { get ; set; }
        /// <summary>
        /// Returns an LfCommonStampData object containing common stamp data.
        /// </summary>
        public LfCommonStampData CommonStampData;
        
        /// <summary>
        /// Constructor for StampAnnotation object.
        /// </summary>
        public StampAnnotation()
        {
            CommonStampData = null;
            // A null CommonStampData is saved as StampData with IsNil set to 1.
            AnnotationType = BPAnnotationTypeEx.BP_ANNOTATION_TYPE_EX_STAMP;
            IsCustomStamp = false;
        }

        /// <summary>
        /// Save Stamp Annotation properties
        /// </summary>
        /// <param name="writer">IBPXMLMarkup object</param>
        [System.CLSCompliant(false)]
        protected internal override void SaveProperties(IBPXMLMarkup writer)
        {
            // Must come before base.SaveProperties, which may open child elements after which
            // attributes can no longer go on the stamp element.
            writer.WriteAttribute("IsCustom", IsCustomStamp ? "1" : "0");
            base.SaveProperties(writer);

            // StampData is always written, even when empty, so the loaders can tell a missing
            // stamp from an absent element.
            writer.WriteStartElement("StampData", "");
            if (CommonStampData != null)
            {
                CommonStampData.SaveProperties(writer);
            }
            else
            {
                writer.WriteAttribute("IsNil", "1");
            }
            writer.WriteEndElement(); // StampData
        }

        /// <summary>
        /// Load Stamp Annotation properties
        /// </summary>
        /// <param name="reader">IBPXMLMarkup object</param>
        [System.CLSCompliant(false)]
        protected internal override void LoadProperties(IBPXMLMarkup reader)
        {
            // Any value other than "0", including a missing attribute, counts as custom.
            IsCustomStamp = (reader.ReadAttribute("IsCustom") != "0");

            base.LoadProperties(reader);

            if (reader.FindElement("StampData"))
            {
                string val = reader.ReadAttribute("IsNil");
                // When IsNil is 1 CommonStampData is not reset, so a value already held is kept.
                if (val != "1")
                {
                    CommonStampData = new LfCommonStampData();
                    CommonStampData.LoadProperties(reader);
                }
            }
        }

    /// <summary>
    /// LoadProperties method
    /// </summary>
    /// <param name="reader">XmlReader Object</param>
    protected internal override void LoadProperties(XmlReader reader)
      {
      // Read first, while the reader still stands on the stamp element; the base load can move it.
      IsCustomStamp = (reader.GetAttribute("IsCustom") != "0");

      base.LoadProperties(reader);

      // this could have been called from another load annotations, so we wont descend if its not there.
      if (reader.LocalName == "StampData" || reader.ReadToDescendant("StampData"))
         {
         string val = reader.GetAttribute("IsNil");
         if (val != "1")
            {
            CommonStampData = new LfCommonStampData();
            CommonStampData.LoadProperties(reader);
            }

        // Steps past the StampData node so that the caller continues after it.
        if (reader.LocalName == "StampData")
          {
          // move past this 
          reader.Read();
          }
      }
    }
  }
}
