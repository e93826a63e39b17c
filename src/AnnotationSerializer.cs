/*
 * Keeps a list of annotations tied to one file path and moves them between that file and memory. A
 * public constructor calls Open, which reads each Annotation element under the first Annotations
 * element and builds an object of the class chosen by its Type attribute. Open then loads it,
 * marks it read-only and selectable, hands qualifying stamps to an optional callback and appends
 * it to Annotations. Callers may add more through AddAnnotations, and Close then writes every
 * annotation whose ShouldSave is set back to the file through BPXMLMarkup.
 */
using System;
using System.Collections.Generic;
using System.IO;

using BPINTERFACES81Lib;
using Obnevio.BatchProcessor;
using Obnevio.BatchProcessor.ComponentModel;
using Obnevio.BatchProcessor.ComponentModel.Annotations;
using System.Drawing;
using System.Xml;

namespace Obnevio.BatchProcessor
{
    public class AnnotationSerializer
    {
        /// <summary>
        /// Written as the Version attribute of the saved root element; Open does not check it.
        /// </summary>
        public static int ANN_FILE_VERSION = 8000;

        /// <summary>
        /// Called with the caller's callbackData and a loaded stamp whose CommonStampData is
        /// present with an Id other than -1.
        /// </summary>
        public delegate void StampAnnotationImageDataCallback(object callbackData, StampAnnotation annotation);
        
        private string file;
        private StampAnnotationImageDataCallback stampCallback;
        private object callbackdata;

        /// <summary>
        /// Public and mutable. Open appends to it, and Save writes from it in list order.
        /// </summary>
        public List<Annotation> Annotations = new List<Annotation>();

        /// <summary>
        /// Both public constructors pass true for open, so the file is read at once.
        /// </summary>
        public AnnotationSerializer(string file) : this(file, true) { }
        public AnnotationSerializer(string file, StampAnnotationImageDataCallback stampCallback, object callbackData) : this(file, true, stampCallback, callbackData) { }
        private AnnotationSerializer(string file, bool open) : this(file, open, null, null) { }
        /// <summary>
        /// The callback and its data are stored before Open runs, since Open reads them while
        /// loading stamps.
        /// </summary>
        private AnnotationSerializer(string file, bool open, StampAnnotationImageDataCallback stampCallback, object callbackData)
        {
            this.file = file;
            this.stampCallback = stampCallback;
            this.callbackdata = callbackData;
            if (open)
                Open();
        }

        public void AddAnnotations(IEnumerable<Annotation> annotations)
        {
            // If a caller set the public list to null, a new list copies the given annotations.
            // Otherwise they are appended after any loaded ones, duplicates included.
            if (Annotations == null)
                this.Annotations = new List<Annotation>(annotations);
            else
                this.Annotations.AddRange(annotations);
        }

        /// <summary>
        /// Saving happens only through this method, and the object keeps its list afterwards.
        /// </summary>
        public void Close() { Save(); }

        private void Save()
        {
            IBPXMLMarkup xml = new BPXMLMarkup();
            xml.WriteStartElement("Annotations","");
            xml.WriteAttribute("Version", Convert.ToString(ANN_FILE_VERSION));
            for (int i = 0; i < Annotations.Count; i++)
            {
                var annotation = Annotations[i];
                // Annotations with ShouldSave false are left out of the new file, so once it
                // replaces the old one they are gone from disk.
                if (annotation.ShouldSave)
                {
                    annotation.Save(xml);
                }
            }
            xml.WriteEndElement();
            // The new file is written beside the old one, which is replaced only once that write
            // succeeded, so a failed save keeps the old annotations. A failure to delete the old
            // file is swallowed; the move then fails and reports it.
            xml.SaveAs(file + ".tmp");
            try
            {
                File.Delete(file);
            }
            catch { }
            File.Move(file + ".tmp", file);
        }

