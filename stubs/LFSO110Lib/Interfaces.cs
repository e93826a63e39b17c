// Stand-in for the vendor's repository server client library (LFSO110Lib): the COM interfaces, coclass
// interfaces and enums the project names. Collections and indexes are 1-based; errors are COMExceptions
// carrying the repository's HRESULTs. The objects behind these interfaces are in the other files here.
namespace LFSO110Lib
{
    using System;
    using System.Collections;
    using System.Runtime.InteropServices;

    public enum Access_Right { FAR_READ = 1, FAR_WRITE = 2, ALR_ADD = 6, ALR_CHANGE = 7, ALR_LINK = 8, ALR_EXECUTE = 9 }

    public enum Annotation_Type
    {
        LFANNOTATION_HIGHLIGHT = 1, LFANNOTATION_REDACTION = 2, LFANNOTATION_STRIKEOUT = 3, LFANNOTATION_UNDERLINE = 4,
        LFANNOTATION_STICKYNOTE = 8, LFANNOTATION_ATTACHMENT = 9, LFANNOTATION_TEXTBOX = 10, LFANNOTATION_BITMAP = 11,
        LFANNOTATION_LINE = 12, LFANNOTATION_RECTANGLE = 13, LFANNOTATION_CALLOUT = 15, LFANNOTATION_STAMP = 16
    }

    /// <summary>
    /// These enums have no members in this stub, while the library's enums of these names define
    /// named values, so a caller can only pass or compare casts of plain numbers here.
    /// </summary>
    public enum Audit_Event { }
    public enum Audit_Event_Class { }
    public enum Box_Style { }
    public enum Line_Style { }
    public enum Line_Ending { }
    public enum License_Type { }
    public enum Privilege { }
    public enum Trustee_Type { }

    // Each caller switches over its own dialect; names of one kind share a value.
    public enum Entry_Type
    {
        ET_ENTRY = 0, ET_DOCUMENT = 1, LF_ENTRY_DOCUMENT = 1, ET_FOLDER = 2, LF_ENTRY_FOLDER = 2, LF_ENTRY_SHORTCUT = 3
    }

    public enum Feature_Right { LFRights_Delete = 0, LFRights_Move = 1 }

    public enum Field_Type
    {
        NONE = 0,
        FTYPE_CHAR = 1, STRING = 1,
        FTYPE_DATE = 2, FT_DATE = 2, DATE = 2,
        FTYPE_DATETIME = 3, FT_TIMESTAMP = 3,
        FTYPE_TIME = 4, FT_TIME = 4, TIME = 4,
        FTYPE_LONG = 5, LONG_INTEGER = 5,
        FTYPE_INTEGER = 6,
        FTYPE_FLOAT = 7, DOUBLE = 7,
        FTYPE_LIST = 8, LIST = 8,
        FTYPE_BLOB = 9, IMAGE = 9,
        FTYPE_STRUCT = 11, LINK = 12, BOOLEAN = 13, AliasedText = 14, MaskedText = 15
    }

    public enum Lock_Type { Lock_CheckOut = 2 }

    public enum Locale_Format { LF_LCF_SHORT_DATE = 0, LF_LCF_SHORT_TIME = 1, LF_LCF_SHORT_DATE_TIME = 2 }

    [Flags]
    public enum Volume_Listing_Type { VolumeType_Fixed = 1, VolumeType_WORM = 2 }

    /// <summary>
    /// Rotation of bitmap and stamp annotations. The markup library's rotation enums convert to it,
    /// and (int) reads the number back.
    /// </summary>
    public struct LFRotation
    {
        private readonly int value;

        private LFRotation(int value) { this.value = value; }

        public static implicit operator LFRotation(Enum value) { return new LFRotation(Convert.ToInt32(value)); }
        public static explicit operator int(LFRotation rotation) { return rotation.value; }
    }

    public interface ILFCollection : IEnumerable
    {
        int Count { get; }
        object this[int index] { get; }
    }

    public interface ILFApplication
    {
        ILFCollection GetAllServers(bool b);
        ILFCollection GetAllDatabases(bool b);
        ILFServer GetServerByName(string name);
        ILFServer GetSSLServerByName(string name);
        LFLocale GetLocale(string localeName, string timeZoneId);
    }

