using System;
using System.Drawing;
using System.Xml.XPath;
using System.Xml;
using BPINTERFACES81Lib;

namespace Obnevio.BatchProcessor.ComponentModel.Annotations
{
    /// <summary>
    /// Summary description for TextboxAnnotation.
    /// </summary>
    public class TextboxAnnotation : StyledAnnotation
    {
        /// <summary>
        /// 0 is LEFT_TO_RIGHT in LFSOEnums.Direction, and it is also the loaders' fallback.
        /// </summary>
        private int direction = 0;

        /// <summary>
        /// An empty rectangle fails ShouldSave, so a textbox is skipped until it is given a size.
        /// </summary>
        private Rectangle rectangle = Rectangle.Empty;
        private String text = String.Empty;
        /// <summary>
        /// -1 marks an unset text size.
        /// </summary>
        private int textSize = -1;
        private Color fillColor = Color.Empty;

        /// <summary>
        /// TextboxAnnotation constructor
        /// </summary>
        public TextboxAnnotation()
        {
            // Subclasses such as RectangleAnnotation replace this type after it runs.
            AnnotationType = BPAnnotationTypeEx.BP_ANNOTATION_TYPE_EX_TEXTBOX;
        }


        /// <summary>
        /// TextboxAnnotation constructor
        /// </summary>
        /// <param name="location">Textbox location</param>
        /// <param name="size">Textbox size</param>
        public TextboxAnnotation(Point location, Size size)
            : this() 
        {
            // The chained this() sets the type first, then the region is stored.
            rectangle = new Rectangle(location, size);
        }

        /// <summary>
        /// TextboxAnnotation constructor
        /// </summary>
        /// <param name="region">Bounding rectangle for textbox</param>
        public TextboxAnnotation(Rectangle region)
            : this() 
        {
            rectangle = region;
        }


        /// <summary>
        /// Gets the textbox annotation's bounding rectangle, rectangularly bounded by the (left,top) and (right,bottom) attributes, without expanding the annotation to fit the unicode text.  The annotation rectangle remains constant even as its text value is updated.    Clients may receive an SDK exception while attempting to save a currently null Rectangle to a repository.
        /// </summary>
        /// <value>
        /// The annotation's rectangle
        /// </value>
        public virtual Rectangle Rectangle
        {
            get
            {
                return rectangle;
            }

            set
            {
                rectangle = value;
            }
        }


        /// <summary>
        /// Text for this textbox.  
        /// </summary>
        /// <value>
        /// Property value corresponding to the unicode text.
        /// </value>
        public virtual string Text
        {
            get
            {
                return text;
            }

            set
            {
                text = value;
            }
        }


        /// <summary>
        /// Text size for this textbox annotation.   
        /// </summary>
        /// <remarks>
        /// To retrieve or set the size of text drawn on a ImagingAPI.dll's imaged document coordinate system, use IBPAnnText::put_UseDocumentPointFontSize) instead.
        /// </remarks>
        /// <value>
        /// Property value corresponding to the size of the text to be drawn including extra space in between points, so its generally 1.5 times taller than width. 
        /// </value>
        public virtual int TextSize
        {
            get
            {
                return textSize;
            }
            set
            {
                textSize = value;
            }
        }


        /// <summary>
        /// Gets or sets fill color for this annotation.
        /// </summary>
        /// <remarks>
        /// In a metafile, the color is specified according to System.Drawing.Color.
        /// </remarks>
        /// <value>
        /// Property value corresponding to the color with which to fill this annotation.
        /// </value>        
        public virtual Color FillColor
        {
            get
            {
                return fillColor;
            }

            set
            {
                fillColor = value;
            }
        }


        /// <summary>
        /// Gets or sets direction in which to draw the textbox text.  
        /// </summary>
        /// <value>
        /// The direction in which the textbox text is to be drawn.
        /// </value>
        public virtual int Direction
        {
            get
            {
                return direction;
            }

            set
            {
                direction = value;
            }
        }

        /// <summary>
        /// Clone method for TextboxAnnotation
        /// </summary>
        /// <returns>Cloned TextboxAnnotation object.</returns>
        public override Object Clone()
        {
            TextboxAnnotation cloned = (TextboxAnnotation)base.Clone();

            if (cloned != null)
            {
                cloned.Rectangle = this.Rectangle;
                cloned.Text = this.Text;
                cloned.TextSize = this.TextSize;
                cloned.FillColor = this.FillColor;
                cloned.Direction = Direction;
            }
            
            return cloned;
        }


        /// <summary>
        /// Determines if this object should actually be saved.
        /// </summary>
        protected internal override bool ShouldSave
        {
            get
            {
                // Zero or negative sizes, for example from inverted edges in a file, stop the
                // annotation from being saved.
                return ((Rectangle.Height > 0) && (Rectangle.Width > 0));
            }
        }