        /// <summary>
        /// A missing file leaves the list unchanged. Each call appends what it reads, so calling
        /// Open again after construction adds the file's annotations a second time.
        /// </summary>
        public void Open()
        {
            if (!File.Exists(file))
                return;

            // Skipping comments, processing instructions and whitespace lets the descendant and
            // sibling searches, and each annotation's Load, meet only content nodes.
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreComments = true;
            settings.IgnoreProcessingInstructions = true;
            settings.IgnoreWhitespace = true;
            using (XmlReader reader = XmlReader.Create(file, settings))
            {
                // With no Annotations element, or no Annotation child under it, nothing is added.
                if (reader.ReadToFollowing("Annotations"))
                {
                    if (reader.ReadToDescendant("Annotation"))
                    {
                        // Each pass handles one Annotation element. The next-sibling search starts
                        // from wherever Load left the reader.
                        do
                        {
                            string aType = reader.GetAttribute("Type");
                            string atypeName = reader.GetAttribute("TypeName");
                            Annotation annotation = null;
                            // A missing Type attribute gives null, which Convert.ToInt32 turns
                            // into 0. A non-numeric value throws FormatException, and the
                            // annotations read so far stay in the list. A number that matches no
                            // case leaves annotation null, so that element is skipped.
                            int type = Convert.ToInt32(aType);
                            bool isStamp = false;
                            
                            switch (type)
                            {
                                case (int)Obnevio.RepositoryAccess.AnnotationType.Redaction:
                                    annotation = new RedactionAnnotation();
                                    break;
                                // The three text-markup kinds share LinkedAnnotation, and Polyline
                                // and Freehand share VectorAnnotation.
                                case (int)Obnevio.RepositoryAccess.AnnotationType.Highlight:
                                case (int)Obnevio.RepositoryAccess.AnnotationType.Strikeout:
                                case (int)Obnevio.RepositoryAccess.AnnotationType.Underline:
                                    annotation = new LinkedAnnotation();
                                    break;
                                case (int)Obnevio.RepositoryAccess.AnnotationType.StickyNote:
                                    annotation = new StickyNoteAnnotation();
                                    break;
                                case (int)Obnevio.RepositoryAccess.AnnotationType.Attachment:
                                    annotation = new AttachmentAnnotation();
                                    break;
                                case (int)Obnevio.RepositoryAccess.AnnotationType.TextBox:
                                    annotation = new TextboxAnnotation();
                                    break;
                                case (int)Obnevio.RepositoryAccess.AnnotationType.FastTextBox:
                                    annotation = new BitmapAnnotation();
                                    break;
                                case (int)Obnevio.RepositoryAccess.AnnotationType.Line:
                                    annotation = new LineAnnotation();
                                    break;
                                case (int)Obnevio.RepositoryAccess.AnnotationType.Rectangle:
                                    annotation = new RectangleAnnotation();
                                    break;
                                case (int)Obnevio.RepositoryAccess.AnnotationType.Polyline:
                                case (int)Obnevio.RepositoryAccess.AnnotationType.Freehand:
                                    annotation = new VectorAnnotation();
                                    break;
                                case (int)Obnevio.RepositoryAccess.AnnotationType.Callout:
                                    annotation = new CalloutAnnotation();
                                    break;
                                case (int)Obnevio.RepositoryAccess.AnnotationType.Stamp:
                                    annotation = new StampAnnotation();
                                    isStamp = true;
                                    break;
                            }

                            if (annotation != null)
                            {
                                annotation.Load(reader);
                                // Read-only and selectable are set after Load, so they hold
                                // whatever the element contains.
                                annotation.CanBeSelected = true;
                                annotation.IsReadOnly = true;
                            }
                          
                            // Runs after Load, so the callback sees the loaded CommonStampData.
                            // Stamps without that data, or with Id -1, are not passed on.
                            if (isStamp && stampCallback != null)
                            {
                                StampAnnotation stamp = annotation as StampAnnotation;
                                if (stamp.CommonStampData != null && stamp.CommonStampData.Id != -1)
                                {
                                    stampCallback(this.callbackdata,(StampAnnotation)annotation);
                                }
                            }

                            if (annotation != null)
                                this.Annotations.Add(annotation);
                        }
                        while (reader.ReadToNextSibling("Annotation"));
                    }
                }
            }
        }
    }
}