    [ComImport, Guid("6C1C0E59-4A10-4F11-9A00-000000000001"), CoClass(typeof(LFApplicationClass))]
    public interface LFApplication : ILFApplication { }

    public interface ILFServer
    {
        string Name { get; }
        string LFDSAddress { get; }
        string LFDSRealm { get; }
        ILFCollection GetAllDatabases();
        ILFDatabase GetDatabaseByName(string name);
    }

    public interface ILFDatabase
    {
        string Name { get; }
        ILFServer Server { get; }
        LFFolder RootFolder { get; }
        LFConnection CurrentConnection { get; }
        ILFEntry GetEntryByID(int id);
        ILFEntry GetEntryByPath(string path);
        ILFEntry GetEntryByGUID(string guid);
        object GetEntryByNameAndParent(string name, LFFolder parent);
        ILFVolume GetVolumeByID(int id);
        ILFVolume GetVolumeByName(string name);
        ILFCollection GetAllVolumesEx(Volume_Listing_Type types);
        LFTemplate GetTemplateByID(int id);
        LFTemplate GetTemplateByName(string name);
        ILFCollection GetAllTemplates();
        ILFTemplateField GetTemplateFieldByID(int id);
        ILFTemplateField GetTemplateFieldByName(string name);
        ILFCollection GetAllTemplateFields();
        ILFCollection GetAllTemplateFieldsEx(bool b);
        ILFTag GetTagByName(string tagPath);
        ILFCollection GetAllLinkTypes();
        ILFCollection GetAllPublicStamps();
        LFCommonStamp GetPublicStampByID(int id);
        LFCommonStamp GetPublicStampByName(string name);
        object GetTrusteeByName(string name);
        ILFCollection GetCustomObjectProperties(string objectType, int objectId, object propertyNames);
    }

    public interface LFDatabase : ILFDatabase { }

    public interface ILFConnection
    {
        string ApplicationName { get; set; }
        string ApplicationID { get; set; }
        LFCertificateInfo CertificateInfo { get; }
        bool CheckPasswordExpiration();
        int CheckPasswordWarning();
        void Clone(LFConnection SourceConnection);
        void CloneFromSerializedConnection(object SourceConnection);
        void CloneFromSerializedConnectionString(string connectionString);
        void Connect(LFDatabase Database);
        void Create(LFDatabase Database);
        LFDatabase Database { get; }
        string DatabaseName { get; }
        int EntryCacheExpiration { get; set; }
        void FlushEntryCache();
        string GUID { get; }
        ILFCollection GetAuthorizedTags();
        ILFCollection GetAvailableAuditReasons(Audit_Event EventType);
        ILFCollection GetBackgroundTasks();
        Array GetDelegatedAccessToken(DateTime expiration, int maxUses, int privmask, bool ReadOnly);
        LFGroupWatermarks GetEffectiveWatermarks();
        LFGroupNameCollection GetGroupNames();
        string HostAddress { get; }
        int ID { get; }
        bool IsServerSession { get; }
        bool IsTerminated { get; }
        DateTime LastActivity { get; }
        object LastLogin { get; }
        object LastLogout { get; }
        License_Type LicenseType { get; }
        LFLocale Locale { get; }
        DateTime LoginTime { get; }
        int MinimumServerVersion { get; set; }
        string OSUserName { get; }
        string Password { set; }
        long Pimpl { get; }
        bool Secure { get; set; }
        object SerializedConnection { get; }
        string SerializedConnectionString { get; }
        bool Shared { get; set; }
        string SID { get; }
        void Terminate();
        string Token { get; set; }
        object Trustee { get; }
        Trustee_Type TrusteeType { get; }
        void Update();
        int UserID { get; }
        string UserName { get; set; }
        bool get_HasFeatureRight(Feature_Right Right);
        bool get_HasPrivilege(Privilege Priv);
        bool get_IsEventClassAudited(Audit_Event_Class EventClass);
        bool get_IsTerminatedEx(bool Poll);
        string get_SerializedConnectionStringEx(double dblEarliestVersion);
    }

