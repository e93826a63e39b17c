/*
 * A callout annotation: a textbox annotation plus a focus point and a focus style. Each value is
 * stored as an integer attribute after the base properties and read back through either the
 * IBPXMLMarkup reader or an XmlReader.
 */
using BPINTERFACES81Lib;
using System;
using System.Xml;

namespace Obnevio.BatchProcessor.ComponentModel.Annotations
{
    public class CalloutAnnotation : TextboxAnnotation
    {
        public int FocusX;
        public int FocusY;
        public int FocusStyle;

        public CalloutAnnotation() => this.AnnotationType = BPAnnotationTypeEx.BPAnnTypeEx_Callout;

        [CLSCompliant(false)]
        protected internal override void SaveProperties(IBPXMLMarkup writer)
        {
            base.SaveProperties(writer);
            writer.WriteAttribute("FocusX", Convert.ToString(this.FocusX));
            writer.WriteAttribute("FocusY", Convert.ToString(this.FocusY));
            writer.WriteAttribute("FocusStyle", Convert.ToString(this.FocusStyle));
        }

        [CLSCompliant(false)]
        protected internal override void LoadProperties(IBPXMLMarkup reader)
        {
            base.LoadProperties(reader);
            this.FocusX = Convert.ToInt32(reader.ReadAttribute("FocusX"));
            this.FocusY = Convert.ToInt32(reader.ReadAttribute("FocusY"));
            this.FocusStyle = Convert.ToInt32(reader.ReadAttribute("FocusStyle"));
        }

        /// <summary>
        /// GetAttribute returns null for an absent attribute, and Convert.ToInt32 turns null into
        /// 0, so missing focus values load as 0.
        /// </summary>
        protected internal override void LoadProperties(XmlReader reader)
        {
            base.LoadProperties(reader);
            this.FocusX = Convert.ToInt32(reader.GetAttribute("FocusX"));
            this.FocusY = Convert.ToInt32(reader.GetAttribute("FocusY"));
            this.FocusStyle = Convert.ToInt32(reader.GetAttribute("FocusStyle"));
        }
    }
}
