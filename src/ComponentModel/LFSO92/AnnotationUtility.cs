/*
 * Reads an XML annotations file into a list of Annotation objects while it is being constructed.
 * Callers can put further annotations at the front of the list and copy all of them onto a
 * repository page. Close writes the list back to the same path, empties it and forgets the path,
 * so later Close calls write nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Obnevio.BatchProcessor.Utils102;
using BPIClientLib;

namespace Obnevio.BatchProcessor.ComponentModel.LFSO92
{
    [CLSCompliant(false)]
    public class AnnotationUtility
    {
        /// <summary>
        /// Written as the Version attribute on every save, whatever version was read.
        /// </summary>
        private static int ANN_FILE_VERSION = 8000;

        public List<Annotation> Annotations;

        private string file;

        public AnnotationUtility(string filename)
        {
            Annotations = new List<Annotation>();
            file = filename;
            Open();
        }

        /// <summary>
        /// Saves any changes to the annotations file.
        /// </summary>
        public void Close()
        {
            // Safeguard against another program calling close more than once.
            if (Annotations != null && file != null)
            {
                Save();
                // Clearing after the save leaves the object with an empty list. Together with the
                // null path, this makes AddAnnotationsToPage send nothing afterwards.
                Annotations.Clear();
            }

            file = null;
        }

        private void Open()
        {
            string version;
            IBPXMLMarkup reader = new BPXMLMarkup();
            reader.OpenFile(file);
            
            if (reader.FindElement("Annotations"))
            {
                version = reader.ReadAttribute("Version");
                // The version read from the file is set on the reader before any annotation is
                // loaded through it.
                reader.Version = version;
                
                if (reader.FindElement("Annotation"))
                {
                    string temp;
                    do
                    {
                        Annotation nextAnnotation = null;
                        temp = reader.ReadAttribute("Type");
                        
                        // Type codes map to classes: 0, 4 and 6 share LinkedAnnotation, and 14 and
                        // 17 share VectorAnnotation. Any other code, such as 1 or 3, leaves
                        // nextAnnotation null and the element is skipped. A missing Type reads as
                        // 0, and non-numeric text throws FormatException.
                        switch (Convert.ToInt32(temp))
                        {
							case 2:
								nextAnnotation = new RedactionAnnotation();
                                break;
                            case 0:
                            case 4:
                            case 6:
                                nextAnnotation = new LinkedAnnotation();
                                break;
                            case 8:
                                nextAnnotation = new StickyNoteAnnotation();
                                break;
                            case 9:
                                nextAnnotation = new AttachmentAnnotation();
                                break;
                            case 10:
                                nextAnnotation = new TextboxAnnotation();
                                break;
                            case 11:
                                nextAnnotation = new BitmapAnnotation();
                                break;
                            case 12:
                                nextAnnotation = new LineAnnotation();
                                break;
                            case 13:
                                nextAnnotation = new RectangleAnnotation();
                                break;
                            case 14:
                            case 17:
                                nextAnnotation = new VectorAnnotation();
                                break;
                            case 15:
                                nextAnnotation = new CalloutAnnotation();
                                break;
                            case 16:
                                nextAnnotation = new StampAnnotation();
                                break;
                        }

                        if (nextAnnotation != null)
                        {
                            // The annotation is added before it loads. If Load throws, the partly
                            // loaded object stays in the list.
                            Annotations.Add(nextAnnotation);
                            nextAnnotation.Load(reader);
                        }
                    } while (reader.FindSibling("Annotation"));
                }
            }
            reader.Close();
        }

        private void Save()
        {
            int i;
            // The new content is written beside the file first and replaces it only once complete,
            // so a failed save keeps the old annotations.
            IBPXMLMarkup writer = new BPXMLMarkup();
            writer.WriteStartElement("Annotations", "");
            writer.WriteAttribute("Version", Convert.ToString(ANN_FILE_VERSION));
            for (i = 0; i < Annotations.Count; i++)
            {
                Annotations[i].Save(writer);
            }

            writer.WriteEndElement();
            writer.SaveAs(file + ".tmp");
            File.Delete(file);
            File.Move(file + ".tmp", file);
        }

        public void AddAnnotations(List<Annotation> newAnnotations)
        {
            if (newAnnotations != null)
            {
                // New annotations go in front of those read from the file, so they are saved and
                // sent to a page first. A null list is ignored.
                Annotations.InsertRange(0, newAnnotations);
            }
        }

        [CLSCompliant(false)]
        public void AddAnnotationsToPage(LFSO110Lib.ILFPage page)
        {
            foreach (Annotation annotation in Annotations)
            {
                // updateIfExists is always false here. page.Update runs once, after every
                // annotation has been written to the page.
                annotation.SaveToLfso(page, false);
            }
            
            page.Update();
        }
    }
}