    [ComImport, Guid("6C1C0E59-4A10-4F11-9A00-000000000003"), CoClass(typeof(LFConnectionClass))]
    public interface LFConnection : ILFConnection { }

    public interface LFCertificateInfo { }
    public interface LFGroupWatermarks { }

    /// <summary>Names of the groups a user belongs to.</summary>
    public interface LFGroupNameCollection : IEnumerable
    {
    }

    public interface LFLocale
    {
        bool InsertDirectionMark { set; }
        string CalendarType { get; set; }
        string Name { get; }
        string TimeZoneID { get; }
        string Format(object value, Locale_Format format);
        string get_Pattern(Locale_Format format);
    }

    /// <summary>A user or group of the repository; attribute and password changes are saved by Update.</summary>
    public interface ILFTrustee
    {
        ILFTrusteeAttributes Attributes { get; }
        void Update();
    }

    public interface ILFUser : ILFTrustee
    {
        void set_AccountPassword(string oldPassword, string newPassword);
    }

    public interface ILFGroup : ILFTrustee { }

    /// <summary>Named string attributes of a trustee; enumerates the attribute names.</summary>
    public interface ILFTrusteeAttributes : IEnumerable
    {
        string get_Value(string name);
        void set_Value(string name, string value);
    }

    public interface ILFEntry
    {
        int ID { get; }
        string Name { get; }
        string FullPath { get; }
        Entry_Type EntryType { get; }
        bool IsShortcut { get; }
        bool IsLocked { get; }
        ILFTagData TagData { get; }
        ILFEffectiveRights EffectiveRights { get; }
        void LockObject(Lock_Type lockType);
        void UnlockObject();
    }

    public interface ILFHasTemplate
    {
        ILFFieldData FieldData { get; }
        ILFTemplate Template { get; }
    }

    public interface ILFFolder : ILFEntry
    {
        void Create(string name, LFFolder parentFolder, bool autoRename);
        ILFVolume DefaultVolume { get; }
        LFDatabase Database { get; }
    }

    [ComImport, Guid("6C1C0E59-4A10-4F11-9A00-000000000004"), CoClass(typeof(LFFolderClass))]
    public interface LFFolder : ILFFolder { }

    public interface ILFDocument : ILFEntry, ILFHasTemplate
    {
        void Create(string name, LFFolder parentFolder, LFVolume volume, bool autoRename);
        string Comment { set; }
        ILFVolume Volume { get; }
        ILFDocumentPages Pages { get; }
        ILFVersionControlInfo VersionControlInfo { get; }
        void Update();
        void Delete();
        void Dispose();
        object GetSignatures();
        void SignDocument(string signatureType, LFSigningKeyPair keyPair, object certificates, byte[] image, string imageMimeType, string reason, object extra);
    }

    [ComImport, Guid("6C1C0E59-4A10-4F11-9A00-000000000005"), CoClass(typeof(LFDocumentClass))]
    public interface LFDocument : ILFDocument { }

    public interface ILFShortcut : ILFEntry
    {
        ILFEntry EntryReferenced { get; }
        Entry_Type EntryReferencedType { get; }
        LFFolder ParentFolder { get; }
    }

    [ComImport, Guid("6C1C0E59-4A10-4F11-9A00-000000000006"), CoClass(typeof(LFShortcutClass))]
    public interface LFShortcut : ILFShortcut { }

    public interface ILFVersionControlInfo { bool IsVersionControlled { get; } }

    public interface ILFVolume
    {
        int ID { get; }
        string Name { get; }
        ILFEffectiveRights EffectiveRights { get; }
    }

    public interface LFVolume : ILFVolume { }

    public interface ILFEffectiveRights { bool get_HasRight(Access_Right right); }
    public interface LFEffectiveRights : ILFEffectiveRights { }

    public interface ILFTag
    {
        int ID { get; }
        string Name { get; }
        string Description { get; }
        bool IsSecure { get; }
    }

    public interface LFTag : ILFTag { }

