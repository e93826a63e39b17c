/*
 * Holds string constants used across the assembly as resource keys, XML element and attribute
 * names, COM identifiers and format strings, plus a lazily created singleton wrapping a
 * ResourceManager for the assembly's Properties.Resources. The three attribute classes treat their
 * constructor argument as a resource key and swap in the looked-up text the first time the
 * component model reads it, so designers and property grids show resource text for display names,
 * descriptions and categories.
 */
using System;
using System.IO;
using System.Reflection;
using System.Resources;

namespace Obnevio.BatchProcessor
{
  /// <summary>
  /// The constructor is private and the class is sealed, so it is reached only through its
  /// constants and static members.
  /// </summary>
  internal sealed class SR
  {
    // Const Commands for resource string
    internal const String Document = "Document";
    internal const String Folder = "Folder";
    internal const String Path = "Path";
    internal const String ElectronicFile = "ElectronicFile";
    internal const String DocumentProperties = "DocumentProperties";
    internal const String Volume = "Volume";
    internal const String VolumeProperties = "VolumeProperties";
    internal const String TemplateProperties = "TemplateProperties";
    internal const String Tags = "Tags";
    internal const String Tag = "Tag";
    internal const String TokenManager = "TokenManager";
    internal const String Pages = "Pages";
    internal const String Page = "Page";
    internal const String ProfileSectionName = "obnevioConnectionProfiles"; //cannot contain special chars
    internal const String ApplicationName = "Obnevio Scanning 10.3";
    internal const String ValidationApplicationName = "Obnevio Workflow Login Validation";
    internal const String UserProfileSeperator = "__@";

    internal const String ConnectionPolicy = "ConnectionPolicy";
    internal const String Server = "server";
    internal const String Repository = "repository";
    internal const String User = "user";
    internal const String Password = "password";
    internal const String WA = "WA";
    internal const String Integrated = "Integrated";
    internal const String ReadOnly = "ReadOnly";
    internal const String InstanceId = "InstanceId";
    internal const String NotAConnectionString = "The given arguement is not a connection string.";
    /// <summary>
    /// Has one {0} placeholder for the method name, filled with String.Format.
    /// </summary>
    internal const String OperationDenied = "The method {0} is not allowed in this context.";

    // Const Commands for resource string
    internal const String CPNS = @"http:\obnevio\quickfields\connection";
    internal const String ConnectionProfile = "ConnectionProfile";
    internal const String ProfileName = "ProfileName";
    internal const String InternalProfileId = "ProfileId";
    internal const String InternalProfile = "InternalProfile";
    internal const String ConnectionInfo = "ConnectionInfo";
    internal const String CPFolderPath = @"\Obnevio\Quick Fields\";
    internal const String CPFilename = @"ConnectionProfiles.xml";
    internal const String CPExtFilter = @"*.xml";
    internal const String ConnectionProfileManager = "ConnectionProfileManager";
    internal const String UserProviderSection_ElementsProperty = @"profiles";
    internal const String UserProfileElement_Name = @"name";
    internal const String EncryptionProvider = "DataProtectionConfigurationProvider";
    internal const String Name = "Name";
    internal const String Value = "Value";
    internal const String Bytes = "Bytes";
    internal const String Id = "Id";
    internal const String Timestamp = "Timestamp";
    internal const String Count = "Count";
    internal const String Fields = "Fields";
    internal const String Field = "Field";
    internal const String Type = "Type";
    internal const String Template = "Template";
    internal const String Default = "Default";
    internal const String MultiValued = "MultiValued";
    internal const String Regex = "Regex";
    internal const String RegexError = "RegexError";
    internal const String Required = "Required";
    internal const String Size = "Size";
    internal const String FieldType = "FieldType";
    internal const String Security = "Security";
    internal const String GroupId = "GroupId";
    internal const String FormField = "FormField";
    internal const String ParentFormField = "ParentFormField";
    internal const String Restricted = "Restricted";
    internal const String ListValues = "ListValues";
    internal const String ListValue = "ListValue";
    internal const String XML_EncNS = "http://www.w3.org/2001/04/xmlenc#";
    internal const String XML_EncType = "http://www.w3.org/2001/04/xmlenc#Element";
    internal const String EncryptedData = "EncryptedData";
    internal const String CipherData = "CipherData";
    internal const String CipherValue = "CipherValue";
    internal const String IntegrityCheck = "IntegrityCheck";
    internal const String TypeAttr = "type";

    /// <summary>
    /// The separators ';' and '=' as char arrays in the form String.Split takes.
    /// </summary>
    internal static readonly char[] CSAttributeSplit = { ';' };
    internal static readonly char[] CSElementSplit = { '=' };
    internal static readonly Guid InstanceKey = new Guid("{3603AF5E-A013-4f56-99A0-B6D2E395C4A6}");

    internal const String Connection_ServerSeparator = @".";
    internal const Char Connection_ServerSeparatorChar = '.';

    /// <summary>
    /// Two placeholders joined by a semicolon and a space.
    /// </summary>
    internal const String ConnectionManager_ToStringFormat = "{0}; {1}";
    internal const String ConnectionManager_Deleted = "Deleted Item";


