/*
 * A data record for a stamp, holding its Id, name, public flag, repository and owner, written and
 * read as attributes. The methods are virtual, so a subclass can add attributes by overriding them
 * and calling the base version.
 */
using BPINTERFACES81Lib;
using System;
using System.Xml;

namespace Obnevio.BatchProcessor.ComponentModel.Annotations
{
    public class LfCommonStampData
    {
        public int Id;
        public string Name;
        public bool IsPublic;
        public string Repository;
        public string Owner;

        [CLSCompliant(false)]
        public virtual void SaveProperties(IBPXMLMarkup writer)
        {
            writer.WriteAttribute("Id", Id.ToString());
            writer.WriteAttribute("Repository", Repository);
            writer.WriteAttribute("IsPublic", IsPublic ? "1" : "0");
            writer.WriteAttribute("Name", Name);
            writer.WriteAttribute("Owner", Owner);
        }

        [CLSCompliant(false)]
        public virtual void LoadProperties(IBPXMLMarkup reader)
        {
            Id = Convert.ToInt32(reader.ReadAttribute("Id"));
            Repository = reader.ReadAttribute("Repository");
            // IsPublic is true only for the exact value "1". Anything else, including an absent
            // attribute, loads as false.
            IsPublic = reader.ReadAttribute("IsPublic") == "1";
            Owner = reader.ReadAttribute("Owner");
            Name = reader.ReadAttribute("Name");
        }

        public virtual void LoadProperties(XmlReader reader)
        {
            // An absent Id attribute comes back from GetAttribute as null, which Convert.ToInt32
            // turns into 0.
            Id = Convert.ToInt32(reader.GetAttribute("Id"));
            Repository = reader.GetAttribute("Repository");
            IsPublic = reader.GetAttribute("IsPublic") == "1";
            Owner = reader.GetAttribute("Owner");
            Name = reader.GetAttribute("Name");
        }
    }
}
