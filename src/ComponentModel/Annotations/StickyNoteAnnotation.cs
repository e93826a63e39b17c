using System;
using System.Drawing;
using System.Xml;
using BPINTERFACES81Lib;

namespace Obnevio.BatchProcessor.ComponentModel.Annotations
{
	/// <summary>
	/// Summary description for StickyNoteAnnotation.
	/// </summary>
	public class StickyNoteAnnotation : Annotation
	{
		/// <summary>
		/// Whether to keep a history of the sticky notes.
		/// </summary>
		public bool KeepHistory;

		/// <summary>
		/// Color of the sticky note.
		/// </summary>
        public System.Drawing.Color Color;
        /// <summary>
        /// The unicode text of the Sticky Note Annotation.
        /// </summary>
        public String Text;


        /// <summary>
        /// The X position coordinates of the left edge of the sticky note annotation.
        /// </summary>
        public int X;

        /// <summary>
        /// The Y position coordinates of the top edge of the sticky note annotation.
        /// </summary>
        public int Y;


        /// <summary>
        /// StickyNoteAnnotation Constructor.
        /// </summary>
        public StickyNoteAnnotation()
        {
            KeepHistory = false;
            // Color.Empty converts to OLE 0 on save and loads back as black.
            Color = System.Drawing.Color.Empty;
            // -1 marks a position that has not been set.
            X = -1;
            Y = -1;
            Text = "";
            AnnotationType = BPAnnotationTypeEx.BP_ANNOTATION_TYPE_EX_STICKY_NOTE;
        }


        /// <summary>
        /// Save Sticky Note Annotation properties
        /// </summary>
        /// <param name="writer">IBPXMLMarkup object</param>
        [System.CLSCompliant(false)]
        protected internal override void SaveProperties(IBPXMLMarkup writer)
        {
            base.SaveProperties(writer);
            writer.WriteAttribute("Left", Convert.ToString(this.X));
            writer.WriteAttribute("Top", Convert.ToString(this.Y));
            writer.WriteAttribute("Text", this.Text);
            // ToOle drops alpha, so the loaded color is always opaque.
            writer.WriteAttribute("Color", Convert.ToString(ColorTranslator.ToOle(this.Color)));
            writer.WriteAttribute("KeepHistory", this.KeepHistory? "1":"0");
        }

        /// <summary>
        /// Load Sticky Note Annotation properties
        /// </summary>
        /// <param name="reader">IBPXMLMarkup object</param>
        [System.CLSCompliant(false)]
        protected internal override void LoadProperties(IBPXMLMarkup reader)
        {
            base.LoadProperties(reader);
            // A missing Left or Top loads as 0, not as the unset value -1.
            this.X = Convert.ToInt32(reader.ReadAttribute("Left"));
            this.Y = Convert.ToInt32(reader.ReadAttribute("Top"));
            this.Text = reader.ReadAttribute("Text");
            this.Color = ColorTranslator.FromOle(Convert.ToInt32(reader.ReadAttribute("Color")));
            // Only "1" turns history on; a missing or other value turns it off.
            this.KeepHistory = (reader.ReadAttribute("KeepHistory") == "1");
        }

    /// <summary>
    /// LoadProperties method
    /// </summary>
    /// <param name="reader">XmlReader Object</param>
    protected internal override void LoadProperties(XmlReader reader)
      {
      base.LoadProperties(reader);
      this.X = Convert.ToInt32(reader.GetAttribute("Left"));
      this.Y = Convert.ToInt32(reader.GetAttribute("Top"));
      this.Text = reader.GetAttribute("Text");
      this.Color = ColorTranslator.FromOle(Convert.ToInt32(reader.GetAttribute("Color")));
      // Everything is read from attributes of the current node, so the reader position is
      // unchanged.
      this.KeepHistory = (reader.GetAttribute("KeepHistory") == "1");
      }
    }
}
