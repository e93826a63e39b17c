/*
 * A line annotation built on MultiPointAnnotation, adding an end color and begin and end style
 * codes. Each save and load handles the base properties first, then these three attributes, and
 * the point list last through SavePoints or LoadPoints. Both directions keep that same order.
 */
using BPINTERFACES81Lib;
using System;
using System.Drawing;
using System.Xml;

namespace Obnevio.BatchProcessor.ComponentModel.Annotations
{
    public class LineAnnotation : MultiPointAnnotation
    {
        public Color EndColor;
        public int BeginStyle;
        public int EndStyle;

        public LineAnnotation()
        {
            this.EndColor = Color.Empty;
            this.AnnotationType = BPAnnotationTypeEx.BPAnnTypeEx_Line;
        }

        [CLSCompliant(false)]
        protected internal override void SaveProperties(IBPXMLMarkup writer)
        {
            base.SaveProperties(writer);
            // The color is written as its OLE integer form, which carries no alpha, and is read
            // back through ColorTranslator.FromOle.
            writer.WriteAttribute("EndColor", Convert.ToString(ColorTranslator.ToOle(this.EndColor)));
            writer.WriteAttribute("BeginStyle", Convert.ToString(this.BeginStyle));
            writer.WriteAttribute("EndStyle", Convert.ToString(this.EndStyle));
            this.SavePoints(writer);
        }

        [CLSCompliant(false)]
        protected internal override void LoadProperties(IBPXMLMarkup reader)
        {
            base.LoadProperties(reader);
            this.EndColor = ColorTranslator.FromOle(Convert.ToInt32(reader.ReadAttribute("EndColor")));
            this.BeginStyle = Convert.ToInt32(reader.ReadAttribute("BeginStyle"));
            this.EndStyle = Convert.ToInt32(reader.ReadAttribute("EndStyle"));
            this.LoadPoints(reader);
        }

        protected internal override void LoadProperties(XmlReader reader)
        {
            base.LoadProperties(reader);
            this.EndColor = ColorTranslator.FromOle(Convert.ToInt32(reader.GetAttribute("EndColor")));
            this.BeginStyle = Convert.ToInt32(reader.GetAttribute("BeginStyle"));
            this.EndStyle = Convert.ToInt32(reader.GetAttribute("EndStyle"));
            // Points are loaded after the attributes, matching the SavePoints call at the end of
            // SaveProperties.
            this.LoadPoints(reader);
        }
    }
}
