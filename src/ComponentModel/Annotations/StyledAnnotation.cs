using System;
using System.Drawing;
using BPINTERFACES81Lib;
using System.Xml.XPath;
using System.Xml;

namespace Obnevio.BatchProcessor.ComponentModel.Annotations
{
	/// <summary>
	/// Summary description for StyledAnnotation.
	/// </summary>
	public class StyledAnnotation:Annotation
    {

        /// <summary>
        /// -1 marks unset; it is written as -1 unless a value has been assigned.
        /// </summary>
        private int opacity = -1;
        private int thickness = -1;
        private int lineStyle = -1;
        /// <summary>
        /// Color.Empty saves as OLE 0, so it loads back as black, not as Empty.
        /// </summary>
        private System.Drawing.Color lineColor = Color.Empty;

        /// <summary>
        /// Styled Annotation constructor.  
        /// </summary>
        public StyledAnnotation()
        {
        }


        /// <summary>
        /// Determines the opacity of the Rubber Stamp image.  Valid opacity values are defined in FILLED::OPACITY. See enumeration Opacity Constants for more information and valid opacity values.
        /// </summary>
        /// <remarks>
        /// If the opacity value is ANNOTATION_TYPE_EX_OPACITY_EMBOSS, the fore and back color set in the Rubber Stamp's IMAGING::IBPImage embedded image object are used to embossed the image on the document. ANNOTATION_TYPE_EX_OPACITY_EMBOSS may only used by Rubber Stamps; see IBPAnnStamp::get_ImageHandle for more information.
        /// </remarks>
        /// <value>
        /// The property value.
        /// </value>
        public virtual int Opacity
        {
            get
            {
                return this.opacity;
            }

            set
            {
                this.opacity = value;
            }
        }

        /// <summary>
        /// Determines the thickness of the rubber stamp image border. 
        /// </summary>
        /// <remarks>
        /// Increasing the value causes the rubber stamp and other drawn annotations to appear thicker in relation to the thumbnail image; decreasing the value causes these items to appear thinner. Valid values fall in the range of 0 to 100. If the Thickness value is 0, then the rubber stamp image uses the default border style of 7 and a 30 pixel margin is added around the image. 
        /// </remarks>
        /// <value>
        /// The property value.
        /// </value>
        public virtual int Thickness
        {
            get
            {
                return this.thickness;
            }

            set
            {
                this.thickness = value;
            }
        }


        /// <summary>
        /// Determines the appearance style of the rubber stamp image border.  
        /// </summary>
        /// <remarks>
        /// Valid values are found in FILLED::LINE_STYLE. The border around the image is drawn according to the value. If FILLED::STYLE_CLOUD_1 is specified,	the Thickness value and the angle (not a property of the IBPAnnStamp interface) specified in IBPAnnotations::AddStamp are used to the control the shape of the waves of the cloud, and the border the uses the color set in IBPAnnStamp::LineColor (if set). If some other style is specified, in this case where style and thickness are 0, the image border is drawn with the image’s drawing color (if any)--IEmbeddedImage::ForegroundColor--and some margin, regardless of the value of the Margins property.
        /// </remarks>
        /// <value>
        /// The property value.
        /// </value>
        public virtual int LineStyle
        {
            get
            {
                return this.lineStyle;
            }

            set
            {
                this.lineStyle = value;
            }
        }

        /// <summary>
        /// Determines the color of the rubber stamp image drawing color.  
        /// </summary>
        /// <remarks>
        /// This property sets the default line color. Property values are RGB encoded.
        /// </remarks>
        /// <value>
        /// The property value.
        /// </value>
        public virtual Color LineColor
        {
            get
            {
                return this.lineColor;
            }

            set
            {
                this.lineColor = value;
            }
        }

        /// <summary>
        /// Clone the StyledAnnotation object.
        /// </summary>
        /// <returns>The cloned StyledAnnotation object</returns>
        public override Object Clone()
        {
            // The base Clone is expected to return this type; any other type throws on the cast
            // here.
            StyledAnnotation AnnToClone = (StyledAnnotation)base.Clone();

            if (AnnToClone != null)
            {
                // Value copies only; Color is a struct, so the clone shares no state with the
                // original.
                AnnToClone.Opacity = Opacity;
                AnnToClone.Thickness = Thickness;
                AnnToClone.LineStyle = LineStyle;
                AnnToClone.LineColor = LineColor;
            }
            
            return AnnToClone;
        }

        /// <summary>
        /// Load StyledAnnotation properties from a metafile.
        /// </summary>
        /// <param name="reader">Metadata file</param>
        [System.CLSCompliant(false)]
        protected internal override void LoadProperties(IBPXMLMarkup reader)
        {
            base.LoadProperties(reader);

            // A missing attribute gives 0, not the unset value -1, so unsaved defaults do not
            // survive a round trip.
            this.Opacity = Convert.ToInt32(reader.ReadAttribute("Opacity"));
            this.Thickness = Convert.ToInt32(reader.ReadAttribute("Thickness"));
            this.LineStyle = Convert.ToInt32(reader.ReadAttribute("LineStyle"));
            // FromOle gives an opaque color; the alpha of the saved color is lost.
            this.LineColor = ColorTranslator.FromOle(Convert.ToInt32(reader.ReadAttribute("LineColor")));
        }

    /// <summary>
    /// LoadProperties method
    /// </summary>
    /// <param name="reader">XmlReader Object</param>
    protected internal override void LoadProperties(XmlReader reader)
      {
      base.LoadProperties(reader);

      this.Opacity = Convert.ToInt32(reader.GetAttribute("Opacity"));
      this.Thickness = Convert.ToInt32(reader.GetAttribute("Thickness"));
      this.LineStyle = Convert.ToInt32(reader.GetAttribute("LineStyle"));
      // Attributes only, so the reader position is unchanged for subclasses that read after this.
      this.LineColor = ColorTranslator.FromOle(Convert.ToInt32(reader.GetAttribute("LineColor")));
      }


    /// <summary>
    /// Save StyledAnnotation properties.
    /// </summary>
    /// <param name="writer">Metadata file</param>
    [System.CLSCompliant(false)]
    protected internal override void SaveProperties(IBPXMLMarkup writer)
        {
            base.SaveProperties(writer);
            // Attributes only; subclasses may add attributes after this and still open child
            // elements later.
            writer.WriteAttribute("Opacity", Convert.ToString(this.Opacity));
            writer.WriteAttribute("Thickness", Convert.ToString(this.Thickness));
            writer.WriteAttribute("LineStyle", Convert.ToString(this.LineStyle));
            writer.WriteAttribute("LineColor", Convert.ToString(ColorTranslator.ToOle(this.LineColor)));

        }
    }
}