    public interface ILFTagData : IEnumerable
    {
        int Count { get; }
        LFTag get_Item(int index);
        string get_Notes(LFTag tag);
        void set_Notes(LFTag tag, string notes);
        void AddTag(LFTag tag, string notes);
        void RemoveTag(LFTag tag);
        void Update();
    }

    public interface ILFLinkType
    {
        int ID { get; }
        string SourceName { get; }
        string TargetName { get; }
    }

    public interface ILFCommonStamp
    {
        int ID { get; }
        string Name { get; }
        object Data { get; }
    }

    public interface LFCommonStamp : ILFCommonStamp { string Data1 { get; } }

    public interface ILFTemplate
    {
        int ID { get; }
        string Name { get; }
        int Count { get; }
        LFDatabase Database { get; }
        object this[int index] { get; }
        bool GetFieldRequiredForTemplateByFieldName(string fieldName);
        int GetTemplateFieldGroupByFieldName(string fieldName);
        object get_TemplateFieldGroupName(int groupId);
        ILFFormLogicRuleCollection GetAllFieldFormLogicRules();
    }

    public interface LFTemplate : ILFTemplate { }

    public interface ILFTemplateField
    {
        int ID { get; }
        string Name { get; }
        Field_Type Type { get; set; }
        int Size { get; set; }
        string Regex { get; set; }
        string RegexError { get; }
        bool Required { get; }
        bool MultiValued { get; }
        object Default { get; }
        LFEffectiveRights EffectiveRights { get; }
        LFDatabase Database { get; }
        int Count { get; }
        string this[int index] { get; }
        ILFCollection GetAllTemplates();
        bool ValidateRegex(string value);
    }

    [ComImport, Guid("6C1C0E59-4A10-4F11-9A00-000000000009"), CoClass(typeof(LFTemplateFieldClass))]
    public interface LFTemplateField : ILFTemplateField { }

    public interface ILFFieldData
    {
        LFTemplate Template { get; set; }
        int FieldCount { get; }
        string get_FieldName(int index);
        Field_Type get_FieldTypeByIndex(int index);
        Field_Type get_FieldType(string fieldName);
        object get_Field(string fieldName);
        void set_Field(string fieldName, object value);
        string get_FieldAsString(string fieldName);
        ILFErrorObjects BadFieldValues { get; }
        void Update();
    }

    [ComImport, Guid("6C1C0E59-4A10-4F11-9A00-00000000000A"), CoClass(typeof(LFFieldDataClass))]
    public interface LFFieldData : ILFFieldData { }

    public interface ILFErrorObjects : IEnumerable { }

    public interface ILFErrorObject
    {
        string ObjectName { get; }
        int ErrorCode { get; }
    }

    public interface ILFFormLogicRuleCollection
    {
        int Count { get; }
        ILFFormLogicRule GetRule(int index);
    }

    public interface ILFFormLogicRule
    {
        int TemplateFieldID { get; }
        int[] ParentFieldIDs { get; }
        bool ValueRequired { get; }
        ILFQuery GetQuery(LFFieldData fieldData);
    }

    public interface ILFQuery
    {
        object GetResult();
        void Dispose();
    }

    public interface LFQueryResult
    {
        int ColumnCount { get; }
        bool Next();
        object GetColumnByIndex(int index);
    }

    public interface ILFQueryColumn
    {
        bool IsNull { get; }
        string String { get; }
    }

    public interface ILFPropertyValueCollection : IEnumerable { }
    public interface ILFPropertyValue { string value { get; } }

    public interface ILFDocumentPages
    {
        int Count { get; }
        ILFPage CreateNewPage(int pageNumber);
        ILFPage this[int pageNumber] { get; }
    }

    public interface ILFPage
    {
        ILFImage Image { get; }
        object Text { get; }
        ILFWordLocations WordLocations { get; }
        bool HasAnnotations();
        object GetAnnotationByID(int id);
        object AddAnnotation(Annotation_Type type);
        void Update();
    }

    public interface ILFImage { LFImageWriteStream WriteStream { get; } }
    public interface ILFImageWriteStream { void Import(string filePath); }
    public interface LFImageWriteStream : ILFImageWriteStream { }
    public interface ILFText { ILFTextWriteStream WriteStream { get; } }
    public interface ILFTextWriteStream { void Import(string filePath); }

