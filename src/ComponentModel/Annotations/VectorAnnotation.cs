using System;
using System.Drawing;
using System.Xml.XPath;
using System.Xml;
using BPINTERFACES81Lib;

namespace Obnevio.BatchProcessor.ComponentModel.Annotations
{
	/// <summary>
	/// A set of points that are connected with a line.
	/// </summary>
	public class VectorAnnotation : MultiPointAnnotation
    {

        /// <summary>
        /// Fill color for the vector.
        /// </summary>
        private Color fillColor;

        /// <summary>
        /// Determines the vector fill mode.  
        /// </summary>
        /// <remarks>
        /// The default is 0. Default means that no fill will occur. See IImagingAnnotations::AddVector for more information
        /// </remarks>
        private int fillStyle;

        /// <summary>
        /// Constructor for VectorAnnotation object.
        /// </summary>
        public VectorAnnotation()
            : base()
        {
            // fillColor defaults to Color.Empty and fillStyle to 0, no fill.
            AnnotationType = BPAnnotationTypeEx.BP_ANNOTATION_TYPE_EX_VECTOR;
        }

        /// <summary>
        /// Gets or sets the fill color.
        /// </summary>
        /// <value>The fill color.</value>
        public Color FillColor
        {
            get
            {
                return this.fillColor;
            }

            set
            {
                this.fillColor = value;
            }
        }

        /// <summary>
        /// Gets or sets the FillStyle property value.  
        /// </summary>
        /// <value>The vector's fill mode.</value>
        public int FillStyle
        {
            get
            {
                return this.fillStyle;
            }

            set
            {
                this.fillStyle = value;
            }
        }

        /// <summary>
        /// Save Vector annotation properties
        /// </summary>
        /// <param name="writer">IBPXMLMarkup object</param>
        [System.CLSCompliant(false)]
        protected internal override void SaveProperties(IBPXMLMarkup writer)
        {
            base.SaveProperties(writer);

            // FillColor is always written, even when FillStyle is 0 and the loaders will skip it.
            writer.WriteAttribute("FillStyle", this.fillStyle.ToString());
            writer.WriteAttribute("FillColor", ColorTranslator.ToOle(this.fillColor).ToString());

            // Goes last because it opens a child element; attributes written after it would not
            // belong to this element.
            base.SavePoints(writer);
        }

        /// <summary>
        /// Load Vector annotation properties
        /// </summary>
        /// <param name="reader">IBPXMLMarkup object</param>
        [System.CLSCompliant(false)]
        protected internal override void LoadProperties(IBPXMLMarkup reader)
        {
            base.LoadProperties(reader);

            // A missing or unparsable FillStyle means no fill.
            if (!Int32.TryParse(reader.ReadAttribute("FillStyle"), out this.fillStyle))
            {
                this.fillStyle = 0;
            }

            // With no fill the saved color is ignored and the current fillColor is kept.
            if (this.fillStyle != 0)
            {
                string colorValue = reader.ReadAttribute("FillColor");

                if (colorValue != null)
                {
                    this.fillColor = ColorTranslator.FromOle(Convert.ToInt32(colorValue));
                }
            }

            // Points are read after the attributes, because reading them moves into child
            // elements.
            base.LoadPoints(reader);
        }

        /// <summary>
        /// LoadProperties method
        /// </summary>
        /// <param name="reader">XmlReader Object</param>
        protected internal override void LoadProperties(XmlReader reader)
        {
            base.LoadProperties(reader);

            if (!Int32.TryParse(reader.GetAttribute("FillStyle"), out this.fillStyle))
            {
                this.fillStyle = 0;
            }

            if (this.fillStyle != 0)
            {
                string colorValue = reader.GetAttribute("FillColor");

                if (colorValue != null)
                {
                    this.fillColor = ColorTranslator.FromOle(Convert.ToInt32(colorValue));
                }
            }

            // Must come after every GetAttribute call, since ReadToDescendant moves the reader off
            // the vector element.
            base.LoadPoints(reader);
        }
    }
}
