/*
 * Reads the trustee data of the user signed in on an LFSO connection, and of that user's groups,
 * and lets callers read and set their attributes. Group names and trustee objects are fetched from
 * the repository on first use and cached per instance. GetAttribute looks at the user first and
 * then at each group in turn. Attribute changes stay on the cached trustee objects until Update
 * writes them back. The provider owns the connection and disposes it in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using LFSO110Lib;

namespace Obnevio.BatchProcessor.ComponentModel.LFSO92
{
    /// <summary>
    /// The signed-in user of a connection, its groups and the attributes of both. Trustees are read
    /// on first use; attributes set here are written back by Update.
    /// </summary>
    internal class TrusteeInfoProvider : ITrusteeInfoProvider
    {
        /// <summary>
        /// Owned by this provider: Dispose disposes it and sets this field to null.
        /// </summary>
        private Lfso92Connection connection;
        /// <summary>
        /// The user's trustee, read on the first access to the User property and then reused.
        /// </summary>
        private ILFTrustee user;
        /// <summary>
        /// Stays null until Groups is first read; a failed read leaves it null, so the next read
        /// tries again.
        /// </summary>
        private List<string> groups;
        /// <summary>
        /// Keys ignore case, so "Staff" and "staff" share one trustee object; Update writes back
        /// every entry.
        /// </summary>
        private Dictionary<string, ILFTrustee> groupTrustees = new Dictionary<string, ILFTrustee>(StringComparer.OrdinalIgnoreCase);

        public TrusteeInfoProvider(Lfso92Connection connection)
        {
            if (connection == null)
            {
                throw ER.NewArgumentNullException("connection");
            }

            this.connection = connection;
        }

        public IEnumerable<string> Groups
        {
            get
            {
                // The list is assigned only after the whole collection has been enumerated, so a
                // partial list is never cached.
                if (this.groups == null)
                {
                    try
                    {
                        var names = new List<string>();
                        foreach (string name in (LFGroupNameCollection)this.connection.GetGroupNames())
                        {
                            names.Add(name);
                        }

                        this.groups = names;
                    }
                    catch (Exception ex)
                    {
                        // Any failure is rethrown as an ER exception carrying the connection's
                        // user name and the inner message.
                        throw ER.NewException(ER.ErrorReadingTrustees, ex, this.connection.ConnectionInfo.User, ex.Message);
                    }
                }

                return this.groups;
            }
        }

        public string UserName
        {
            get { return this.connection.UserName; }
        }

        public string RepositoryName
        {
            get { return this.connection.DatabaseName; }
        }

        /// <summary>
        /// The user's own value, else the value of the first of its groups that has one.
        /// </summary>
        public string GetAttribute(string name)
        {
            // Only null counts as missing, so an empty string set on the user stops the lookup and
            // is returned.
            string value = this.User.Attributes.get_Value(name);
            if (value != null)
            {
                return value;
            }

            // Groups are tried in the order the connection returns them. If the user and group A
            // have no "Dept" and group B has "Sales", the result is "Sales". Each group tried is
            // cached, so a later Update writes it back too.
            foreach (string group in this.Groups)
            {
                value = this.GetGroupAttribute(group, name);
                if (value != null)
                {
                    return value;
                }
            }

            return null;
        }

        public void SetAttribute(string name, string value)
        {
            // Changes only the cached trustee; nothing reaches the repository until Update.
            this.User.Attributes.set_Value(name, value);
        }

        public IDictionary<string, string> GetAttributes(string[] filters)
        {
            return ReadAttributes(this.User, filters);
        }

        public string GetGroupAttribute(string group, string attribute)
        {
            // Reads and caches the group's trustee on first use, so it is also included in Update.
            return this.Group(group).Attributes.get_Value(attribute);
        }

        public void SetGroupAttribute(string group, string attribute, string value)
        {
            this.Group(group).Attributes.set_Value(attribute, value);
        }

        public IDictionary<string, string> GetGroupAttributes(string group, string[] filters)
        {
            return ReadAttributes(this.Group(group), filters);
        }

        /// <summary>
        /// Writes back the attributes of every trustee read so far; the repository's refusal comes
        /// as LFSOException.
        /// </summary>
        public void Update()
        {
            try
            {
                // The user is written only if its trustee was read, which happens on any user
                // attribute call.
                if (this.user != null)
                {
                    this.user.Update();
                }

                // Every cached group is written, including groups that were only read. A failure
                // stops the loop, so the remaining groups are not written.
                foreach (ILFTrustee group in this.groupTrustees.Values)
                {
                    group.Update();
                }
            }
            catch (COMException ex)
            {
                // Only COM errors that the repository reports become LFSOException; other COM
                // errors are rethrown with their original stack.
                if (LFSOException.IsLFSOException(ex))
                {
                    throw new LFSOException(ex);
                }

                throw;
            }
        }

        public void Dispose()
        {
            // A second call finds the field null and does nothing.
            if (this.connection != null)
            {
                this.connection.Dispose();
                this.connection = null;
            }
        }

        private ILFTrustee User
        {
            get
            {
                if (this.user == null)
                {
                    this.user = this.ReadTrustee(this.UserName);
                }

                return this.user;
            }
        }

        private ILFTrustee Group(string name)
        {
            ILFTrustee group;
            // One repository read per group name, compared without case.
            if (!this.groupTrustees.TryGetValue(name, out group))
            {
                group = this.ReadTrustee(name);
                this.groupTrustees[name] = group;
            }

            return group;
        }

        private ILFTrustee ReadTrustee(string name)
        {
            try
            {
                return (ILFTrustee)this.connection.Repository.GetTrusteeByName(name);
            }
            catch (Exception ex)
            {
                // The error names the trustee that could not be read.
                throw ER.NewException(ER.ErrorReadingTrustee, ex, name, ex.Message);
            }
        }

        /// <summary>
        /// All attributes, or those named in filters (names compared without case).
        /// </summary>
        private static IDictionary<string, string> ReadAttributes(ILFTrustee trustee, string[] filters)
        {
            // Result keys ignore case, like the filter comparison below.
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            ILFTrusteeAttributes attributes = trustee.Attributes;
            foreach (string name in attributes)
            {
                // A null or empty filter array returns every attribute. With filters {"dept"}, an
                // attribute named "Dept" is kept.
                if (filters == null || filters.Length == 0 || Array.Exists(filters, f => string.Equals(f, name, StringComparison.OrdinalIgnoreCase)))
                {
                    result[name] = attributes.get_Value(name);
                }
            }

            return result;
        }
    }
}
