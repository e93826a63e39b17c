namespace Obnevio.BatchProcessor.ComponentModel
{
    /// <summary>
    /// Defines the volume properties associated with an import export.
    /// </summary>
    public class VolumeProperties : ObnevioItemProperties
    {
        private static string defaultVolume = Obnevio.BatchProcessor.Properties.Resources.DefaultFolderVolume;
        /// <summary>
        /// Represents the id number assigned to the Folder Volume Template.
        /// </summary>
        public const int FolderVolumeId = -2;

        /// <summary>
        /// Creates a new instance of a <see cref="VolumeProperties"/>
        /// </summary>
        public VolumeProperties()
            : base()
        {
            // A new volume defaults to the Folder Volume: the resource name and Id -2.
            Name = defaultVolume;
            Id = FolderVolumeId;
        }

        /// <summary>
        /// Gets a value indicating if the volume properties represents the template associated with
        /// the Folder Volume
        /// </summary>
        public bool IsFolderVolumeTemplate
        {
            // Only the Id is tested, so any volume with Id -2 counts, whatever its name.
            get { return Id == FolderVolumeId; }
        }

        /// <summary>
        /// Helper method to create VolumeProperties
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static VolumeProperties Create(int id, string name)
        {
            // The initializer values replace the constructor defaults, including the Folder Volume
            // Id.
            return new VolumeProperties() { Name = name, Id = id };
        }
    }
}