    /// <summary>
    /// RegisterClientConnection looks the client type up by this ProgID and calls the member named
    /// on the next line on its running instance through late binding.
    /// </summary>
    internal const String ClientProgId = "LFClient.Document";
    internal const String Client_GetEngineConnection = "GetEngineConnection";

    internal const String OptionsProvider_ErrorListFormat = "{0};";
    internal const Char OptionsProvider_SplitterChar = ';';

    // Const Commands for resource strings
    internal const Char EntryHelper_Separator = '\\';
    /// <summary>
    /// Three placeholders with nothing between them; any separator has to be passed in as one of
    /// the arguments.
    /// </summary>
    internal const String EntryHelper_PathFormat = "{0}{1}{2}";

    internal const String ObnevioUser_Attribute_DisplayName = "Display Name";
    internal const String ObnevioUser_Attribute_FirstName = "First Name";
    internal const String ObnevioUser_Attribute_LastName = "Last Name";
    internal const String ObnevioUser_Attribute_Email = "Email";
    internal const String ObnevioUser_Attribute_Id = "WorkflowId";
    internal const String ObnevioUser_Attribute_WorkflowFolder = "WorkflowFolder";
    internal const String ObnevioUserProvider_SpecialUserChar = "$";
    /// <summary>
    /// In a regular string \\ is one backslash, so the parts a and b give a\b.
    /// </summary>
    internal const String ObnevioUserProvider_QualifiedNameFormat = "{0}\\{1}";
    internal const String ObnevioUserProvider_Prefix = "LF";
    internal const String ConnectionProfileSerializerComment = "Generated by the ConnectionProfileSerializer";
    internal const String ConnectionProfileSerializerFromXml = "FromXML";
    internal const String DataStore_lfso80 = "Lfso80";

    /// <summary>
    /// An instance field initializer, so it is set before the constructor body runs; it resolves to
    /// Obnevio.BatchProcessor.Properties.Resources, the manifest base name the ResourceManager
    /// needs.
    /// </summary>
    private string resourceClass = typeof(SR).Namespace + ".Properties.Resources";
    private static SR instance;
    private ResourceManager resources;

    /// <summary>
    /// Binds the manager to this assembly; resource sets are loaded only when a string or object is
    /// first requested.
    /// </summary>
    private SR()
    {
      resources = new ResourceManager(resourceClass, GetType().Assembly);
    }

    /// <summary>
    /// Created by whichever static member is reached first and kept for the life of the process.
    /// </summary>
    private static SR Instance
    {
      get
      {
        if (instance == null)
        {
          instance = new SR();
        }
        return instance;
      }
    }

    public static ResourceManager Resources
    {
      get
      {
        return Instance.resources;
      }
    }

    public static object GetObject(string name)
    {
      if (Instance == null)
        return null;
      return Instance.resources.GetObject(name);
    }

    /// <summary>
    /// ResourceManager.GetString returns null for a key found in no culture's resources, so callers
    /// must allow for null.
    /// </summary>
    public static string GetString(string name)
    {
      if (Instance == null)
        return null;
      return Instance.resources.GetString(name);
    }
  }

  #region Attributes

  /// <summary>
  /// The key is stored as the initial display name; the first read replaces it with the resource
  /// text, and replaced stops later reads from looking it up again.
  /// </summary>
  [AttributeUsage(AttributeTargets.All)]
  internal sealed class SRDisplayNameAttribute : System.ComponentModel.DisplayNameAttribute
  {
    private bool replaced;
    public SRDisplayNameAttribute(string stringId)
      : base(stringId)
    {
    }

    public override string DisplayName
    {
      get
      {
        if (!replaced)
        {
          // A key missing from the resources yields null, and that null then becomes the display
          // name.
          DisplayNameValue = SR.GetString(base.DisplayName);
          replaced = true;
        }
        return base.DisplayName;
      }
    }
  }

  /// <summary>
  /// Works like SRDisplayNameAttribute: the key passed in is swapped for its resource text on the
  /// first read of Description.
  /// </summary>
  [AttributeUsage(AttributeTargets.All)]
  internal sealed class SRDescriptionAttribute : System.ComponentModel.DescriptionAttribute
  {
    private bool replaced;
    public SRDescriptionAttribute(string stringId)
      : base(stringId)
    {
    }

    public override string Description
    {
      get
      {
        if (!replaced)
        {
          // As with the display name, a missing key leaves the description null.
          DescriptionValue = SR.GetString(base.Description);
          replaced = true;
        }
        return base.Description;
      }
    }
  }

  [AttributeUsage(AttributeTargets.All)]
  internal sealed class SRCategoryAttribute : System.ComponentModel.CategoryAttribute
  {
    public SRCategoryAttribute(string stringId)
      : base(stringId)
    {
    }

    /// <summary>
    /// CategoryAttribute calls this only on the first read of Category, and keeps the original key
    /// when it returns null.
    /// </summary>
    protected override string GetLocalizedString(string value)
    {
      return SR.GetString(value);
    }
  }

  #endregion
}
