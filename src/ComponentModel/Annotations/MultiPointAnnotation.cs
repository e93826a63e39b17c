using System;
using System.Drawing;
using System.Collections.Generic;
using BPINTERFACES81Lib;
using System.Xml.XPath;
using System.Xml;

namespace Obnevio.BatchProcessor.ComponentModel.Annotations
{
	/// <summary>
	/// Summary description for MultiPointAnnotation.
	/// </summary>
	public class MultiPointAnnotation:StyledAnnotation
    {
        /// <summary>
        /// Points of this annotation.
        /// </summary>
        public List<System.Drawing.Point> Points = new List<System.Drawing.Point>();
        /// <summary>
        /// MultiPointAnnotation constructor.
        /// </summary>
        public MultiPointAnnotation()
        {
        }

    /// <summary>
    /// Writes the points of this annotation.
    /// </summary>
    /// <param name="writer">IBPXMLMarkup object</param>
    [System.CLSCompliant(false)]
    protected virtual void SavePoints(IBPXMLMarkup writer)
    {
      // Writes a child element, so it must run after every attribute of the enclosing element is
      // written; VectorAnnotation calls it last for that reason.
      writer.WriteStartElement("Points", "");
      int c = this.Points.Count;
      for (int i = 0; i < c; i++)
         {
         Point p = this.Points[i];
         writer.WriteStartElement("Point", "");
         // X is stored as Left and Y as Top, and both loaders read the same names.
         writer.WriteAttribute("Left", Convert.ToString(p.X));
         writer.WriteAttribute("Top", Convert.ToString(p.Y));
         writer.WriteEndElement(); // Point
         }
      writer.WriteEndElement(); // Points
    }


    /// <summary>
    /// Reads the points of this annotation.
    /// </summary>
    /// <param name="reader">IBPXMLMarkup object</param>
    [System.CLSCompliant(false)]
    protected virtual void LoadPoints(IBPXMLMarkup reader)
    {
      // Points is cleared only when the element is present, so without it the current points are
      // kept.
      if (reader.FindElement("Points"))
         {
         this.Points.Clear(); // remove default points previously loaded
         if (reader.FindChild("Point"))
            {
            do
               {
               Point curPoint = new Point();
               //Load all points
               int x = Convert.ToInt32(reader.ReadAttribute("Left"));
               curPoint.X = x;
               int y = Convert.ToInt32(reader.ReadAttribute("Top"));
               curPoint.Y = y;
               this.Points.Add(curPoint);
               } while (reader.FindSibling("Point"));
            }
         }
    }

    /// <summary>
    /// Reads the points from the metafile.
    /// </summary>
    protected virtual void LoadPoints(XmlReader reader)
      {
      // ReadToDescendant moves the reader forward, so the attributes of the enclosing element must
      // be read before this is called.
      if (reader.ReadToDescendant("Points"))
         {
         this.Points.Clear(); // remove default points previously loaded
         if (reader.ReadToDescendant("Point"))
            {
            do
               {
               Point curPoint = new Point();
               curPoint.X = Convert.ToInt32(reader.GetAttribute("Left"));
               curPoint.Y = Convert.ToInt32(reader.GetAttribute("Top"));
               this.Points.Add(curPoint);
               } while (reader.ReadToNextSibling("Point"));
            // Consumes the Points end tag; with an empty Points element the reader is left on
            // Points itself.
            reader.ReadEndElement();
            }
         }
      }

    /// <summary>
    /// Save MultiPoint Annotation properties
    /// </summary>
    /// <param name="writer">IBPXMLMarkup object</param>
    [System.CLSCompliant(false)]
    protected internal override void SaveProperties(IBPXMLMarkup writer)
      {
      // Points are not written here; subclasses call SavePoints after their own attributes.
      base.SaveProperties(writer);
      }

    /// <summary>
    /// Load MultiPoint Annotation properties
    /// </summary>
    /// <param name="reader">IBPXMLMarkup object</param>
    [System.CLSCompliant(false)]
    protected internal override void LoadProperties(IBPXMLMarkup reader)
      {
      // Points are not read here; subclasses call LoadPoints after their own attributes.
      base.LoadProperties(reader);
      }
    }
}
