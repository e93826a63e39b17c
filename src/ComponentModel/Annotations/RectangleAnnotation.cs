using System;
using System.Drawing;
using System.Xml.XPath;
using System.Xml;
using BPINTERFACES81Lib;

namespace Obnevio.BatchProcessor.ComponentModel.Annotations
{
    /// <summary>
    /// Summary description for RectangleAnnotation.
    /// </summary>
    public class RectangleAnnotation:TextboxAnnotation
    {
        /// <summary>
        /// Rectangular corners (Box_Style 0) until set.
        /// </summary>
        private int boxStyle = 0;

        /// <summary>
        /// RectangleAnnotation Constructor
        /// </summary>
        public RectangleAnnotation():base()
        {
            // Overrides the textbox type set by the base constructor, which runs first.
            AnnotationType = BPAnnotationTypeEx.BP_ANNOTATION_TYPE_EX_RECTANGULAR;
        }

        /// <summary>
        /// RectangleAnnotation constructor
        /// </summary>
        /// <param name="location">rectangle textbox location</param>
        /// <param name="size">rectangle textbox size</param>
        public RectangleAnnotation(Point location, Size size):base(location,size)
        {
            AnnotationType = BPAnnotationTypeEx.BP_ANNOTATION_TYPE_EX_RECTANGULAR;
        }

        /// <summary>
        /// RectangleAnnotation Constructor
        /// </summary>
        /// <param name="region">Bounding rectangle</param>
        public RectangleAnnotation(Rectangle region):base(region)
        {
            AnnotationType = BPAnnotationTypeEx.BP_ANNOTATION_TYPE_EX_RECTANGULAR;
        }


        /// <summary>
        /// Describes the corner shapes used by the annotation.  
        /// </summary>
        /// <remarks>
        /// When the box style equals FILLED::BOX_STYLE_RECTANGLE (0), the rectangular annotation uses rectangular corners. When the box style equals FILLED::BOX_STYLE_ELLIPSE (1), the rectangular annotation 	uses rounded corners. When the box style equals FILLED::BOX_STYLE_ROUNDED_RECTANGLE (2), the rectangular annotation uses semi-rounded corners. See IBPAnnFilled::put_BoxStyle for more information.
        /// </remarks>
        /// <value>
        /// Property value corresponding to the BPTextBoxStyle enumeration.
        /// </value>
        public virtual int BoxStyle
        {
            get
            {
                return this.boxStyle;
            }

            set
            {
                this.boxStyle = value;
            }
        }

        /// <summary>
        /// Determines whether the string that is stored in the Text property should be redacted rather than drawn on the image.  
        /// </summary>
        /// <remarks>
        /// The default value is not set, but FALSE is assumed if the property does not appear in the metafile.
        /// </remarks>
        /// <value>
        /// The whether not to redact the text on the image.
        /// </value>
        public virtual bool DoNotDrawText
        {
            get
            {
                // Stored as a design-state flag rather than a field, so it is not written by
                // SaveProperties here.
                return this.HasState(AnnotationDesignState.DoNotDrawText);
            }
            set
            {
                this.SetState(AnnotationDesignState.DoNotDrawText, value);
            }
        }

        /// <summary>
        /// Clone method for RectangleAnnotation object.
        /// </summary>
        /// <returns>Cloned RectangleAnnotation object</returns>
        public override object Clone()
        {
            // The base Clone already copied the textbox and style values, so only BoxStyle is
            // added here.
            RectangleAnnotation o = (RectangleAnnotation)base.Clone();
            if (o != null)
            {
                // DoNotDrawText is not copied here; whether the clone keeps it depends on how the
                // base Clone carries the state flags.
                o.BoxStyle = this.BoxStyle;
            }
            return o;
        }

        /// <summary>
        /// Save Rectangle properties
        /// </summary>
        /// <param name="writer">IBPXMLMarkup object</param>
        [System.CLSCompliant(false)]
        protected internal override void SaveProperties(IBPXMLMarkup writer)
        {
            base.SaveProperties(writer);
            // Written after the base attributes but before any child element, since the textbox
            // and style layers write only attributes.
            writer.WriteAttribute("BoxStyle", Convert.ToString(BoxStyle));
        }

        /// <summary>
        /// Load Rectangle properties
        /// </summary>
        /// <param name="reader">IBPXMLMarkup object</param>
        [System.CLSCompliant(false)]
        protected internal override void LoadProperties(IBPXMLMarkup reader)
        {
            base.LoadProperties(reader);
            // A missing BoxStyle gives 0, rectangular corners.
            BoxStyle = Convert.ToInt32(reader.ReadAttribute("BoxStyle"));
        }

    /// <summary>
    /// LoadProperties method
    /// </summary>
    /// <param name="reader">XmlReader Object</param>
    protected internal override void LoadProperties(XmlReader reader)
      {
      base.LoadProperties(reader);
      // Read before any descendant navigation, while the reader still stands on the annotation
      // element.
      this.BoxStyle = Convert.ToInt32(reader.GetAttribute("BoxStyle"));
      }

  }
}
