using System;
using System.Collections.Generic;
using System.Drawing;
using Obnevio.BatchProcessor.ComponentModel.Annotations;
using System.Xml;


using BPINTERFACES81Lib;

namespace Obnevio.BatchProcessor.ComponentModel.Annotations
  {
  /// <summary>
  /// Class with properties and methods for manipulating linked annotations. This is Microsoft.NET Compact capable assembly.
  /// </summary>
  public class LinkedAnnotation : Annotation
    {
    /// <summary>
    ///                 Contains the bounding rectangles for associated with this linked annotation.
    /// </summary>
    public List<Rectangle> Rectangles;

    /// <summary>
    /// Start of the linked text range; -1 when not set.
    /// </summary>
    public int Start;

    /// <summary>
    /// End of the linked text range; -1 when not set.
    /// </summary>
    public int End;

    /// <summary>
    /// Color of this linked annotation.
    /// </summary>
    public Color Color;

    /// <summary>
    /// Text label for the linked annotation.
    /// </summary>
    public string Text;

    /// <summary>
    /// Determines the direction of text in the linked annotation viewer, which is the window that appears when you double-click a linked annotation.
    /// </summary>
    public int Direction;

    /// <summary>
    /// LinkedAnnotation constructor.  Initializes new Rectangle collection.
    /// </summary>
    public LinkedAnnotation()
      {
      // Starts with no rectangles; ShouldSave is then decided by Start/End alone, and with both at
      // -1 by the rectangles only.
      this.Rectangles = new List<Rectangle>();
      this.AnnotationType = BPAnnotationTypeEx.BP_ANNOTATION_TYPE_EX_HYPERLINK;
      this.Text = string.Empty;
      // Start and End of -1 mean no text range; ShouldSave checks End against -1 to pick between
      // the range and the rectangles.
      this.Start = -1;
      this.End = -1;
      // Opaque black; saved as OLE color 0 through ColorTranslator.ToOle.
      this.Color = System.Drawing.Color.FromArgb(0, 0, 0);
      }

    /// <summary>
    /// Checks whether this linked annotation should be saved.
    /// It is saved when it has a text range, or otherwise
    /// when at least one of its rectangles has a width and a height.
    /// </summary>
        protected internal override bool ShouldSave
        {
            get
            {
                // Any End of 0 or more counts as a text range, so the annotation is saved even
                // with no rectangles.
                if (this.End <= -1)
                {
                    // A degenerate rectangle, such as width 0, does not count, matching the filter
                    // in SaveProperties.
                    return this.Rectangles.Exists(delegate(Rectangle x) { return x.Width > 0 && x.Height > 0; });
                }
                return true;
            }
        }

    /// <summary>
    /// Save Linked Annotation properties
    /// </summary>
    /// <param name="writer">IBPXMLMarkup object</param>
    [System.CLSCompliant(false)]
    protected internal override void SaveProperties(IBPXMLMarkup writer)
      {
      base.SaveProperties(writer);
      // The Linked element stays open until the end of the method, so the attributes below land on
      // Linked and the Rectangles element nests inside it.
      writer.WriteStartElement("Linked", "");
      writer.WriteAttribute("Start", Convert.ToString(this.Start));
      writer.WriteAttribute("End", Convert.ToString(this.End));
      writer.WriteAttribute("Text", this.Text);
      writer.WriteAttribute("Direction", Convert.ToString(this.Direction));
      // ToOle drops the alpha channel, so a loaded color always comes back fully opaque.
      string colorString = Convert.ToString(ColorTranslator.ToOle(this.Color));

      writer.WriteAttribute("Color", colorString);
      writer.WriteStartElement("Rectangles", String.Empty);
      int count = this.Rectangles.Count;
      for (int i = 0; i < count; i++)
         {
         Rectangle r = this.Rectangles[i];
         // Empty or inverted rectangles are left out of the markup, so a load can return fewer
         // rectangles than were saved.
         if (r.Height > 0 && r.Width > 0)
            {
            writer.WriteStartElement("Rectangle", String.Empty);
            // Edges are written, not size; for Top 10 and Bottom 30 the loader rebuilds Height 20.
            writer.WriteAttribute("Top", Convert.ToString(r.Top));
            writer.WriteAttribute("Bottom", Convert.ToString(r.Bottom));
            writer.WriteAttribute("Left", Convert.ToString(r.Left));
            writer.WriteAttribute("Right", Convert.ToString(r.Right));
            writer.WriteEndElement(); // Rectangle
            }
         }
      writer.WriteEndElement(); // Rectangles
      writer.WriteEndElement(); // Linked
      }

    /// <summary>
    /// LoadProperties method
    /// </summary>
    /// <param name="reader">XmlReader Object</param>
    protected internal override void LoadProperties(XmlReader reader)
      {
      base.LoadProperties(reader);

      // ReadToDescendant moves the reader into the annotation element, so the base class must
      // finish reading its own attributes before this call.
      if (reader.ReadToDescendant("Linked"))
         {
         // Convert.ToInt32 of a missing attribute gives 0, not -1, so a file without Start or End
         // loads as a range from 0 to 0.
         this.Start = Convert.ToInt32(reader.GetAttribute("Start"));
         this.End = Convert.ToInt32(reader.GetAttribute("End"));
         this.Text = reader.GetAttribute("Text");

         // Direction alone falls back to 0 on a missing or unparsable value; the other numbers
         // throw on text that is not an integer.
         if (!Int32.TryParse(reader.GetAttribute("Direction"), out this.Direction))
            {
            this.Direction = 0;
            }
         this.Color = System.Drawing.ColorTranslator.FromOle(Convert.ToInt32(reader.GetAttribute("Color")));
         if (reader.ReadToDescendant("Rectangles"))
            {
            // The list is cleared only when a Rectangles element exists, so without one any
            // rectangles already held are kept.
            this.Rectangles.Clear();
            if (reader.ReadToDescendant("Rectangle"))
               {
               do
                  {
                  int rBottom;
                  int rTop;
                  int rLeft;
                  int rRight;
                  Rectangle rCurrent = new Rectangle();
                  rTop = Convert.ToInt32(reader.GetAttribute("Top")); // read rectangle top position
                  rCurrent.Y = rTop;
                  rBottom = Convert.ToInt32(reader.GetAttribute("Bottom")); // read rectangle bottom position
                  rLeft = Convert.ToInt32(reader.GetAttribute("Left")); // read rectangle left position
                  rCurrent.X = rLeft;
                  rRight = Convert.ToInt32(reader.GetAttribute("Right")); // read rectangle right position
                  // Size comes from the edges: Top 10 and Bottom 30 give Height 20. An inverted
                  // pair gives a negative size, which ShouldSave and SaveProperties then leave
                  // out.
                  rCurrent.Height = rBottom - rTop;
                  rCurrent.Width = rRight - rLeft;
                  this.Rectangles.Add(rCurrent);
                  } while (reader.ReadToNextSibling("Rectangle"));
               // Consumes the Rectangles end tag so the check below can see the Linked end tag.
               reader.ReadEndElement(); //Rectangles
               }
            }
         // Linked is consumed only when the reader stands on its end tag; when Rectangles had no
         // children the reader is left elsewhere.
         if (reader.LocalName.Equals("Linked", StringComparison.InvariantCultureIgnoreCase) && reader.NodeType == XmlNodeType.EndElement)
            {
            reader.ReadEndElement(); //Linked
            }
         }
      }


    /// <summary>
    /// Load Linked Annotation properties
    /// </summary>
    /// <param name="reader">IBPXMLMarkup object</param>
    [System.CLSCompliant(false)]
    protected internal override void LoadProperties(IBPXMLMarkup reader)
      {
      base.LoadProperties(reader);
      // Same layout as the XmlReader overload, read through the markup interface's element and
      // child navigation.
      if (reader.FindElement("Linked"))
         {
         this.Start = Convert.ToInt32(reader.ReadAttribute("Start"));
         this.End = Convert.ToInt32(reader.ReadAttribute("End"));
         this.Text = reader.ReadAttribute("Text");
         if (!Int32.TryParse(reader.ReadAttribute("Direction"), out this.Direction))
            {
            this.Direction = 0;
            }
         this.Color = ColorTranslator.FromOle(Convert.ToInt32(reader.ReadAttribute("Color")));
         if (reader.FindElement("Rectangles"))
            {
            // As in the XmlReader overload, the existing rectangles survive if the file has no
            // Rectangles element.
            this.Rectangles.Clear();
            if (reader.FindChild("Rectangle"))
               {
               do
                  {
                  int bottom;
                  int top;
                  int left;
                  int right;
                  Rectangle current = new Rectangle();
                  top = Convert.ToInt32(reader.ReadAttribute("Top")); // read rectangle top position
                  current.Y = top;
                  bottom = Convert.ToInt32(reader.ReadAttribute("Bottom")); // read rectangle bottom position
                  left = Convert.ToInt32(reader.ReadAttribute("Left")); // read rectangle left position
                  current.X = left;
                  right = Convert.ToInt32(reader.ReadAttribute("Right")); // read rectangle right position
                  // Rebuilt from the edges as in the XmlReader overload; Left 5 and Right 25 give
                  // Width 20.
                  current.Height = bottom - top;
                  current.Width = right - left;
                  this.Rectangles.Add(current);
                  } while (reader.FindSibling("Rectangle")); // find next rectangle element
               }
            }
         }
      }
    }
  }