        /// <summary>
        /// Save textbox properties
        /// </summary>
        /// <param name="writer">IBPXMLMarkup Object</param>
        [System.CLSCompliant(false)]
        protected internal override void SaveProperties(IBPXMLMarkup writer)
        {
            base.SaveProperties(writer);
            // Edges are written, not size: X 5, Width 20 writes Left 5, Right 25.
            writer.WriteAttribute("Top", Convert.ToString(Rectangle.Top));
            writer.WriteAttribute("Bottom", Convert.ToString(Rectangle.Bottom));
            writer.WriteAttribute("Left", Convert.ToString(Rectangle.Left));
            writer.WriteAttribute("Right", Convert.ToString(Rectangle.Right));
            writer.WriteAttribute("Text", Text);
            writer.WriteAttribute("TextSize", Convert.ToString(TextSize));
            writer.WriteAttribute("Direction", Convert.ToString(Direction));
            
            // Any color with alpha 0, not only Transparent, is written as -1, meaning no fill.
            if (FillColor.A == Color.Transparent.A)
            {
                writer.WriteAttribute("FillColor", Convert.ToString(-1));
            }
            else
            {
                // ToOle keeps only RGB, so a partly transparent fill loads back opaque.
                writer.WriteAttribute("FillColor", Convert.ToString(ColorTranslator.ToOle(FillColor)));
            }
        }

    /// <summary>
    /// LoadProperties method
    /// </summary>
    /// <param name="reader">XmlReader Object</param>
    protected internal override void LoadProperties(XmlReader reader)
      {
      base.LoadProperties(reader);
      int top;
      // TryParse leaves 0 on failure, so a missing edge counts as 0 and does not throw.
      int.TryParse(reader.GetAttribute("Top"), out top);
      this.rectangle.Y = top;
      int bottom;
      int.TryParse(reader.GetAttribute("Bottom"), out bottom);
      int left;
      int.TryParse(reader.GetAttribute("Left"), out left);
      this.rectangle.X = left;
      int right;
      int.TryParse(reader.GetAttribute("Right"), out right);
      // With Top 10 and Bottom 30, Height is 20; a missing Bottom gives -10, which ShouldSave
      // rejects.
      this.rectangle.Height = bottom - top;
      this.rectangle.Width = right - left;

      this.Text = reader.GetAttribute("Text");
      // A failed parse sets textSize to 0, not the unset default -1.
      Int32.TryParse(reader.GetAttribute("TextSize"), out this.textSize);
      if (!Int32.TryParse(reader.GetAttribute("Direction"), out this.direction))
      {
        this.direction = 0;
      }

      // Unlike the edges, a non-numeric FillColor throws; a missing one gives 0, black.
      int fillColor = Convert.ToInt32(reader.GetAttribute("FillColor"));
      if (fillColor != -1)
      {
        // Assigned through the property so that subclass overrides apply.
        this.FillColor = ColorTranslator.FromOle(fillColor);
      }
      else
      {
        // else we stay transparent
        this.FillColor = Color.Transparent;
      }
      }

    /// <summary>
    /// Load Textbox Annotation properties
    /// </summary>
    /// <param name="reader">IBPXMLMarkup object</param>
    [System.CLSCompliant(false)]
    protected internal override void LoadProperties(IBPXMLMarkup reader)
        {
            base.LoadProperties(reader);
            int top;
            // Same edge rebuild as the XmlReader overload, on the markup interface.
            int.TryParse(reader.ReadAttribute("Top"), out top);
            this.rectangle.Y = top;
            int bottom;
            int.TryParse(reader.ReadAttribute("Bottom"), out bottom);
            int left;
            int.TryParse(reader.ReadAttribute("Left"), out left);
            this.rectangle.X = left;
            int right;
            int.TryParse(reader.ReadAttribute("Right"), out right);
            this.rectangle.Height = bottom - top;
            this.rectangle.Width = right - left;

            this.Text = reader.ReadAttribute("Text");
            Int32.TryParse(reader.ReadAttribute("TextSize"), out this.textSize);
            if (!Int32.TryParse(reader.ReadAttribute("Direction"), out this.direction))
            {
                this.direction = 0;
            }

            // -1 is the no-fill marker written by SaveProperties.
            int fillColor = Convert.ToInt32(reader.ReadAttribute("FillColor"));
            if (fillColor != -1)
            {
                this.FillColor = ColorTranslator.FromOle(fillColor);
            }
            else
            {
                // else we stay transparent
                this.FillColor = Color.Transparent;
            }
        }
    }
}
