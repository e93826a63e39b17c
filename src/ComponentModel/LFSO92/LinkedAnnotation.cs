using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using Obnevio.Project;
using BPIClientLib;
using LFSO110Lib;
using Convert = System.Convert;

namespace Obnevio.BatchProcessor.ComponentModel.LFSO92
{
    /// <summary>
    /// Represents a linked annotation in the anntoation hierarchy.
    /// </summary>
    public class LinkedAnnotation : Annotation
    {
        // DATA Elements
        public List<Rectangle> Rectangles;
        public int Start;
        public int End;
        public Color Color;

        // Constructors
        /// <summary>
        /// Constructs a new LFLinkedAnnotation
        /// </summary>
        public LinkedAnnotation()
        {
            // A new linked annotation starts with Start and End at -1, black color and no
            // rectangles.
            Start = -1;
            End = -1;
            Color = Color.FromArgb(0, 0, 0);
            Rectangles = new List<Rectangle>();

            // The default type is Highlight. Set Type for any other linked kind.
            Type = BPAnnotationTypeEx.BPAnnotationType_Highlight;
        }

        // ****** XML save and loading methods ******
        /// <summary>
        /// Saves the linked annotation to the specified writer.
        /// </summary>
        /// <param name="writer">The writer with which to save the linked properties.</param>
        [CLSCompliant(false)]
        protected override void SaveProperties(IBPXMLMarkup writer)
        {
            // Base attributes come first, then the Linked child. LoadProperties reads them in the
            // same order.
            base.SaveProperties(writer);

            writer.WriteStartElement("Linked", "");
            writer.WriteAttribute("Start", Convert.ToString(Start));
            writer.WriteAttribute("End", Convert.ToString(End));
            // The color is stored as an OLE integer and alpha is dropped. For example,
            // FromArgb(255, 0, 0) is written as 255.
            writer.WriteAttribute("Color", Convert.ToString(ColorTranslator.ToOle(Color)));

            writer.WriteStartElement("Rectangles", "");
            for (int i = 0; i < Rectangles.Count; i++)
            {
                Rectangle r = Rectangles[i];
                writer.WriteStartElement("Rectangle", "");
                // Edges are written rather than size. LoadProperties rebuilds width and height
                // from them.
                writer.WriteAttribute("Top", Convert.ToString(r.Top));
                writer.WriteAttribute("Bottom", Convert.ToString(r.Bottom));
                writer.WriteAttribute("Left", Convert.ToString(r.Left));
                writer.WriteAttribute("Right", Convert.ToString(r.Right));
                writer.WriteEndElement(); //!Rectangle
            }

            writer.WriteEndElement(); //!Rectangles
            writer.WriteEndElement(); //!Linked
        }

        /// <summary>
        /// Loads the properties from the LFLinkedAnnotation from the specified reader.
        /// </summary>
        /// <param name="reader">The XML reader from which to load the propertires.</param>
        [CLSCompliant(false)]
        protected override void LoadProperties(IBPXMLMarkup reader)
        {
            base.LoadProperties(reader);

            // Without a Linked element, Start, End, Color and Rectangles keep their current
            // values.
            if (reader.FindElement("Linked"))
            {
                Start = Convert.ToInt32(reader.ReadAttribute("Start"));
                End = Convert.ToInt32(reader.ReadAttribute("End"));
                Color = ColorTranslator.FromOle(Convert.ToInt32(reader.ReadAttribute("Color")));

                // Load rectangles
                if (reader.FindElement("Rectangles"))
                {
                    // The list is cleared only when a Rectangles element exists, so loading
                    // replaces the rectangles rather than appending to them.
                    Rectangles.Clear();
                    // FindChild enters the first Rectangle and FindSibling walks the rest. An
                    // empty Rectangles element leaves the list empty.
                    if (reader.FindChild("Rectangle"))
                    {
                        do
                        {
                            int top = Convert.ToInt32(reader.ReadAttribute("Top"));
                            int bottom = Convert.ToInt32(reader.ReadAttribute("Bottom"));
                            int left = Convert.ToInt32(reader.ReadAttribute("Left"));
                            int right = Convert.ToInt32(reader.ReadAttribute("Right"));
                            Rectangle rectangle = new Rectangle();
                            rectangle.Y = top;
                            // For example, Top 20, Bottom 60, Left 10, Right 40 gives Y 20, Height
                            // 40, X 10, Width 30.
                            rectangle.Height = bottom - top;
                            rectangle.X = left;
                            rectangle.Width = right - left;
                            Rectangles.Add(rectangle);
                        }
                        while (reader.FindSibling("Rectangle"));
                    }
                }
            }
        }

        // ***** ObneVio save methods *****

        private ILFRectangle GetRectangle(ILFLinkedAnnotation pAnn, int index)
        {
            try
            {
                // The COM rectangle list is 1-based, so list index 0 maps to rectangle 1. When the
                // annotation has fewer rectangles, or the lookup raises a COMException, the error
                // is shown and a new rectangle is added instead.
                if (pAnn.RectangleCount >= (index + 1))
                {
                    return pAnn.get_Rectangle(index + 1);
                }
            }
            catch (COMException ex)
            {
                Obnevio.Project.BaseProject.ShowErrorMessage(ex);
            }

            return pAnn.AddRectangle();
        }

        /// <summary>
        /// Updates the rectangles of the given <see cref="LinkedAnnotation"/>
        /// </summary>
        [CLSCompliant(false)]
        protected virtual void UpdateRectangles(LFSO110Lib.ILFLinkedAnnotation pAnn)
        {
            // The count is taken before any rectangles are added, so the removal step compares
            // against the original count.
            int sourceRectCount = pAnn.RectangleCount;

            for (int i = 0; i < Rectangles.Count; i++)
            {
                ILFRectangle rect = GetRectangle(pAnn, i);
                UpdateRectangle(rect, Rectangles[i]);
            }

            // if thre are more rectangles we remove them from the annotation.
            if (sourceRectCount > Rectangles.Count)
            {
                // Removal runs from the highest 1-based index down to Rectangles.Count + 1, so
                // indexes still to be visited do not shift. For example, with 5 existing and 3
                // local rectangles, 5 is removed and then 4.
                for (int i = sourceRectCount; i > Rectangles.Count; i--)
                {
                    ILFRectangle rect = pAnn.get_Rectangle(i);
                    pAnn.RemoveRectangle(rect as LFRectangle);
                }
            }
        }


        /// <summary>
        /// Saves the LFLinkedAnnotation annotation annotation to ObneVio.
        /// </summary>
        /// <param name="page">The page with which to save the annotation.</param>
        /// <param name="updateIfExists"></param>
        [CLSCompliant(false)]
        public override void SaveToLfso(ILFPage page, bool updateIfExists)
        {
            // updateIfExists chooses between looking up by LFData.Id and creating a new annotation
            // of this Type. The result must be a linked annotation.
            ILFLinkedAnnotation pAnn = (ILFLinkedAnnotation)GetAnnotationToSave(page, updateIfExists);

            // Common properties are written first, then the rectangles, the color and the range.
            CommonSave(pAnn);// Set the properties all LF linked annotations have

            UpdateRectangles(pAnn);

            // Colors are compared as OLE integers, and the COM property holds the unsigned form.
            // Like the other values, the color is assigned only when it differs.
            if (((int)pAnn.Color) != ColorTranslator.ToOle(Color))
                pAnn.Color = (uint)ColorTranslator.ToOle(Color);

            if (pAnn.Start != Start)
                pAnn.Start = Start;
            if (pAnn.End != End)
                pAnn.End = End;
        }
    }
}