    public interface ILFWordLocations
    {
        void AppendLocation(LFRectangle location);
        void Update();
    }

    public interface ILFRectangle
    {
        int Left { get; set; }
        int Top { get; set; }
        int Right { set; }
        int Bottom { set; }
    }

    [ComImport, Guid("6C1C0E59-4A10-4F11-9A00-00000000000B"), CoClass(typeof(LFRectangleClass))]
    public interface LFRectangle : ILFRectangle { }

    public interface ILFPoint
    {
        int x { get; set; }
        int y { get; set; }
    }

    public interface ILFAnnotation
    {
        string Comment { get; set; }
        bool IsPrivate { get; set; }
    }

    public interface ILFLinkedAnnotation : ILFAnnotation
    {
        int RectangleCount { get; }
        LFRectangle get_Rectangle(int index);
        ILFRectangle AddRectangle();
        void RemoveRectangle(LFRectangle rectangle);
        uint Color { get; set; }
        int Start { get; set; }
        int End { get; set; }
    }

    public interface ILFStickyNote : ILFAnnotation
    {
        string Text { get; set; }
        bool KeepHistory { get; set; }
        uint Color { get; set; }
        ILFPoint Position { get; }
    }

    public interface ILFAttachmentAnnotation : ILFAnnotation
    {
        string MimeType { get; set; }
        byte[] Icon { set; }
        LFAttachmentWriteStream WriteStream { get; }
        string Filename { get; set; }
        ILFPoint Position { get; }
    }

    public interface LFAttachmentWriteStream
    {
        void Open(int size);
        void Write(byte[] data);
        void Close();
    }

    public interface ILFTextboxAnnotation : ILFAnnotation
    {
        short Opacity { get; set; }
        short Thickness { get; set; }
        Line_Style LineStyle { get; set; }
        uint LineColor { get; set; }
        string Text { get; set; }
        int TextSize { get; set; }
        uint FillColor { get; set; }
        ILFRectangle Rectangle { get; }
    }

    public interface ILFCalloutAnnotation : ILFTextboxAnnotation
    {
        Line_Ending FocusStyle { get; set; }
        ILFPoint FocusPosition { get; }
    }

    public interface ILFRectangleAnnotation : ILFAnnotation
    {
        Box_Style BoxStyle { get; set; }
        short Opacity { get; set; }
        short Thickness { get; set; }
        Line_Style LineStyle { get; set; }
        uint LineColor { get; set; }
        uint FillColor { get; set; }
        ILFRectangle Rectangle { get; }
    }

    public interface ILFBitmapAnnotation : ILFAnnotation
    {
        short Opacity { get; set; }
        LFRotation Rotation { get; set; }
        byte[] Bitmap { set; }
        ILFRectangle Rectangle { get; }
    }

    public interface ILFStampAnnotation : ILFAnnotation
    {
        short Opacity { get; set; }
        LFRotation Rotation { get; set; }
        uint Color { get; set; }
        byte[] Data { set; }
        ILFRectangle Rectangle { get; }
    }

    public interface ILFLineAnnotation : ILFAnnotation
    {
        short Opacity { get; set; }
        short Thickness { get; set; }
        Line_Style LineStyle { get; set; }
        uint Color { get; set; }
        uint EndColor { get; set; }
        Line_Ending BeginStyle { get; set; }
        Line_Ending EndStyle { get; set; }
        ILFPoint BeginPosition { get; }
        ILFPoint EndPosition { get; }
    }

    public interface ILFVectorAnnotation : ILFAnnotation
    {
        short Opacity { get; set; }
        short Thickness { get; set; }
        Line_Style LineStyle { get; set; }
        uint Color { get; set; }
        void RemoveAllPoints();
        ILFPoint AddPoint();
    }

    public interface LFSigningKeyPair { string KeyFormat { get; } }

    public interface LFDocumentSignatureCollection
    {
        int Count { get; }
        object this[int index] { get; }
    }

    public interface LFDocumentSignature
    {
        string SigningCertificateThumbprint { get; }
        void Delete(bool b);
    }
}
