/*
 * A plain data record for an annotation's Id, comment, page number, privacy flag and protection
 * flag. It is saved and loaded as attributes through IBPXMLMarkup or XmlReader, and copied field
 * by field in Clone.
 */
using BPINTERFACES81Lib;
using System.Xml;

namespace Obnevio.BatchProcessor.ComponentModel.Annotations
{
    public class LfAnnotationData
    {
        public int Id;
        public string Comment;
        public int PageNumber;
        public bool IsPrivate;
        public bool IsProtected;

        [System.CLSCompliant(false)]
        public void SaveProperties(IBPXMLMarkup writer)
        {
            writer.WriteAttribute("Id", this.Id.ToString());
            writer.WriteAttribute("Comment", this.Comment);
            writer.WriteAttribute("PageNumber", this.PageNumber.ToString());
            // Privacy is stored inverted, as IsPublic: IsPrivate true writes "0" and false writes
            // "1".
            writer.WriteAttribute("IsPublic", this.IsPrivate ? "0" : "1");
            writer.WriteAttribute("IsProtected", this.IsProtected ? "1" : "0");
        }

        [System.CLSCompliant(false)]
        public void LoadProperties(IBPXMLMarkup reader)
        {
            this.Id = System.Convert.ToInt32(reader.ReadAttribute("Id"));
            this.Comment = reader.ReadAttribute("Comment");
            this.PageNumber = System.Convert.ToInt32(reader.ReadAttribute("PageNumber"));
            // Only an IsPublic value of exactly "0" marks the data private, so a missing or other
            // value loads as public. IsProtected likewise needs exactly "1".
            this.IsPrivate = reader.ReadAttribute("IsPublic") == "0";
            this.IsProtected = reader.ReadAttribute("IsProtected") == "1";
        }

        public void LoadProperties(XmlReader reader)
        {
            this.Id = System.Convert.ToInt32(reader.GetAttribute("Id"));
            this.Comment = reader.GetAttribute("Comment");
            this.PageNumber = System.Convert.ToInt32(reader.GetAttribute("PageNumber"));
            this.IsPrivate = reader.GetAttribute("IsPublic") == "0";
            this.IsProtected = reader.GetAttribute("IsProtected") == "1";
        }

        public virtual LfAnnotationData Clone()
        {
            try
            {
                // CreateInstance(GetType()) gives a subclass a clone of its own type, but only the
                // five fields declared here are copied. If creation throws, for example because
                // there is no parameterless constructor, the exception is swallowed and null is
                // returned.
                LfAnnotationData instance = (LfAnnotationData)System.Activator.CreateInstance(GetType());
                instance.Id = Id;
                instance.Comment = Comment;
                instance.PageNumber = PageNumber;
                instance.IsPrivate = IsPrivate;
                instance.IsProtected = IsProtected;
                return instance;
            }
            catch
            {
            }
            return null;
        }
    }
}
