/*
 * An ordered list of post-processing groups, with XML persistence and execution. ReadXml appends
 * the groups found inside a PostProcessingGroupCollection element to whatever the list already
 * holds, and WriteXml writes them back in list order. ShouldRun reports whether any group applies
 * to an entry type. Run passes each applicable group the original and resolved entries, the
 * database, a token resolver and an error callback. Paths gathers the target path of every
 * MoveAction across all groups.
 */
using Obnevio.Serialization;
using LFSO110Lib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Obnevio.BatchProcessor.ComponentModel.LFCE
{
    public class PostProcessingGroupCollection : ILfSerializable
    {
        private List<PostProcessingGroup> postProcessingGroups = new List<PostProcessingGroup>();

        public void AddGroup(PostProcessingGroup group)
        {
            this.postProcessingGroups.Add(group);
        }

        public void RemoveGroup(PostProcessingGroup group)
        {
            // Removes only the first occurrence equal to the given group.
            this.postProcessingGroups.Remove(group);
        }

        public IEnumerable<PostProcessingGroup> Groups => this.postProcessingGroups;

        public IEnumerable<string> Paths
        {
            get
            {
                // Built fresh on each read, group by group and action by action in stored order.
                // Actions of other types are skipped.
                List<string> list = new List<string>();
                foreach (PostProcessingGroup group in this.Groups)
                {
                    foreach (LFCEPostProcessBase action in group.Actions)
                    {
                        if (action is MoveAction)
                            list.Add((action as MoveAction).Path);
                    }
                }
                return (IEnumerable<string>)list;
            }
        }

        public void ReadXml(XmlReader reader, Version version, IServiceProvider provider)
        {
            if (reader.IsEmptyElement)
            {
                XmlUtility.ReadEmptyElement(reader, "PostProcessingGroupCollection");
            }
            else
            {
                reader.ReadStartElement("PostProcessingGroupCollection");
                // Each group's ReadXml has to leave the reader on the next sibling. The loop stops
                // at the first node not named PostProcessingGroup, which ReadEndElement then
                // expects to be the closing tag.
                while (reader.Name == "PostProcessingGroup")
                {
                    PostProcessingGroup postProcessingGroup = new PostProcessingGroup();
                    postProcessingGroup.ReadXml(reader, version, provider);
                    this.AddGroup(postProcessingGroup);
                }
                reader.ReadEndElement();
            }
        }

        public void WriteXml(XmlWriter writer, IServiceProvider provider)
        {
            writer.WriteStartElement("PostProcessingGroupCollection");
            foreach (PostProcessingGroup postProcessingGroup in this.postProcessingGroups)
                postProcessingGroup.WriteXml(writer, provider);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Returns true as soon as one group applies, and false for an empty collection.
        /// </summary>
        internal bool ShouldRun(EntryTypes entryType)
        {
            foreach (PostProcessingGroup postProcessingGroup in this.Groups)
            {
                if (postProcessingGroup.ShouldRun(entryType))
                    return true;
            }
            return false;
        }

        internal void Run(
          EntryTypes entryType,
          ILFEntry originalEntry,
          ILFEntry resolvedEntry,
          ILFDatabase db,
          Func<string, ILFEntry, string> tokenResolver,
          Action<string> SendError)
        {
            foreach (PostProcessingGroup postProcessingGroup in this.Groups)
            {
                // Each group runs inside its own try, so an exception in one group is reported
                // through SendError with its message only, and the remaining groups still run.
                try
                {
                    // ShouldRun is checked again for each group, so only the groups for this entry
                    // type run, even when the caller skipped ShouldRun on the collection.
                    if (postProcessingGroup.ShouldRun(entryType))
                        postProcessingGroup.Run(originalEntry, resolvedEntry, db, tokenResolver, SendError);
                }
                catch (Exception ex)
                {
                    SendError(ex.Message);
                }
            }
        }
    }
}
