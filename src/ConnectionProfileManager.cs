namespace Obnevio.BatchProcessor
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Xml;

    /// <summary>
    /// The ConnectionProfileManager is responsible for reading and writing connection profiles.
    /// </summary>
    /// <remarks>
    /// The <i>final</i> connection profile is stored in the ConnectionProfiles xml file in 
    /// the User folder.<p/>
    /// The <i>provisional</i> connection profile is stored in the ConnectionProfiles
    /// file in the Common folder.  If this file exists it is 
    /// the provider of default connection profiles for the user.  It may
    /// not be modified by the user, but is accessible for update by
    /// administrators. 
    /// </remarks>
    public class ConnectionProfileManager : IDisposable
    {
        /// <summary>
        /// Each store has a loaded list plus pending added, changed and deleted lists. Save merges
        /// the pending lists into the loaded one and rewrites the file.
        /// </summary>
        private List<ConnectionProfile> systemProfiles = new List<ConnectionProfile>();
        private List<ConnectionProfile> userProfiles = new List<ConnectionProfile>();
        private List<ConnectionProfile> changedSystemProfile = new List<ConnectionProfile>();
        private List<ConnectionProfile> changedUserProfile = new List<ConnectionProfile>();
        private List<ConnectionProfile> deletedSystemProfile = new List<ConnectionProfile>();
        private List<ConnectionProfile> deletedUserProfile = new List<ConnectionProfile>();
        private List<ConnectionProfile> addedUserProfile = new List<ConnectionProfile>();
        private List<ConnectionProfile> addedSystemProfile = new List<ConnectionProfile>();

        /// <summary>
        /// Runs once per AppDomain before first use, so both profile folders exist before any read
        /// or write. The paths end in a backslash, which WriteProfiles relies on when it appends
        /// the file name.
        /// </summary>
        static ConnectionProfileManager()
        {
            //ensure system connectionprofiles folder exists
            string commonFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Obnevio\Quick Fields\";

            if (!Directory.Exists(commonFolder))
            {
                Directory.CreateDirectory(commonFolder);
            }
            //ensure local user connectionprofiles folder exists
            string localFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Obnevio\Quick Fields\";
            if (!Directory.Exists(localFolder))
            {
                Directory.CreateDirectory(localFolder);
            }
        }

        /// <summary>
        /// Constructs a new ConnectionProfileManager
        /// </summary>
        /// <remarks>The constructor reads all the connectionprofiles that are
        /// in the System and User area.</remarks>
        public ConnectionProfileManager()
        {
            // System profiles are read before user ones. A read failure propagates, and the
            // manager is not constructed.
            this.ReadSystemProfiles();
            this.ReadUserProfiles();
        }

        /// <summary>
        /// Dispose resources.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Writes non file backed profile collection
        /// to profilefilename into the folderpath
        /// </summary>
        /// <param name="folderpath">destination folder.</param>
        /// <param name="existing">the list of existing profiles loaded from storage.</param>
        /// <param name="Removed">the list of profiles to be removed from storage.</param>
        /// <param name="Added">the list of new profiles to be written to storage.</param>
        /// <param name="Changed">the list of profiles that have changed and need to be rewritten to storage.</param>
        private void WriteProfiles(string folderpath, IList<ConnectionProfile> existing,
            IList<ConnectionProfile> Removed,
            IList<ConnectionProfile> Added,
            IList<ConnectionProfile> Changed)
        {
            if (!Directory.Exists(folderpath))
            {
                Directory.CreateDirectory(folderpath);
            }

            // This is plain concatenation, so folderpath must end with a separator.
            string fullfilepath = folderpath + @"ConnectionProfiles.xml";
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            //check for existing profiles to be removed or changed
            foreach (ConnectionProfile existprofile in Removed)
            {
                // Each inner loop breaks right after Remove, so the modified list is never
                // enumerated again. Enumerating it again would throw InvalidOperationException.
                foreach (ConnectionProfile xxx in existing)
                {
                    //remove profiles that are in file from profile list
                    if (existprofile.ProfileName == xxx.ProfileName)
                    {
                        existing.Remove(xxx);
                        break;
                    }
                }
            }

            //check to see if changed profile really is "added" since it 
            //wasn't there originally.
            foreach (ConnectionProfile added in Added)
            {
                bool stored = false;
                foreach (ConnectionProfile exist in existing)
                {
                    if (exist.ProfileName == added.ProfileName)
                    {
                        // An added profile whose name is already stored is queued as a change
                        // instead, so the stored entry takes its values below.
                        Changed.Add(added);
                        stored = true;
                        break;
                    }
                }

                if (!stored)
                    existing.Add(added);
            }

            foreach (ConnectionProfile changedprofile in Changed)
            {
                foreach (ConnectionProfile exist in existing)
                {
                    if (exist.ProfileName == changedprofile.ProfileName)
                    {
                        // Only the first entry with a matching name is updated.
                        exist.Assign(changedprofile);
                        break;
                    }
                }
            }

            using (StringWriter sw = new StringWriter(sb))
            {
                using (XmlTextWriter writer = new XmlTextWriter(sw))
                {
                    // Written without an XML declaration or indentation, which is the exact shape
                    // ReadProfiles expects.
                    writer.WriteStartElement("ConnectionProfileManager");
                    foreach (ConnectionProfile p in existing)
                    {
                        p.WriteXml(writer);
                    }

                    writer.WriteEndElement();
                }
            }
            // The whole file is replaced. If this throws, the pending lists are not cleared, so a
            // later Save tries them again.
            File.WriteAllText(fullfilepath, sb.ToString());


            // Cleared only after the file is written. existing is the live list and already
            // matches the file.
            Added.Clear();
            Removed.Clear();
            Changed.Clear();
        }

        /// <summary>
        /// Reads the list of ConnectionProfiles.xml from the folderpath
        /// and puts them in to profiles.
        /// </summary>
        /// <param name="fullfilepath">The path of the ConnectionProfiles.xml file.</param>
        /// <param name="list">ConnectionProfile list to store the found ConnectionProfiles in.</param>
        private void ReadProfiles(string fullfilepath, IList<ConnectionProfile> list)
        {
            // The list is emptied first, so a missing file leaves no profiles rather than stale
            // ones.
            list.Clear();
            if (!File.Exists(fullfilepath))
            {
                return;
            }

            try
            {
                using (StringReader sr = new StringReader(File.ReadAllText(fullfilepath)))
                {
                    using (XmlTextReader reader = new XmlTextReader(sr))
                    {
                        reader.DtdProcessing = DtdProcessing.Ignore;
                        reader.XmlResolver = null;
                        // The first node must be the root element. An XML declaration, comment or
                        // leading whitespace stops here and yields an empty list.
                        reader.Read();
                        if (reader.Name == "ConnectionProfileManager")
                        {
                            reader.Read();
                            // Whitespace nodes are not skipped, so whitespace between profiles
                            // ends the loop early.
                            while (reader.Name == "ConnectionProfile")
                            {
                                ConnectionProfile profile = new ConnectionProfile();
                                profile.ReadXml(reader);
                                list.Add(profile);
                                // Consumes the end tags after each profile so the reader lands on
                                // the next start element or leaves the loop.
                                while (reader.NodeType == XmlNodeType.EndElement)
                                {
                                    reader.ReadEndElement();
                                }
                            }
                        }
                    }
                }
            }
            catch (XmlException)
            {
                // Both handlers rethrow unchanged, so parse and I/O errors reach the caller.
                throw;
            }
            catch (IOException)
            {
                throw;
            }
        }

        private void ReadSystemProfiles()
        {
            string fullfilepath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Obnevio\Quick Fields\" + @"ConnectionProfiles.xml";
            this.ReadProfiles(fullfilepath, this.systemProfiles);
            // Sorted by ProfileName through ConnectionProfile.CompareTo.
            this.systemProfiles.Sort();
        }

        private void ReadUserProfiles()
        {
            string fullfilepath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Obnevio\Quick Fields\" + @"ConnectionProfiles.xml";
            this.ReadProfiles(fullfilepath, this.userProfiles);
            this.UserProfiles.Sort();
        }

        private void WriteSystemProfiles()
        {
            string folderpath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Obnevio\Quick Fields\";
            this.WriteProfiles(folderpath, this.systemProfiles, this.deletedSystemProfile, this.addedSystemProfile, this.changedSystemProfile);
        }

        private void WriteUserProfiles()
        {
            string folderpath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Obnevio\Quick Fields\";
            this.WriteProfiles(folderpath, this.userProfiles, this.deletedUserProfile, this.addedUserProfile, this.changedUserProfile);
        }

        /// <summary>
        /// Saves the in memory changes to connection profiles to storage.
        /// </summary>
        public void Save()
        {
            // The user file is written first. If the system file then fails, the user changes are
            // already saved and their pending lists cleared. The system file is written only when
            // a system profile was added, updated or removed, so saving personal profiles needs no
            // write access to the common folder.
            this.WriteUserProfiles();
            if (this.addedSystemProfile.Count + this.changedSystemProfile.Count + this.deletedSystemProfile.Count > 0)
                this.WriteSystemProfiles();
        }

        /// <summary>
        /// Gets the Read Only (System Profile backed by file or registry human edited)
        /// list of ConnectionProfiles.  These are given to users via a profile from
        /// and administrator.
        /// </summary>
        public List<ConnectionProfile> SystemProfiles
        {
            // Returns the live list, so a caller's edits go straight into what Save writes once a
            // system profile is added, updated or removed.
            get
            {
                return this.systemProfiles;
            }
        }

        /// <summary>
        /// Gets the list of personal ConnectionProfiles.
        /// </summary>
        public List<ConnectionProfile> UserProfiles
        {
            get
            {
                return this.userProfiles;
            }
        }

        /// <summary>
        /// Gets the list of added system profiles.
        /// </summary>
        public List<ConnectionProfile> AddedSystemProfiles
        {
            get { return this.addedSystemProfile; }
        }

        /// <summary>
        /// Gets the list of User Profiles added tot he system, but not written to storage.
        /// </summary>
        public List<ConnectionProfile> AddedUserProfiles
        {
            get { return this.addedUserProfile; }
        }

        /// <summary>
        /// Confirms if the profile name when concatenated with "_GP__@" is a unique connection
        /// profile name.
        /// </summary>
        /// <param name="name">The connection profile name without the _GP__@.</param>
        /// <returns>True if valid profile name.</returns>
        public bool ValidateSystemName(string name)
        {
            foreach (ConnectionProfile profile in this.systemProfiles)
            {
                // Matches the stored ProfileName exactly as given, culture-sensitively, against
                // loaded and pending added profiles. Pending changes are not checked.
                if (profile.ProfileName.CompareTo(name) == 0)
                {
                    return false;
                }
            }

            foreach (ConnectionProfile added in this.addedSystemProfile)
            {
                if (added.ProfileName.CompareTo(name) == 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Confirms if the profile name when concatenated with "_LP__@" is a unique connection
        /// profile name.
        /// </summary>
        /// <param name="name">The connection profile name without the _LP__@.</param>
        /// <returns>True if valid profile name.</returns>
        public bool ValidateUserName(string name)
        {
            foreach (ConnectionProfile profile in this.userProfiles)
            {
                if (profile.ProfileName.CompareTo(name) == 0)
                {
                    return false;
                }
            }

            foreach (ConnectionProfile added in this.addedUserProfile)
            {
                if (added.ProfileName.CompareTo(name) == 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Updates a non file backed User Profile written to storage.
        /// </summary>
        public void UpdateUserProfile(ConnectionProfile profile)
        {
            UpdateProfile(this.changedUserProfile, this.addedUserProfile, profile);
        }



        /// <summary>
        /// Updates a non file backed System Profile written to storage.
        /// </summary>
        public void UpdateSystemProfile(ConnectionProfile profile)
        {
            UpdateProfile(this.changedSystemProfile, this.addedSystemProfile, profile);
        }

        private void UpdateProfile(IList<ConnectionProfile> changed, IList<ConnectionProfile> added, ConnectionProfile profile)
        {
            // A profile already pending receives the new values through Assign. Otherwise the
            // passed instance itself is queued, so later edits to it before Save are written too.
            foreach (ConnectionProfile prof in changed)
            {
                if (prof.ProfileName == profile.ProfileName)
                {
                    prof.Assign(profile);
                    return;
                }
            }
            foreach (ConnectionProfile prof in added)
            {
                if (prof.ProfileName == profile.ProfileName)
                {
                    prof.Assign(profile);
                    return;
                }
            }
            changed.Add(profile);
        }

        /// <summary>
        /// Adds the passed profile to the personal non file backed ConnectionProfiles.xml file.
        /// </summary>
        public void AddUserProfile(ConnectionProfile profile)
        {
            // Duplicates are not rejected here. ValidateUserName checks the name against stored
            // and pending profiles.
            this.addedUserProfile.Add(profile);
        }

        /// <summary>
        /// Adds the passed profile to the system non file backed ConnectionProfiles.xml file.
        /// </summary>
        public void AddSystemProfile(ConnectionProfile profile)
        {
            this.addedSystemProfile.Add(profile);
        }

        /// <summary>
        /// Removes the specified profile from the personal profiles list.
        /// </summary>
        public void RemoveUserProfile(ConnectionProfile profile)
        {
            this.RemoveProfile(profile, this.addedUserProfile, this.userProfiles);
        }

        /// <summary>
        /// Removes the specified profile from the system profiles list.
        /// </summary>
        public void RemoveSystemProfile(ConnectionProfile profile)
        {
            this.RemoveProfile(profile, this.addedSystemProfile, this.systemProfiles);
            this.deletedSystemProfile.Add(profile);
        }

        private void RemoveProfile(ConnectionProfile profile, IList<ConnectionProfile> added, IList<ConnectionProfile> existing)
        {
            // A profile still pending addition is simply dropped. Otherwise it leaves the loaded
            // list at once, and Save rewrites the file without it. Returning right after Remove
            // avoids enumerating the modified list.
            foreach (ConnectionProfile add in added)
            {
                if (add.ProfileName == profile.ProfileName)
                {
                    added.Remove(add);
                    return;
                }
            }
            foreach (ConnectionProfile exist in existing)
            {
                if (exist.ProfileName == profile.ProfileName)
                {
                    existing.Remove(exist);
                    return;
                }
            }
        }

        /// <summary>
        /// Returns the ConnectionProfile based on the specified profile name.
        /// </summary>
        /// <param name="profileName">The name of the profile being searched for.</param>
        public ConnectionProfile FindProfile(string profileName)
        {
            // User profiles are searched first, so a user profile hides a system one with the same
            // name. Pending added profiles are not searched until Save.
            foreach (ConnectionProfile profile in this.UserProfiles)
            {
                if (profile.ProfileName == profileName)
                {
                    return profile;
                }
            }

            foreach (ConnectionProfile profile in this.SystemProfiles)
            {
                if (profile.ProfileName == profileName)
                {
                    return profile;
                }
            }

            return null;
        }
    }
}
