/*
 * Defines annotation types that copy their settings between an XML markup and a repository page.
 * Each type overrides LoadProperties and SaveProperties. Each override calls the base first and
 * then reads or writes its own attributes by name, so the two methods of a type must use the same
 * attribute names, and base attributes come before derived ones. SaveToLfso casts the object
 * returned by GetAnnotationToSave to the matching page interface and runs CommonSave. It then
 * assigns each property only when the page value differs from the field. Colors travel as OLE
 * integers through ColorTranslator, both in the XML and on the page objects.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using BPIClientLib;
using LFSO110Lib;

namespace Obnevio.BatchProcessor.ComponentModel.LFSO92
{
	/// <summary>
	/// Adds opacity, thickness, line style and line color to the base annotation.
	/// TextboxAnnotation, MultiPointAnnotation and their subclasses build on it. The constructor
	/// starts the numeric fields at -1 and the color at Color.Empty.
	/// </summary>
	public class StyledAnnotation : Annotation
	{
		public StyledAnnotation()
		{
			Opacity = -1;
			Thickness = -1;
			LineStyle = -1;
			LineColor = Color.Empty;
		}

        public int Opacity;

        public int Thickness;

        public int LineStyle;

        public Color LineColor;

		[CLSCompliant(false)]
		protected override void LoadProperties(IBPXMLMarkup reader)
		{
			base.LoadProperties(reader);

            // Convert.ToInt32 turns a null attribute into 0 but throws FormatException on
            // non-numeric text. The edge reads in TextboxAnnotation instead use TryParse, which
            // does not throw.
            Opacity = Convert.ToInt32(reader.ReadAttribute("Opacity"));
            Thickness = Convert.ToInt32(reader.ReadAttribute("Thickness"));
			LineStyle = Convert.ToInt32(reader.ReadAttribute("LineStyle"));
            // The stored value is an OLE color, as SaveProperties writes it.
            LineColor = ColorTranslator.FromOle(Convert.ToInt32(reader.ReadAttribute("LineColor")));
		}

		[CLSCompliant(false)]
		protected override void SaveProperties(IBPXMLMarkup writer)
		{
			base.SaveProperties(writer);

			writer.WriteAttribute("Opacity", Convert.ToString(Opacity));
			
			writer.WriteAttribute("Thickness", Convert.ToString(Thickness));

			writer.WriteAttribute("LineStyle", Convert.ToString(LineStyle));

			// ToOle drops the alpha channel. Color.Empty has ARGB 0, so an unset color is written
			// as 0.
			writer.WriteAttribute("LineColor", Convert.ToString(ColorTranslator.ToOle(LineColor)));
		}
	}

	/// <summary>
	/// Textbox comment annotation. It keeps its box as a Rectangle, but in the XML the box is
	/// stored as four edges: Top, Bottom, Left and Right.
	/// </summary>
	public class TextboxAnnotation : StyledAnnotation
	{
		public TextboxAnnotation()
		{
			Text = "";
			TextSize = -1;
			FillColor = Color.Empty;

            Rectangle = new Rectangle();

			Type = BPAnnotationTypeEx.BPAnnotationComment;
		}

        /// <summary>
        /// Rectangle is a mutable struct field, so LoadProperties can set X, Y, Height and Width on
        /// it directly. Member assignments like these would not compile on a struct returned by a
        /// property.
        /// </summary>
        public Rectangle Rectangle;

        public string Text;

        public int TextSize;

        public Color FillColor;

		[CLSCompliant(false)]
		protected override void SaveProperties(IBPXMLMarkup writer)
		{
			base.SaveProperties(writer);

			// Bottom and Right are derived from Y + Height and X + Width. A box at X 10, Y 20 with
			// Width 30 and Height 40 writes Top 20, Bottom 60, Left 10 and Right 40.
			writer.WriteAttribute("Top", Convert.ToString(Rectangle.Top));

			writer.WriteAttribute("Bottom", Convert.ToString(Rectangle.Bottom));

			writer.WriteAttribute("Left", Convert.ToString(Rectangle.Left));

			writer.WriteAttribute("Right", Convert.ToString(Rectangle.Right));

			writer.WriteAttribute("Text", Text);

			writer.WriteAttribute("TextSize", Convert.ToString(TextSize));

			writer.WriteAttribute("FillColor", Convert.ToString(ColorTranslator.ToOle(FillColor)));
		}

		[CLSCompliant(false)]
		protected override void LoadProperties(IBPXMLMarkup reader)
		{
			int temp;
			int left;
			int top;
			int bottom;
			int right;

			base.LoadProperties(reader);

			// TryParse leaves 0 when an attribute is missing or not numeric, so a bad edge reads
			// as 0 instead of throwing.
			int.TryParse(reader.ReadAttribute("Top"), out top);
			Rectangle.Y = top;

			int.TryParse(reader.ReadAttribute("Bottom"), out bottom);

			int.TryParse(reader.ReadAttribute("Left"), out left);
			Rectangle.X = left;

			int.TryParse(reader.ReadAttribute("Right"), out right);

			// Size is rebuilt only after all four edges are read. Top 20, Bottom 60, Left 10 and
			// Right 40 give Height 40 and Width 30. A Bottom smaller than Top yields a negative
			// height.
			Rectangle.Height = bottom - top;
			Rectangle.Width = right - left;

			Text = reader.ReadAttribute("Text");

			// TryParse writes straight into the TextSize field. On failure the field becomes 0,
			// not the constructor's -1.
			int.TryParse(reader.ReadAttribute("TextSize"), out TextSize);

			// A missing FillColor reads as OLE 0, which is black, not Color.Empty.
			int.TryParse(reader.ReadAttribute("FillColor"), out temp);
			FillColor = ColorTranslator.FromOle(temp);
		}

        [CLSCompliant(false)]
        public override void SaveToLfso(ILFPage page, bool updateIfExists)
        {
            // The cast throws InvalidCastException if the page object does not implement the
            // textbox interface.
            ILFTextboxAnnotation annotationToSave = (ILFTextboxAnnotation)GetAnnotationToSave(page, updateIfExists);
            CommonSave(annotationToSave);

            // Each page property is compared before it is assigned, so unchanged values are not
            // written. Opacity and Thickness are narrowed to short, and in the default unchecked
            // context a value outside short range wraps.
            if (annotationToSave.Opacity != Opacity)
                annotationToSave.Opacity = (short)Opacity;

            if (annotationToSave.Thickness != Thickness)
                annotationToSave.Thickness = (short)Thickness;

            // LineStyle is kept as an int and cast to Line_Style. The cast accepts any int,
            // including the constructor's -1.
            if ((int)annotationToSave.LineStyle != LineStyle)
                annotationToSave.LineStyle = (Line_Style)LineStyle;

            // The page color is a uint and is cast to int, so it compares bit for bit with the
            // signed OLE value from ToOle.
            if ((int)annotationToSave.LineColor != ColorTranslator.ToOle(LineColor))
                annotationToSave.LineColor = (uint)ColorTranslator.ToOle(LineColor);

            if (annotationToSave.Text != Text)
                annotationToSave.Text = Text;

            if (annotationToSave.TextSize != TextSize)
                annotationToSave.TextSize = TextSize;

            if ((int)annotationToSave.FillColor != ColorTranslator.ToOle(FillColor))
                annotationToSave.FillColor = (uint)ColorTranslator.ToOle(FillColor);

            // The box is not assigned to the page. It is passed to UpdateRectangle together with
            // the page annotation's own Rectangle object.
            UpdateRectangle(annotationToSave.Rectangle, Rectangle);
        }
    }

	/// <summary>
	/// Sticky note placed at a single point, with text, a color and a KeepHistory flag. It has none
	/// of the StyledAnnotation line settings.
	/// </summary>
	public class StickyNoteAnnotation : Annotation
	{
		public StickyNoteAnnotation()
		{
			KeepHistory = false;
			Color = Color.Empty;
			X = -1;
			Y = -1;
			Text = "";
			Type = BPAnnotationTypeEx.BPAnnotationStickyNote;
		}

        public bool KeepHistory;

        public Color Color;

        public string Text;

        public int X;

        public int Y;

		[CLSCompliant(false)]
		protected override void SaveProperties(IBPXMLMarkup writer)
		{
			base.SaveProperties(writer);

			// X and Y are stored under Left and Top. AttachmentAnnotation and the Point elements
			// use the same attribute names.
			writer.WriteAttribute("Left", Convert.ToString(X));

			writer.WriteAttribute("Top", Convert.ToString(Y));

			writer.WriteAttribute("Text", Text);

			writer.WriteAttribute("Color", Convert.ToString(ColorTranslator.ToOle(Color)));

			// KeepHistory is written as "1" or "0". On load, any value other than "1", including a
			// missing attribute, gives false.
			writer.WriteAttribute("KeepHistory", KeepHistory ? "1" : "0");
		}

		[CLSCompliant(false)]
		protected override void LoadProperties(IBPXMLMarkup reader)
		{
			base.LoadProperties(reader);

            X = Convert.ToInt32(reader.ReadAttribute("Left"));
            Y = Convert.ToInt32(reader.ReadAttribute("Top"));
			Text = reader.ReadAttribute("Text");

            Color = ColorTranslator.FromOle(Convert.ToInt32(reader.ReadAttribute("Color")));

            KeepHistory = reader.ReadAttribute("KeepHistory") == "1";
		}

        [CLSCompliant(false)]
        public override void SaveToLfso(ILFPage page, bool updateIfExists)
        {
            ILFStickyNote annotationToSave = (ILFStickyNote)GetAnnotationToSave(page, updateIfExists);
            CommonSave(annotationToSave);

            if (annotationToSave.Text != Text)
                annotationToSave.Text = Text;

            if (annotationToSave.KeepHistory != KeepHistory)
                annotationToSave.KeepHistory = KeepHistory;

            if ((int)annotationToSave.Color != ColorTranslator.ToOle(Color))
                annotationToSave.Color = (uint)ColorTranslator.ToOle(Color);

            // The position is handed to ConvertPoint together with the page's Position object
            // rather than assigned to it.
            Point position = new Point(X, Y);
            ConvertPoint(annotationToSave.Position, position);
        }
    }

	/// <summary>
	/// Holds an ordered list of points and the helpers that write it as a Points element with one
	/// Point child per entry. Its SaveProperties and LoadProperties only call the base, so each
	/// subclass calls SavePoints and LoadPoints itself.
	/// </summary>
	public class MultiPointAnnotation : StyledAnnotation
	{
		public List<Point> Points = new List<Point>();

        [CLSCompliant(false)]
        protected virtual void SavePoints(IBPXMLMarkup writer)
		{
			int i;
			Point point;

			// VectorAnnotation and LineAnnotation call this only after writing all their
			// attributes, so the Points element comes after them.
			writer.WriteStartElement("Points", "");

			for (i = 0; i < Points.Count; i++)
			{
				point = Points[i];

				writer.WriteStartElement("Point", "");

				writer.WriteAttribute("Left", Convert.ToString(point.X));
				writer.WriteAttribute("Top", Convert.ToString(point.Y));

                writer.WriteEndElement(); // Point
            }

            writer.WriteEndElement(); // Points
        }

		[CLSCompliant(false)]
		protected virtual void LoadPoints(IBPXMLMarkup reader)
		{
			Point point;
            // Points is cleared only when a Points element is found. Without one, the existing
            // list is kept; an empty Points element gives an empty list.
            if (reader.FindElement("Points"))
            {
				Points.Clear();
				if (reader.FindChild("Point"))
				{
                    // FindChild positions on the first Point and FindSibling moves to each next
                    // one until none is left. The list order follows the element order.
                    do
                    {
                        point = new Point();
                        point.X = Convert.ToInt32(reader.ReadAttribute("Left"));
                        point.Y = Convert.ToInt32(reader.ReadAttribute("Top"));
                        Points.Add(point);
                    }
					while (reader.FindSibling("Point"));
				}
			}
		}

		[CLSCompliant(false)]
		protected override void SaveProperties(IBPXMLMarkup writer)
		{
			base.SaveProperties(writer);
		}

		[CLSCompliant(false)]
		protected override void LoadProperties(IBPXMLMarkup reader)
		{
			base.LoadProperties(reader);
		}
	}

	/// <summary>
	/// Styled annotation made only of its point list; in AnnotationUtility, type codes 14 and 17
	/// both load into it.
	/// </summary>
	public class VectorAnnotation : MultiPointAnnotation
	{
		public VectorAnnotation()
		{
			Type = BPAnnotationTypeEx.BPAnnotationFreehand;
		}

		[CLSCompliant(false)]
		protected override void SaveProperties(IBPXMLMarkup writer)
        {
			base.SaveProperties(writer);
			SavePoints(writer);
		}

		[CLSCompliant(false)]
		protected override void LoadProperties(IBPXMLMarkup reader)
		{
			base.LoadProperties(reader);

			LoadPoints(reader);
		}

		[CLSCompliant(false)]
		public override void SaveToLfso(ILFPage page, bool updateIfExists)
        {
            ILFVectorAnnotation annotationToSave = (ILFVectorAnnotation)GetAnnotationToSave(page, updateIfExists);
            // Freehand and polygon get no repository annotation, so nothing is added for them.
            if (annotationToSave == null)
                return;
            CommonSave(annotationToSave);

            // Unlike LineAnnotation, the comparisons here use the page's short value against the
            // full int field. An Opacity of 65536 therefore always differs from the page and is
            // written, wrapping to 0.
            if (annotationToSave.Opacity != Opacity)
				annotationToSave.Opacity = (short)Opacity;

            if (annotationToSave.Thickness != Thickness)
				annotationToSave.Thickness = (short)Thickness;

            if ((int)annotationToSave.LineStyle != LineStyle)
				annotationToSave.LineStyle = (Line_Style)LineStyle;

            // For this interface, LineColor is written to the page's Color property.
            if ((int)annotationToSave.Color != ColorTranslator.ToOle(LineColor))
				annotationToSave.Color = (uint)ColorTranslator.ToOle(LineColor);

			UpdatePoints(annotationToSave);
		}

		/// <summary>
		/// Rebuilds the page's point list from scratch: every existing point is removed, then one
		/// is added per entry in Points, in order. An empty list leaves the page annotation with no
		/// points.
		/// </summary>
		private void UpdatePoints(ILFVectorAnnotation pAnn)
		{
			pAnn.RemoveAllPoints();

            int i;
			for (i = 0; i < Points.Count; ++i)
			{
				ILFPoint pPoint = pAnn.AddPoint();

                ConvertPoint(pPoint, Points[i]);
			}
		}
    }

	/// <summary>
	/// Line annotation with an end color and begin and end styles, stored in XML next to its point
	/// list.
	/// </summary>
	public class LineAnnotation : MultiPointAnnotation
	{
		public LineAnnotation()
		{
			EndColor = Color.Empty;
			Type = BPAnnotationTypeEx.BPAnnotationLine;
		}

        public Color EndColor;

        public int BeginStyle;

        public int EndStyle;

		[CLSCompliant(false)]
		protected override void SaveProperties(IBPXMLMarkup writer)
        {
			base.SaveProperties(writer);

			// The three line attributes are written before SavePoints so that the Points element
			// follows them.
			writer.WriteAttribute("EndColor", Convert.ToString(ColorTranslator.ToOle(EndColor)));

			writer.WriteAttribute("BeginStyle", Convert.ToString(BeginStyle));

			writer.WriteAttribute("EndStyle", Convert.ToString(EndStyle));

			SavePoints(writer);
		}

		[CLSCompliant(false)]
		protected override void LoadProperties(IBPXMLMarkup reader)
		{
			base.LoadProperties(reader);

            EndColor = ColorTranslator.FromOle(Convert.ToInt32(reader.ReadAttribute("EndColor")));

            BeginStyle = Convert.ToInt32(reader.ReadAttribute("BeginStyle"));

			EndStyle = Convert.ToInt32(reader.ReadAttribute("EndStyle"));

			LoadPoints(reader);
		}

		[CLSCompliant(false)]
		public override void SaveToLfso(ILFPage page, bool updateIfExists)
        {
            ILFLineAnnotation annotationToSave = (ILFLineAnnotation)GetAnnotationToSave(page, updateIfExists);
            CommonSave(annotationToSave);

            // Here Opacity and Thickness are cast to short before comparing. An out-of-range value
            // that wraps to the current page value causes no write; for example, 65536 wraps to 0
            // and matches a page Opacity of 0.
            if (annotationToSave.Opacity != (short)Opacity)
				annotationToSave.Opacity = (short)Opacity;

            if (annotationToSave.Thickness != (short)Thickness)
				annotationToSave.Thickness = (short)Thickness;

            if ((int)annotationToSave.LineStyle != LineStyle)
				annotationToSave.LineStyle = (Line_Style)LineStyle;

            if ((int)annotationToSave.Color != ColorTranslator.ToOle(LineColor))
				annotationToSave.Color = (uint)ColorTranslator.ToOle(LineColor);

            if ((int)annotationToSave.EndColor != ColorTranslator.ToOle(EndColor))
				annotationToSave.EndColor = (uint)ColorTranslator.ToOle(EndColor);

            // BeginStyle and EndStyle are cast to Line_Ending. Unlike the fields set in the
            // constructor, they start at 0.
            if ((int)annotationToSave.BeginStyle != BeginStyle)
				annotationToSave.BeginStyle = (Line_Ending)BeginStyle;

            if ((int)annotationToSave.EndStyle != EndStyle)
				annotationToSave.EndStyle = (Line_Ending)EndStyle;

            // Endpoints are copied only when there are exactly two points. With 0, 1, or 3 or more
            // points, the page's begin and end positions stay as they are.
            if (Points.Count == 2)
			{
                ConvertPoint(annotationToSave.BeginPosition, Points[0]);
                ConvertPoint(annotationToSave.EndPosition, Points[1]);
			}
		}
    }

	/// <summary>
	/// Textbox subtype that adds a focus point and a focus ending style, stored as FocusLeft,
	/// FocusTop and FocusStyle.
	/// </summary>
	public class CalloutAnnotation : TextboxAnnotation
	{
		public CalloutAnnotation()
		{
            Type = BPAnnotationTypeEx.BPAnnotationCallout;
		}

        public int FocusX;

        public int FocusY;

        public int FocusStyle;

		[CLSCompliant(false)]
		protected override void SaveProperties(IBPXMLMarkup writer)
		{
			base.SaveProperties(writer);

			writer.WriteAttribute("FocusLeft", Convert.ToString(FocusX));

			writer.WriteAttribute("FocusTop", Convert.ToString(FocusY));

			writer.WriteAttribute("FocusStyle", Convert.ToString(FocusStyle));
		}

		[CLSCompliant(false)]
		protected override void LoadProperties(IBPXMLMarkup reader)
		{
			base.LoadProperties(reader);

            // These reads use Convert.ToInt32, which throws on non-numeric text. The base edges
            // are read with TryParse instead.
            FocusX = Convert.ToInt32(reader.ReadAttribute("FocusLeft"));
            FocusY = Convert.ToInt32(reader.ReadAttribute("FocusTop"));
			FocusStyle = Convert.ToInt32(reader.ReadAttribute("FocusStyle"));
		}

        [CLSCompliant(false)]
        public override void SaveToLfso(ILFPage page, bool updateIfExists)
        {
            // Does not call TextboxAnnotation.SaveToLfso. Every setting is written here against
            // the callout interface, with FocusStyle cast to Line_Ending.
            ILFCalloutAnnotation annotationToSave = (ILFCalloutAnnotation)GetAnnotationToSave(page, updateIfExists);
            CommonSave(annotationToSave);

            if ((int)annotationToSave.LineColor != ColorTranslator.ToOle(LineColor))
				annotationToSave.LineColor = (uint)ColorTranslator.ToOle(LineColor);

            if ((int)annotationToSave.FillColor != ColorTranslator.ToOle(FillColor))
				annotationToSave.FillColor = (uint)ColorTranslator.ToOle(FillColor);

            if (annotationToSave.Text != Text)
				annotationToSave.Text = Text;

            if (annotationToSave.Thickness != (short)Thickness)
				annotationToSave.Thickness = (short)Thickness;

            if ((int)annotationToSave.LineStyle != LineStyle)
				annotationToSave.LineStyle = (Line_Style)LineStyle;

            if ((int)annotationToSave.FocusStyle != FocusStyle)
				annotationToSave.FocusStyle = (Line_Ending)FocusStyle;

            if (annotationToSave.Opacity != (short)Opacity)
				annotationToSave.Opacity = (short)Opacity;

            if (annotationToSave.TextSize != TextSize)
				annotationToSave.TextSize = TextSize;

            // The focus point goes through ConvertPoint onto the page's FocusPosition object, and
            // the box goes through UpdateRectangle.
            Point position = new Point(FocusX, FocusY);
            ConvertPoint(annotationToSave.FocusPosition, position);

            UpdateRectangle(annotationToSave.Rectangle, Rectangle);
        }
    }

	/// <summary>
	/// Textbox subtype that adds an int BoxStyle, cast to Box_Style when sent to the page.
	/// </summary>
	public class RectangleAnnotation : TextboxAnnotation
	{
		public RectangleAnnotation()
		{
			Type = BPAnnotationTypeEx.BPAnnotationRectangle;
		}

        public int BoxStyle;

		[CLSCompliant(false)]
		protected override void SaveProperties(IBPXMLMarkup writer)
		{
			base.SaveProperties(writer);

			writer.WriteAttribute("BoxStyle", Convert.ToString(BoxStyle));
		}

		[CLSCompliant(false)]
		protected override void LoadProperties(IBPXMLMarkup reader)
		{
			base.LoadProperties(reader);
			BoxStyle = Convert.ToInt32(reader.ReadAttribute("BoxStyle"));
		}

        [CLSCompliant(false)]
        public override void SaveToLfso(ILFPage page, bool updateIfExists)
        {
            // Throws InvalidCastException if the page object does not implement the rectangle
            // interface.
            ILFRectangleAnnotation annotationToSave = (ILFRectangleAnnotation)GetAnnotationToSave(page, updateIfExists);
            CommonSave(annotationToSave);

            if ((int)annotationToSave.BoxStyle != BoxStyle)
				annotationToSave.BoxStyle = (Box_Style)BoxStyle;

            if (annotationToSave.Opacity != (short)Opacity)
				annotationToSave.Opacity = (short)Opacity;

            if (annotationToSave.Thickness != (short)Thickness)
				annotationToSave.Thickness = (short)Thickness;

            if ((int)annotationToSave.LineStyle != LineStyle)
				annotationToSave.LineStyle = (Line_Style)LineStyle;

            if ((int)annotationToSave.LineColor != ColorTranslator.ToOle(LineColor))
				annotationToSave.LineColor = (uint)ColorTranslator.ToOle(LineColor);

            if ((int)annotationToSave.FillColor != ColorTranslator.ToOle(FillColor))
				annotationToSave.FillColor = (uint)ColorTranslator.ToOle(FillColor);

            UpdateRectangle(annotationToSave.Rectangle, Rectangle);
        }
    }

	/// <summary>
	/// Textbox subtype carrying image bytes and a rotation. In the XML, the bytes are the base64
	/// text of a Data element after the Rotation attribute.
	/// </summary>
	public class BitmapAnnotation : TextboxAnnotation
	{
		public BitmapAnnotation()
		{
			Rotation = BPRotation.BPRotationNone;

			// DataLength is not written in the XML; a load sets it from the data, and SaveToLfso
			// copies the bitmap only when it is positive.
			DataLength = 0;

			Type = BPAnnotationTypeEx.BPAnnotationBitmap;
		}

        public byte[] Data;

        public int DataLength;

        [CLSCompliant(false)]
        public BPRotation Rotation;

		[CLSCompliant(false)]
		protected override void SaveProperties(IBPXMLMarkup writer)
		{
			base.SaveProperties(writer);

			writer.WriteAttribute("Rotation", Convert.ToString((int)Rotation));

			// A null Data writes an empty element flagged IsNil="1". An empty array writes an
			// empty element with no flag and loads back as an empty array, so null and empty stay
			// distinct.
			if (Data == null)
			{
				writer.WriteStartElement("Data", "");
				writer.WriteAttribute("IsNil", "1");
			}
			else
			{
				writer.WriteStartElement("Data", Convert.ToBase64String(Data));
			}
			writer.WriteEndElement();
		}

		[CLSCompliant(false)]
		protected override void LoadProperties(IBPXMLMarkup reader)
		{
			base.LoadProperties(reader);

			// Rotation is stored as its int value and cast back to BPRotation. A missing attribute
			// reads as 0.
			Rotation = (BPRotation)Convert.ToInt32(reader.ReadAttribute("Rotation"));

			// If the Data element is missing, flagged IsNil, or holds invalid base64, the
			// FormatException is swallowed. Data and DataLength then keep their current values,
			// which are null and 0 for a newly built object.
			if (reader.FindElement("Data") && (reader.ReadAttribute("IsNil") != "1"))
			{
				string str = reader.ReadData();
                try
                {
                    Data = Convert.FromBase64String(str);
                    DataLength = Data.Length;
                }
                catch (FormatException)
                {
                }
			}
		}

		[CLSCompliant(false)]
		public override void SaveToLfso(ILFPage page, bool updateIfExists)
		{
			ILFBitmapAnnotation annotationToSave = (ILFBitmapAnnotation)GetAnnotationToSave(page, updateIfExists);
            CommonSave(annotationToSave);

            if (annotationToSave.Opacity != (short)Opacity)
                annotationToSave.Opacity = (short)Opacity;

            if ((int)annotationToSave.Rotation != (int)Rotation)
				annotationToSave.Rotation = Rotation;

            // An empty array has DataLength 0 and is not copied, so any bitmap already on the page
            // is kept.
            if (DataLength > 0 && Data != null)
				annotationToSave.Bitmap = Data;

            UpdateRectangle(annotationToSave.Rectangle, Rectangle);
        }
    }

	/// <summary>
	/// File attachment placed at a point. It carries a MIME type, a file name, optional icon bytes
	/// and the attachment data, with the icon and the data each stored as a base64 element.
	/// </summary>
	public class AttachmentAnnotation : Annotation
	{
		public AttachmentAnnotation()
		{
			Icon = null;

			Data = null;

			DataLength = 0;

			IconLength = 0;

			Type = BPAnnotationTypeEx.BPAnnotationAttachment;
		}

        public int X;

        public int Y;

        public string MimeType;

        public byte[] Icon;

        public int IconLength;

        public byte[] Data;

        public int DataLength;

        public string Filename;

		[CLSCompliant(false)]
		protected override void SaveProperties(IBPXMLMarkup writer)
		{
			base.SaveProperties(writer);

			writer.WriteAttribute("Left", Convert.ToString(X));

			writer.WriteAttribute("Top", Convert.ToString(Y));

			writer.WriteAttribute("MimeType", MimeType);

            writer.WriteAttribute("FileName", Filename);

            // Icon and Data follow the same IsNil pattern as BitmapAnnotation. Each element is
            // closed by its own WriteEndElement before the next is opened.
            if (Icon == null)
			{
				writer.WriteStartElement("Icon", "");

                writer.WriteAttribute("IsNil", "1");
			}
			else
			{
				writer.WriteStartElement("Icon", Convert.ToBase64String(Icon));
			}
			writer.WriteEndElement();

			if (Data == null)
			{
				writer.WriteStartElement("Data", "");

                writer.WriteAttribute("IsNil", "1");
			}
			else
			{
				writer.WriteStartElement("Data", Convert.ToBase64String(Data));
			}
			writer.WriteEndElement();
		}

		[CLSCompliant(false)]
		protected override void LoadProperties(IBPXMLMarkup reader)
		{
			base.LoadProperties(reader);

            X = Convert.ToInt32(reader.ReadAttribute("Left"));
			Y = Convert.ToInt32(reader.ReadAttribute("Top"));

            MimeType = reader.ReadAttribute("MimeType");

			Filename = reader.ReadAttribute("FileName");

            // Icon and Data are located independently. A missing, nil or invalid element leaves
            // only its own field and length unchanged.
            if (reader.FindElement("Icon") && (reader.ReadAttribute("IsNil") != "1"))
			{
				string base64Icon = reader.ReadData();

                try
                {
                    Icon = Convert.FromBase64String(base64Icon);
                    IconLength = Icon.Length;
                }
                catch (FormatException)
                {
                }

            }

            if (reader.FindElement("Data") && (reader.ReadAttribute("IsNil") != "1"))
			{
				string base64Data = reader.ReadData();

                try
                {
                    Data = Convert.FromBase64String(base64Data);
                    DataLength = Data.Length;
                }
                catch (FormatException)
                {
                }
            }
		}

		[CLSCompliant(false)]
		public override void SaveToLfso(ILFPage page, bool updateIfExists)
        {
			ILFAttachmentAnnotation annotationToSave = (ILFAttachmentAnnotation)GetAnnotationToSave(page, updateIfExists);
            CommonSave(annotationToSave);

            // MimeType is written when the strings differ by ordinal comparison, including null
            // against a non-null value.
            if (annotationToSave.MimeType != MimeType)
				annotationToSave.MimeType = MimeType;

            // The icon is copied only when IconLength is positive, as the XML load sets it.
            if (Icon != null && IconLength > 0)
				annotationToSave.Icon = Icon;

			// The attachment data is streamed in Open, Write, Close order. Open takes DataLength
			// as the declared size; without data nothing is written, and Close always runs.
			LFAttachmentWriteStream objStm = annotationToSave.WriteStream;

			objStm.Open(DataLength);

			try
			{
				if (Data != null)
					objStm.Write(Data);
			}
			finally
			{
				objStm.Close();
			}

            if (annotationToSave.Filename != Filename)
				annotationToSave.Filename = Filename;

            // The position goes through ConvertPoint onto the page's Position object, after the
            // stream has been closed and the file name set.
            Point position = new Point(X, Y);
            ConvertPoint(annotationToSave.Position, position);
        }
    }

	/// <summary>
	/// Bitmap subtype that adds optional common stamp data, written as a StampData child element
	/// whose content comes from LfCommonStampData.
	/// </summary>
	public class StampAnnotation : BitmapAnnotation
	{
		public StampAnnotation()
		{
			CommonStampData = null;
			Type = BPAnnotationTypeEx.BPAnnotationStamp;
		}

        public LfCommonStampData CommonStampData;

		[CLSCompliant(false)]
		protected override void SaveProperties(IBPXMLMarkup writer)
		{
			base.SaveProperties(writer);

			writer.WriteStartElement("StampData", "");

			// When stamp data exists, LfCommonStampData writes into the open StampData element
			// before it is closed. Otherwise the element is flagged IsNil.
			if (CommonStampData != null)
			{
                CommonStampData.SaveProperties(writer);
			}
			else
			{
				writer.WriteAttribute("IsNil", "1");
			}

			writer.WriteEndElement();
		}

		[CLSCompliant(false)]
		protected override void LoadProperties(IBPXMLMarkup reader)
		{
			base.LoadProperties(reader);

			// CommonStampData is created only for a StampData element not flagged IsNil. Otherwise
			// it keeps its current value, which is null for a new object.
			if (reader.FindElement("StampData") && (reader.ReadAttribute("IsNil") != "1"))
			{
				CommonStampData = new LfCommonStampData();
                CommonStampData.LoadProperties(reader);
			}
		}

		[CLSCompliant(false)]
		public override void SaveToLfso(ILFPage page, bool updateIfExists)
		{
            ILFStampAnnotation annotationToSave = (ILFStampAnnotation)GetAnnotationToSave(page, updateIfExists);
            CommonSave(annotationToSave);

            if (annotationToSave.Opacity != (short)Opacity)
				annotationToSave.Opacity = (short)Opacity;

            if ((int)annotationToSave.Rotation != (int)Rotation)
				annotationToSave.Rotation = Rotation;

            // The stamp's page color comes from FillColor, not LineColor.
            if ((int)annotationToSave.Color != ColorTranslator.ToOle(FillColor))
				annotationToSave.Color = (uint)ColorTranslator.ToOle(FillColor);

			// Data is assigned on every call, without a comparison and without the DataLength
			// check used in BitmapAnnotation.SaveToLfso.
			annotationToSave.Data = Data;

            UpdateRectangle(annotationToSave.Rectangle, Rectangle);
        }
    }
}
