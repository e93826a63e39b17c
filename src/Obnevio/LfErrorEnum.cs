namespace Obnevio
{
    /// <summary>
    /// Server Exception error codes
    /// </summary>
    public enum LfErrorEnum
    {
        /// <summary>
        /// Sits below every other error range except ERR_NONE and the 5100 export code, so range
        /// checks on codes must treat it as its own case rather than as part of the FlexInfo block.
        /// </summary>
        IDS_ERR_GENERIC_FORMAT_STRING = 5700,
        #region General API error codes
        /// <summary>
        /// Numerically above every other member; code that finds the highest error by taking the
        /// enum maximum will land on this title entry rather than on a real error.
        /// </summary>
        ERR_TITLE = 8999,
        /// <summary>
        /// Zero is the success value, and it is also what default(LfErrorEnum) yields, so an
        /// uninitialised field reads as no error.
        /// </summary>
        ERR_NONE = 0,
        /// <summary>
        /// Lies outside every range marked in this file, so range-based grouping leaves it
        /// unclassified.
        /// </summary>
        ERR_EXPORTFILEEXISTS = 5100,
        #endregion

        #region Import errors //6315-6399
        /// <summary>
        /// FLEXERR_FIRST and FLEXERR_LAST bound the FlexInfo block, so a code c belongs to it when
        /// 5800 &lt;= c &lt;= 5999; for example 5852 is inside and 6000 is not.
        /// </summary>
        FLEXERR_FIRST = 5800,	/*              FlexInfo Errors               */
        FLEXERR_FOLDORIENT = 5801,
        FLEXERR_MOUNTVOL = 5802,
        /// <summary>
        /// Acts as a boundary inside the FlexInfo block, with values from here to below
        /// FLEXERR_FATAL being warnings; 5851 and 5852 fall in that span.
        /// </summary>
        FLEXERR_WARNING = 5850,
        FLEXERR_GENSECURITY = 5851,
        FLEXERR_MIGRATE = 5852,
        /// <summary>
        /// Codes from here up to FLEXERR_LAST, that is 5950 to 5999, sit in the fatal part of the
        /// FlexInfo block.
        /// </summary>
        FLEXERR_FATAL = 5950,
        FLEXERR_LAST = 5999,
        /// <summary>
        /// The first code after the FlexInfo block; it is a distinct value, not a catch-all that
        /// other codes map to.
        /// </summary>
        ERR_UNKNOWN = 6000,
        ERR_NODOCS = 6001,
        ERR_APISLOT = 6002,
        ERR_APIINVALIDPARAM = 6003,
        ERR_APINOSLOT = 6004,
        ERR_CANCEL = 6010,
        ERR_VOLNOTMOUNTED = 6020,
        ERR_IMPORT = 6310,
        ERR_TOCFAILED = 6313,
        /// <summary>
        /// The import sub-range named in the region label starts here at 6315 and ends at
        /// ERR_NORIGHTS, 6399.
        /// </summary>
        ERR_EMPTY = 6315,    /* string name empty */
        ERR_VOLFULLPATH = 6316,
        ERR_PATHEXIST = 6317,
        ERR_SPACEINPATH = 6319,     /* object name has a space */
        ERR_NOTEMPLATE = 6320,      /* no template loaded */
        ERR_ROOTNODEL = 6321,       /* Cannot delete the root directory */
        ERR_ROOTNONAME = 6322,      /* Cannot change the name of the root directory */
        ERR_BADNAME = 6323,         /* disallowed char in object name */
        ERR_FILEONE = 6324,         /* Must specify a single file to index */
        ERR_NOFILE = 6325,          /* Must specify a file to index */
        ERR_DOCINDEX = 6326,         /* Error from API DocIndex */
        ERR_DOCPROCESS = 6327,       /* Error from API DocProcess */
        ERR_FOLDPRINT = 6328,       /* Cannot set FolderPrint to true if Disable Printing of all Documents is set */
        ERR_DOCNOTEMPLATE = 6329,   /* Cannot set the Template ID or Name when a NULL Template is available */
        /// <summary>
        /// 6330 is not used, so a cast of 6330 gives an enum value that matches no named member and
        /// ToString() returns the bare number.
        /// </summary>
        ERR_NOTSAMEVOLUMES = 6331,
        ERR_DOCNOPAGE = 6332,       /* Document Must Have A Page */
        ERR_BATCHPAGE = 6333,
        ERR_NODRAGONELECTDOC = 6334,
        ERR_PAGERANGE = 6335,       /* Page Range is out of range */
        ERR_COMPRESS = 6336,        /* Error compressing file */
        ERR_DECOMPRESS = 6337,      /* Error decompressing file */
        ERR_DOCELECTPROCESS = 6338,
        ERR_NOTFOLDER = 6339,       /* Parent Not Folder */
        ERR_NOPAGES = 6340,
        ERR_EDOCNOPAGES = 6341,
        ERR_NAMEBACKSLASH = 6342,
        ERR_PRTNOLOAD = 6350,       /* can't print a doc that isn't loaded */
        ERR_TNONAME = 6360,
        ERR_TUNIQNAME = 6361,
        ERR_TNOFIELDS = 6362,
        ERR_TUNIQFNAME = 6363,
        ERR_TSTRINGLEN = 6364,
        ERR_TDOCS = 6365,
        ERR_TBADNAME = 6366,
        ERR_TFIELDCHG = 6367,
        ERR_MAXTEMPLATEFIELDS = 6368,
        ERR_OCRPAGEGOTO = 6380,
        ERR_OCRFLAGS = 6381,
        ERR_OCRTOFILE = 6382,    /* Export to File for OCR not allowed w/ >1 Documents */
        ERR_INDEXDISABLED = 6383,  /* Indexing is Disabled -- Export to File not allowed */
        ERR_CONV2TIFF = 6384,    /* Must Convert to Tiff before OCR */
        ERR_BADSERVERPATH = 6385,    /* Bad server entity path -- unknown Volume in path */
        ERR_OCRFAIL = 6386,        /* Failure in OCR process */
        ERR_OCRBADLANG = 6387,
        ERR_DELETEUSER = 6388,
        ERR_DELETEGROUP = 6389,
        ERR_BADBRIEFVERSION = 6395,
        ERR_BADBRIEFCASE = 6396,
        ERR_BRIEFCASEEOF = 6397,
        ERR_AUTONAMESYNTAX = 6398,
        ERR_NORIGHTS = 6399,        //!< Not allowed to refile page, or to insert/append documents
        #endregion

        /// <summary>
        /// These codes follow the import region and are not inside it, even though they carry
        /// similar file and input meanings.
        /// </summary>
        ERR_IMPNOTDONE = 6400,
        ERR_INVDATE = 6401,
        ERR_INVINTEGER = 6402,
        ERR_BADPASSWORD = 6403,
        ERR_SECMEM = 6404,
        ERR_DUPNAME = 6405,
        ERR_MIGDELETE = 6406,
        ERR_SUPERSELF = 6407,
        ERR_IOREAD = 6408,
        ERR_IOWRITE = 6409,
        ERR_IOOPEN = 6410,
        ERR_IOCREATE = 6411,
        ERR_IODELETE = 6412,
        ERR_IOSEEK = 6413,
        ERR_IOACCESS = 6414,
        ERR_THUMBNAILDATA = 6415,
        ERR_CANNOTADDTOSELECTION = 6416,
        ERR_BRIEFCASEASSERTFAILED = 6417,
        ERR_MASSIMPDIALOGFAILED = 6418,
        ERR_VOLUMENOTEXPORTED = 6419,

        /// <summary>
        /// 6435, 6437 and 6438 are not assigned in this group.
        /// </summary>
        ERR_LIST_BADFOLDER = 6430,
        ERR_LIST_BADRENAME = 6431,
        ERR_LIST_NOPAGES = 6432,
        ERR_LIST_BADDOCNAME = 6433,
        ERR_LIST_INVALIDFORMAT = 6434,
        ERR_LIST_FIELDSNOTTERMINATED = 6436,
        ERR_LIST_INDEXOPTIONINVALID = 6439,

        /// <summary>
        /// Codes from 6500 cover registration, licensing, database connection and network start-up
        /// faults.
        /// </summary>
        ERR_REGSERIAL = 6500,       /* Invalid Registration Number */
        ERR_REGBAD = 6501,
        ERR_NODBASE = 6502,
        ERR_EARLIERFATAL = 6503,
        ERR_NOSERVER = 6505,
        ERR_UPDATEFLAG = 6506,
        ERR_MAXUSER = 6507,
        ERR_LOGIN = 6508,
        ERR_EXPIRE = 6509,          //!< Licensed Period has expired
        ERR_DLLBAD = 6510,
        ERR_DISKFULL = 6511,
        ERR_DATABASE = 6512,
        ERR_BADBTVER = 6513,
        ERR_NOFINDDLL = 6515,
        ERR_NOLOADDLL = 6516,
        ERR_VERSION = 6517,
        ERR_WRITEFAIL = 6518,
        ERR_NOMEM = 6519,
        ERR_SERVERTIMEOUT = 6520,
        ERR_NODISPLAY = 6521,
        ERR_NETWORKFAIL = 6522,
        ERR_BADWINSOCKVER = 6523,
        ERR_INVALIDIPHOST = 6524,   //!< An hostname:port or ip:port is missing or invalid
        ERR_IPCONNFAILED = 6525,	//!< IP Connection failed
        ERR_DATABASESPECIFIC = 6526,	//!< ODBC error
        ERR_MAXCONNECTIONS = 6527,	//!< Number of concurrent connections is at its limit
        ERR_INVALIDCONNECTION = 6528,	//!< Connection does not exist
        ERR_NOTRUNFROMLOADER = 6529,	//!< This application must be run from the loader (for Licensing)
        ERR_UNLICENSED = 6530,	//!< Product was not licensed (for Licensing)
        ERR_LICCORRUPT = 6531,	//!< Product license file is corrupt (for Licensing)
        ERR_REMOVEDFROMDATABASE = 6532,	//!< Database is being upgraded or migrated
        ERR_SERVERPROCESSING = 6533, //!< Server is Processing the Request
        ERR_PROBWRITINGTOFILE = 6534, //!< Server could not write to file
        ERR_NOMAPI = 6535, //!< Need to install/configure Simple MAPI
        ERR_PERFMON = 6536, //!< PerfMon Error
        ERR_MAPIIMPORTINIT = 6537,

        /// <summary>
        /// A separate small group from 6550 to 6554, apart from the 6561 volume-creation group that
        /// follows.
        /// </summary>
        ERR_SINIT = 6550,
        ERR_STIMER = 6551,
        ERR_SSTAT = 6552,
        ERR_SSERVER = 6553,
        ERR_SHILITE = 6554,

        ERR_VOLCREATE = 6561,       /* Error Creating Volume */
        ERR_CREATEDIR = 6562,
        ERR_VOLNONAME = 6563,       /* Volume Name Must Be Specified */
        ERR_VOLLABELCREATE = 6564,  /* Can't Create Default Label - Maximum Volume Name */
        ERR_VOLNOTUNIQUE = 6565,    /* Volume With Name Already Exists */
        ERR_VOLUMEPATHINVALID = 6566,

        ERR_BADSTAMPBMP = 6580,         //!< Error reading bitmap file
        ERR_DONGLEMISSING = 6581,	//!< Hardware key is missing, or removed
        ERR_DONGLENOTPROGRAMMED = 6582,	//!< Hardware Key is not programmed
        ERR_DONGLEBADPRODUCT = 6583,	//!< Hardware Key is not programmed for this product

        ERR_USER_ACCOUNTLIMIT = 6590,	//!< No more named user accounts available

        /// <summary>
        /// The display group 6601 to 6614 is not listed in numeric order, because ERR_DISPENGINE,
        /// ERR_DISPNOMEM and ERR_DISPIO are declared last; enum order and value order differ, so
        /// never rely on declaration order.
        /// </summary>
        ERR_DISPILLEGALFORMAT = 6604,   /* Illegal Image Format. Populated by
                                           Document::DisplayPage, Document::DisplayPagePart,
                                           PageImage::DisplayDr, PageImage::DisplayDrinf */
        ERR_DISPCANCEL = 6605,          /* Display/Print Canceled */
        ERR_DISPBADDEST = 6606,         /* Display Destination Handle invalid */
        ERR_DISPBADHANDLE = 6607,       /* Invalid Display Handle */
        ERR_DISPUNKNOWN = 6608,         /* Unknown error */
        ERR_DISP_ILLEGALSRCFORMAT = 6611,   /* Illegal Display Source Format */
        ERR_DISP_ILLEGALTRGTFORMAT = 6612,  /* Illegal Display Target Format */
        ERR_DISP_FILENOTFOUND = 6613,       /* File not found */
        ERR_DISPINVALIDPARAM = 6614,    /* error returned by Page::DisplayDr */
        ERR_DISPNOMEM = 6602,
        ERR_DISPIO = 6603,
        ERR_DISPENGINE = 6601,

        /// <summary>
        /// Scanner hardware and driver errors take the contiguous span 6701 to 6717.
        /// </summary>
        ERR_SCAN_FAIL = 6701,
        ERR_SCAN_ENGINEFAIL = 6702,
        ERR_SCAN_BADPARAM = 6703,
        ERR_SCAN_BADVALUE = 6704,
        ERR_SCAN_NOPAPER = 6705,        /* Scanner out of paper */
        ERR_SCAN_PAPER = 6706,
        ERR_SCAN_NOTREADY = 6707,
        ERR_SCAN_TIMEOUT = 6708,
        ERR_SCAN_BUSY = 6709,
        ERR_SCAN_PAPERJAM = 6710,
        ERR_SCAN_NOSCANNER = 6711,
        ERR_SCAN_NOSCSI = 6712,
        ERR_SCAN_NOCOMM = 6713,
        ERR_SCAN_NODRIVER = 6714,
        ERR_SCAN_CANCEL = 6715,
        ERR_SCAN_NOMEM = 6716,
        ERR_SCAN_SCANNER = 6717,

        /// <summary>
        /// Checkout errors sit alone at 6800 and 6801.
        /// </summary>
        ERR_CHECKOUT_NOTFOUND = 6800,
        ERR_CHECKOUT_SAVE = 6801,

        /* Engine Manager Errors from 7000 THRU 7999 */
        ERR_ENGINE_NO_MEM = 7000,
        /// <summary>
        /// The engine manager block runs from 7000 to 7999 as its heading comment says, and every
        /// group from here to the end of the enum falls inside it.
        /// </summary>
        ERR_INSUFFICIENT_BUFFER = 7001,
        ERR_UNKNOWN_FUNCTION = 7002,
        ERR_INVALIDPARAM = 7003,
        ERR_PATH_NOT_FOUND = 7004,
        ERR_FILE_NOT_FOUND = 7015,
        ERR_DIR_NOT_EMPTY = 7016,
        ERR_NONRF_UNDER_SERIES = 7017,
        ERR_NO_UNCUTOFF = 7018,
        /// <summary>
        /// Declared out of order: 7005 to 7008 come after 7015 to 7018, so the declaration sequence
        /// cannot be used as a sorted list of codes.
        /// </summary>
        ERR_SEMAPHORETIMEOUT = 7006,
        ERR_THREADCREATEFAIL = 7005,
        ERR_SEMAPHORENOTINITIALIZED = 7007,
        ERR_SEMAPHOREUNABLETOCREATE = 7008,
        ERR_GET_FISCAL_YEAR = 7009,
        ERR_CURSOR_UNINITIALIZED = 7010,
        ERR_ALREADY_INITIALIZED = 7011,
        ERR_ALREADY_LOGGED_IN = 7012,
        ERR_CONNECTION_UNINITIALIZED = 7013,
        ERR_STILL_LOGGED_IN = 7014,
        /// <summary>
        /// Belongs to the records management family, but its value lies in the 7000s general block
        /// rather than the 7490 and 7880 records groups.
        /// </summary>
        ERR_NOT_RM = 7019,              //!< Non-Developer dataset connection being used by Records Management
        ERR_DB_INCOMPATIBLE_VERSION = 7020,
        ERR_DB_INCOMPATIBLE_DBMS = 7021,
        ERR_DATABASE_DOES_NOT_EXIST = 7023,
        ERR_MAXDATABASE = 7024,
        ERR_READDBLOADINFO = 7025,
        ERR_WRITEDBLOADINFO = 7026,
        ERR_DATABASE_NAME_NOT_UNIQUE = 7027,
        ERR_ACQUIRE_CREDENTIALS_FAILED = 7028,
        ERR_ACQUIRE_CRYPT_CONTEXT = 7029,
        ERR_BTRIEVE = 7030,
        ERR_DB_CREATE = 7031,
        ERR_TABLEOPEN = 7032,
        ERR_TABLECLOSE = 7033,
        ERR_TRANSACTION = 7034,
        /// <summary>
        /// 7035 and 7037 are not assigned between these table and permission codes.
        /// </summary>
        ERR_DB_PERMISSION = 7036,
        ERR_TABLEDELETE = 7038,
        ERR_BTRIEVE_NOT_FOUND = 7039,
        ERR_LOCAL_DRIVE_ONLY = 7040,
        ERR_SQL = 7050,
        ERR_COM = 7051,
        ERR_UNHANDLED_EXCEPTION = 7052,
        ERR_MULTIPLE_REPOSITORIES = 7053,

        /// <summary>
        /// Object errors 7100 to 7108 are declared with 7103 before 7102, and the folder codes 7300
        /// and 7306 placed after them belong to the 7300 folder group by value.
        /// </summary>
        ERR_OBJECT_NOTEXIST = 7100,
        ERR_TOC_DUPLICATE_NAME = 7101,
        ERR_OBJECT_DUPLICATE = 7103,
        ERR_OBJECT_DUPLICATE_SORTPOS = 7102,
        ERR_OBJECT_CREATE = 7104,
        ERR_OBJECT_DELETE = 7105,
        ERR_OBJECT_UPDATE = 7106,
        ERR_OBJECT_READ = 7107,
        ERR_OBJECT_ORPHANED = 7108,
        ERR_CYCLICFOLDERMOVE = 7300,
        ERR_FOLDCONTENTNOTDEL = 7306,

        /// <summary>
        /// The volume errors are split across 7110 to 7115, 7310 to 7318 and 7520 to 7524, so a
        /// volume error cannot be recognised by a single numeric range.
        /// </summary>
        ERR_VOLUME_NOTEXIST = 7110,
        ERR_VOLUME_DUPLICATE = 7111,
        ERR_VOLUME_CREATE = 7112,
        ERR_VOLUME_UPDATE = 7114,
        ERR_VOLUME_READ_ONLY = 7310,
        ERR_VOLUME_ALREADY_EXISITS_AT_PATH = 7313,
        ERR_VOLUME_NOT_MOUNTED = 7317,
        ERR_VOLUME_FULL = 7318,
        ERR_VOLUME_MARK_READ_ONLY = 7520,
        ERR_VOLUME_INUSE = 7521,
        ERR_VOLUME_DELETE = 7113,
        ERR_VOLUME_PHYSDELETE = 7115,
        ERR_VOLUMEATTACH = 7522,
        ERR_VOLUME_EXPORT = 7523,
        ERR_VOLUME_BADNAME = 7524,  //!< The path contains an invalid character for volumes

        /// <summary>
        /// The export volume codes 7600 to 7604 skip 7603; the folder and file create denials after
        /// them go back to 7535 and 7536.
        /// </summary>
        ERR_VOLUME_CANNOT_EXPORT_LOGICAL = 7600, //!< Can not export a logical export volume
        ERR_VOLUME_TARGET_FULL	= 7601,                 //!< Can not export a volume because the target volume is full
        ERR_VOLUME_TARGET_NOT_EMPTY = 7602,              //!< Can not export a volume because the target volume is not empty
        ERR_VOLUME_MAXSIZE_RANGE = 7604,
        ERR_VOLUME_FOLDER_CREATE_DENIED = 7535,  //!< Server::CreateFolder denied because Server::VolumeFolderCreateOk disallows folder create on Volume returned by Server::ResolvePath op_code ResolvePath::CreateFolder
        ERR_VOLUME_FILE_CREATE_DENIED = 7536,    //!< Server::VolumeFileCreate denied because Server::VolumeFolderCreateOk disallows file create on Volume returned by Server::ResolvePath op_code ResolvePath::CreateFile

        /// <summary>
        /// Crypto and server key codes fill 7610 to 7618 contiguously.
        /// </summary>
        ERR_CRYPTO_FAILED = 7610,	//!< crypto API call failed
        ERR_CRYPTO_KEY_NOT_FOUND = 7611,	//!< unknown certificate or key (not encrypted to this server)
        ERR_CRYPTO_INVALID_SERVER_SIGNATURE = 7612,	//!< signature verification failed
        ERR_CRYPTO_INVALID_SIGNATURE = 7613,	//!< signature verification failed
        ERR_SERVER_KEY_FILE_MISSING = 7614,	//!< key file missing
        ERR_SERVER_KEY_ACCESS_DENIED = 7615,	//!< cannot read/write key file
        ERR_SERVER_KEY_PROTECTION_FAILED = 7616,	//!< call to data protect/unprotect API failed
        ERR_CRYPTO_KEY_CORRUPT = 7617, //!< an encryption key cannot be decrypted
        ERR_SERVER_KEY_FINGERPRINT_MISMATCH = 7618, //!< certificate fingerprint mismatch

        /// <summary>
        /// Template definition codes begin at 7120, but related template codes also appear at 7321
        /// to 7328 and 7323 to 7324.
        /// </summary>
        ERR_TEMPLATEDEF_NOTEXIST = 7120,
        ERR_TEMPLATEDEF_DUPLICATE = 7121,
        ERR_TEMPLATECREATE = 7122,
        ERR_TEMPLATEDEF_DELETE = 7123,
        ERR_TEMPLATE_MODIFY = 7124, //!< cannot modify an in-use template
        ERR_OBJECTNOTEMPLATE = 7321, //!< Template applied to non-template object
        ERR_TEMPLATEDATA_MISSING_REQUIRED = 7325,
        ERR_TEMPLATEADDLIST = 7327,
        ERR_TEMPLATE_BAD_REGEX = 7328,

        ERR_TEMPLATELINK_NOTEXIST = 7130,
        ERR_TEMPLATELINK_DUPLICATE = 7131,
        ERR_TEMPLATELINK_CREATE = 7132,
        ERR_TEMPLATELINK_DELETE = 7133,
        ERR_TEMPLATELINK_UPDATE = 7134,
        ERR_TEMPLATELINK_READ = 7135,

        /// <summary>
        /// Trustee errors run from 7140 to 7146; the expired-password code is kept apart from the
        /// others only by a blank line.
        /// </summary>
        ERR_TRUSTEE_DOES_NOT_EXIST = 7140,
        ERR_TRUSTEE_DUPLICATE = 7141,
        ERR_TRUSTEE_CREATE = 7142,
        ERR_TRUSTEE_DELETE = 7143,
        ERR_TRUSTEE_UPDATE = 7144,
        ERR_TRUSTEE_SUPERVISOR = 7145,

        ERR_TRUSTEE_EXPIREDPASSWORD = 7146,

        ERR_GROUPENTRY_NOTEXIST = 7150,
        ERR_GROUPENTRY_DUPLICATE = 7151,
        ERR_GROUPENTRY_CREATE = 7152,
        ERR_GROUPENTRY_DELETE = 7153,
        ERR_GROUPENTRY_UPDATE = 7154,

        /// <summary>
        /// Only 7170, 7174 and 7175 are assigned in the page group; 7171 to 7173 are unused.
        /// </summary>
        ERR_PAGE_NOTEXIST = 7170,
        ERR_PAGE_UPDATE = 7174,
        ERR_PAGE_MOVE = 7175,

        ERR_TEMPLATEDATA_NOTEXIST = 7180,
        ERR_TEMPLATEDATA_DUPLICATE = 7181,
        ERR_TEMPLATEDATA_CREATE = 7182,
        ERR_TEMPLATEDATA_DELETE = 7183,
        ERR_TEMPLATEDATA_UPDATE = 7184,
        ERR_TEMPLATEDATA_STAT = 7185,
        ERR_TEMPLATEDATA_READ = 7186,

        ERR_WOFENTRY_NOTEXIST = 7190,
        ERR_WOFENTRY_DUPLICATE = 7191,
        ERR_WOFENTRY_CREATE = 7192,
        ERR_WOFENTRY_DELETE = 7193,
        ERR_WOFENTRY_UPDATE = 7194,
        ERR_QUEUE_ENQUEUE = 7205,

        /// <summary>
        /// The relationship type and entry tag groups at 7530s and 7540s are placed here by topic,
        /// not by value.
        /// </summary>
        ERR_RELTYPE_DOES_NOT_EXIST = 7530,
        ERR_RELTYPE_DUPLICATE = 7531,

        ERR_ENTRYTAG_NOT_EXIST = 7540,
        ERR_ENTRYTAG_DUPLICATE = 7541,
        ERR_ENTRYTAG_INUSE = 7542,
        ERR_ENTRYTAG_CRUD = 7543,

        ERR_FSYNCH_READ = 7210,
        ERR_FSYNCH_WRITE = 7211,
        ERR_FSYNCH_INSERT = 7212,
        ERR_FSYNCH_DELETE = 7213,
        ERR_NO_MASTER = 7214,
        ERR_FSYNCH_UPDATE = 7215,
        ERR_FSYNCH_NO_RECORD = 7216,

        ERR_SYNCHDOC_READ = 7220,
        ERR_SYNCHDOC_WRITE = 7221,
        ERR_SYNCHDOC_INSERT = 7222,
        ERR_SYNCHDOC_DELETE = 7223,

        /// <summary>
        /// 7230 is declared after 7231 to 7233, so the watermark group starts at
        /// ERR_WATERMRK_GRPNOTEXIST by value.
        /// </summary>
        ERR_WATERMRK_READ = 7231,
        ERR_WATERMRK_INSERT = 7232,
        ERR_WATERMRK_UPDATE = 7233,
        ERR_WATERMRK_GRPNOTEXIST = 7230,

        ERR_RENDITION_NOTEXIST = 7550,
        ERR_QUEUE_ELECDOC = 7560,

        ERR_AUDITTABLE_CREATE = 7240,
        ERR_AUDITTABLE_NOTEXIST = 7241,
        ERR_AUDITTABLE_INSERT = 7242,
        ERR_AUDITTABLE_READ = 7243,

        ERR_SYSTEMTABLE_INSERT = 7250,
        ERR_SYSTEMTABLE_READ = 7251,
        ERR_SYSTEMTABLE_LINK = 7252,

        ERR_DOCLINK_NOTEXIST = 7260,
        ERR_DOCLINK_INSERT = 7261,
        ERR_DOCLINK_SELFLINK = 7262,

        /// <summary>
        /// The field ACL group and the field group interleave: 7270, 7271 and 7275 are ACL codes,
        /// while 7272 to 7274 belong to the field group below.
        /// </summary>
        ERR_TFIELDACL_DOES_NOT_EXIST = 7270,
        ERR_TFIELDACL_REVOKE = 7271,
        ERR_TFIELDACL_READ = 7275,

        ERR_TFIELD_DOES_NOT_EXIST = 7272,
        ERR_TFIELD_READ = 7273,
        ERR_TFIELD_CORRUPT = 7274,

        ERR_RECVERSION_NOTEXIST = 7280,

        ERR_REMOVEREAL = 7301,
        ERR_FOLDERDELETEDEPTH = 7302,
        ERR_COPYPARENTNOTFOLDER = 7303,
        ERR_UNIQUELOCALTIMEOUT = 7304,
        ERR_FOLDTREEDISPLIMIT = 7305,

        ERR_FOLDNOTFOUND = 7307,
        ERR_CANTCOPYFOLDER = 7308,
        ERR_MIGTOCONVERTED = 7311,
        ERR_VOLUMENOTEMPTY = 7312,
        ERR_VOLUMENEEDSUPDATE = 7314,
        ERR_REMOTEVOLNOTAVAILABLE = 7315,
        ERR_SERVERVOLUMENOTEXPORTED = 7316,
        ERR_VOLUMEWARN = 7319,
        ERR_OBJECTHASTEMPLATE = 7320,
        ERR_MAXTEMPLATESONVOLUME = 7322,
        ERR_TEMPLATEMODIFY = 7323,
        ERR_TEMPLATEDATAINVALID = 7324,
        ERR_SECURITYNOTENABLED = 7330,
        ERR_PASSWORDINCORRECT = 7331,
        ERR_ACCESS = 7332,
        ERR_USERLOGGEDIN = 7333,
        ERR_LISTUSERS = 7334,
        ERR_OBJECTNOTCACHED = 7335,
        ERR_NODISCONNECTSELF = 7336,
        ERR_INVALIDUSER = 7337,

        //** Security **//
        ERR_CONNECTION_NOT_FOUND = 7570, //!< any API or operation that requires a server login connection that is not active (for example Session::GetLFLoginInfo - typically returning ODBC Error: IM001, Driver does not support this function.)
        ERR_INVALID_WIN_ACCOUNT = 7571, //!< an existing user account was not found when attempting a directory search (for example, Session::GetWindowsUser)
        ERR_INVALID_WIN_ACCOUNT_TYPE = 7572, //!< an existing user account was found in the directory search but it's of an unexpected type such as searching for an active directory domain user but finding a group account
        ERR_DUPLICATE_WIN_USER = 7573, //!< you tried to select or create a user that already exists (for example, Session::CreateWindowsUser)
        ERR_ACCESS_WIN_USER = 7574, //!< You don't have sufficient permission to manage Windows user accounts (for example, an API that requires Manage Users during Browse or Search)
        ERR_PASSWORD_TEMP_CHANGE_CONFLICT = 7575, //!< throws if Password ResetRequired is true and setting temporary Password (not the same as the Editor's Configuration Canges Take Temporarily UI flag)
        ERR_PASSWORD_RESTRICTIONS_BLANK_CONFLICT = 7576, //!< Windows authentication is only supported with no password restrictions
        /// <summary>
        /// Continues the 7330 security sequence declared before the 7570 block.
        /// </summary>
        ERR_UNDERMAINTENANCE = 7338,
        ERR_USERDISABLED = 7339,
        ERR_MAXPAGE = 7340,
        ERR_NODOMAINAUTH = 7341,
        ERR_PASSWORD_TOOLONG = 7342,
        ERR_DISABLING_FORBIDDEN = 7343,
        ERR_PASSWORD_TOOSHORT = 7344,
        ERR_PASSWORD_TOOSIMPLE = 7345,
        ERR_PASSWORD_REUSED = 7346,
        ERR_PASSWORD_CHANGE_FORBIDDEN = 7347,
        ERR_PASSWORD_NAME = 7348,
        ERR_PASSWORD_EXPIRED = 7349,
        ERR_BADDOCHANDLE = 7350,

        ERR_DOCHANDLETABLEFULL = 7351,
        ERR_USERHASNOLOCKS = 7352,
        ERR_BADIMAGEFILEHANDLE = 7353,
        /// <summary>
        /// 7354 to 7358 are not assigned before ERR_TEMP_PASSWORD_EXPIRED.
        /// </summary>
        ERR_TEMP_PASSWORD_EXPIRED = 7359,

        ERR_FILE_NOTEXIST = 7360,
        ERR_FILE_OPEN = 7361,
        ERR_FILE_ACCESS = 7362,
        ERR_FILE_INVALIDHANDLE = 7363,
        ERR_FILE_READ = 7364,
        ERR_FILE_WRITE = 7365,
        ERR_FILE_CREATE = 7366,
        ERR_FILE_DELETE = 7367,
        ERR_FILE_SEEK = 7368,
        ERR_FILE_COPY = 7369,

        ERR_DATA_NOTEXIST = 7370,
        ERR_DATA_OPEN = 7371,
        ERR_DATA_ACCESS = 7372,
        ERR_DATA_READ = 7373,
        ERR_DATA_WRITE = 7374,
        ERR_DATA_CREATE = 7375,
        ERR_DATA_DELETE = 7376,
        ERR_DATA_VERSION = 7377,
        ERR_DATA_CONTINUATION = 7378,
        ERR_DATA_BUFFERSIZE = 7379,

        /// <summary>
        /// Lock-related codes 7390 to 7396 sit directly after the exclusion code at 7380.
        /// </summary>
        ERR_EXCLUSION_NOTEXIST = 7380,
        ERR_LOCKED = 7390,
        ERR_OBJECT_MODIFIED = 7391,
        ERR_PLOCKED = 7392,
        ERR_INVALID_LOCK = 7393,
        ERR_NO_LOCK = 7394,
        ERR_COMMENT_TOO_LONG = 7395,
        ERR_PLOCKED_VERSION = 7396,

        ERR_LOCATIONS_NOTEXIST = 7400,
        ERR_LOCATIONS_PARTIAL = 7401,
        ERR_LOCATIONS_DELETE = 7402,
        ERR_LOCATIONS_BAD = 7403,
        ERR_CHARNOTONPAGE = 7410,
        ERR_PAGEINFONOTEXIST = 7411,
        ERR_PAGESTATCORRUPT = 7412,

        /// <summary>
        /// Annotation and stamp codes 7580 to 7583 are placed here by topic; by value they fall
        /// between the 7576 security and 7590 parameter codes.
        /// </summary>
        ERR_ANN_UNKNOWN = 7580,
        ERR_STAMP_INVALID = 7581,
        ERR_THMB_GEN = 7582,
        ERR_STAMP_DUPLICATE = 7583,

        ERR_WOF_DATAOVERRUN = 7420,

        ERR_BADVOLUMEGRABHANDLE = 7430,
        ERR_VOLUMEGRABHANDLETABLEFULL = 7431,
        ERR_DIRECTORYTOODEEP = 7432,
        ERR_DIRECTORYCOPYDONE = 7433,
        ERR_BRIEFCASE_UNZIP_FAILED = 7434,
        ERR_BRIEFCASE_ZIP_FAILED = 7435,

        ERR_AUDITINITFAILED = 7440,
        ERR_AUDIT_COMPRESSDICTIONARY = 7441,
        ERR_AUDIT_COMPRESS = 7442,
        ERR_AUDIT_WRITE_FILE = 7443,
        ERR_AUDIT_INVALID_REASON = 7444, //!< invalid reason code passed to API function
        ERR_AUDITARCHIVERBUSY = 7445,
        ERR_AUDITARCHIVETIMER = 7446,

        ERR_DELETEKEYINFO = 7450,
        ERR_MASTERDUPLICATE = 7451,
        ERR_MASTERBLANK = 7452,
        ERR_FSCREATE = 7453,

        ERR_ODBC_ALLOCATION = 7460,
        ERR_ODBC_CONNECT = 7461,
        ERR_ODBC_DRIVERMANAGER = 7462,
        ERR_ODBC_DUPLICATE = 7463,

        ERR_INVALIDMDFPATH = 7470,
        ERR_INVALIDDATABASEPATH = 7471,

        ERR_DATADATABASENOTDETACHDELETED = 7472,
        ERR_DETACHDELETEDATABASE = 7473,
        ERR_DETACHDELETEDATABASEUSERS = 7474,

        ERR_XMLBADATTRIBUTEVALUE = 7480,
        /// <summary>
        /// Parameter codes 7590 to 7593 relate to limited or logical export, and sit right after
        /// the XML attribute code at 7480 only in declaration order.
        /// </summary>
        ERR_PARAM_UNRECOGNIZED = 7590, // Unrecognized parameter specification.
        ERR_PARAM_VALUE = 7591,        // Parameter missing or invalid value
        ERR_PARAM_SCOPE = 7592,        // Out of scope of limited or logical export
        ERR_PARAM_SAVE = 7593,        // Cannot save file-based parameters from limited or logical export

        /// <summary>
        /// Records management codes are scattered over 7490 to 7499, 7525 to 7534, 7880 to 7890,
        /// 7911 to 7941 and 7990 to 7999, so no single range test identifies a records error.
        /// </summary>
        ERR_DELETERECSERIES = 7490,
        ERR_OBJECT_NOT_RECFOLDER = 7491,
        ERR_PERMANENT = 7492,
        ERR_DUPSERIESCODE = 7493,
        ERR_ALREADYCUTOFF = 7494,
        ERR_NOTELIGIBLEFORDISP = 7495,
        ERR_ONLY_RECFOLD_DIRECT_UNDER_RS = 7496,
        ERR_RECORD_NOT_HERE = 7497,
        ERR_TRANSFER_NOTFOUND = 7498,
        ERR_DUPLICATE_LOC = 7499,
        ERR_LOC_USED = 7880,
        ERR_LOC_NOTEXIST = 7881,
        ERR_CYCLEDEF_NOTEXIST = 7882,
        ERR_CYCLEDEF_DUPLICATE = 7883,
        ERR_CYCLE_NOTEXIST = 7884,
        ERR_CYCLE_DUPLICATE = 7885,
        ERR_CYCLE_USED = 7886,
        ERR_FOLDER_OPEN = 7887,
        ERR_FREEZE_ENTRY = 7888,
        ERR_CUTOFF_FOLDER = 7889,
        /// <summary>
        /// Marked deprecated in its own comment but still assigned; removing it would make 7890
        /// print as a bare number.
        /// </summary>
        ERR_SET_LASTREVIEWDATE = 7890,//!< DEPRECATED; Cannot set the last review date
        ERR_DELETE_EVENTDATE = 7990,
        ERR_GET_DISP = 7991,
        ERR_CONFIRMTRANSFER = 7992,
        ERR_INVALID_HOLDDURATION = 7993,
        ERR_INVALID_DISPTYPE = 7994,
        ERR_GET_ELIGDATE = 7995,
        ERR_FINAL_DISPOSITION = 7996,
        ERR_SERIES_NOTEXIST = 7997,
        ERR_NOFILES_AT_LOCATION = 7998,
        ERR_RECORDS_NOTEXIST = 7999,
        ERR_SET_EVENT = 7525,//!< Unable to set event-based retention
        ERR_DESCRIP_TOOLONG = 7526,
        ERR_RECORDSERIES_UNDER_ROOTH = 7527,
        ERR_RECORDFOLDER_ONLY_UNDER_SERIES = 7528,
        /// <summary>
        /// Also marked deprecated in its own comment; it pairs with ERR_SET_LASTREVIEWDATE.
        /// </summary>
        ERR_REMOVE_LASTREVIEWDATE = 7529,//!< DEPRECATED; Cannot remove the last review date
        ERR_CHECK_PROP = 7532, //!< Cannot check out a record file or fold a record folder that requires review
        ERR_FOLDER_CLOSE = 7533, //!< Cannot perform action on directory while it is closed
        ERR_RECFOLDER_NOMOVE = 7534, //!< Cannot move a Record Folder or Record Series

        ERR_REASON_REQUIRED = 7911 ,
        ERR_UNFREEZE_ENTRY = 7912,
        ERR_INVALID_CUTOFF_CRITERIA = 7920,
        ERR_INVALID_RETENTION_SCHEDULE = 7921,
        ERR_SET_LOCATION = 7922,
        ERR_DUP_COFFCRIT = 7923,
        ERR_COFFCRIT_INUSE = 7924,
        ERR_FREEZE_NOT_FOUND = 7925,
        ERR_FROZEN = 7926,
        ERR_DUP_RETSCHED = 7927,
        ERR_RETSCHED_INUSE = 7928,
        ERR_DEL_FILING_DATE = 7929,
        ERR_INVALID_FILING_DATE = 7930,
        ERR_EMPTY_CYCLE = 7931,
        ERR_TRANSFER_IN_USE=7932,
        ERR_NOT_SUPERSEDED=7933,
        ERR_RETSCHED_REQSUPERSEDED_CHECK = 7934,
        ERR_RETSCHED_SELF_ALTERNATE = 7935,
        ERR_RETSCHED_NESTED_ALTERNATE = 7936,
        ERR_EVENT_NOTEXIST = 7937,
        ERR_BUILTIN_LINKTYPE_NO_DELETE = 7938,
        ERR_EVENT_IN_USE = 7939,
        ERR_FIELD_CONSTRAINT_VIOLATED = 7940,
        ERR_BRIEFCASE_TRANSFER_FAILED = 7941,

        /// <summary>
        /// Version group codes 7500 to 7505 lie between the records codes 7499 and the MLS codes
        /// 7510.
        /// </summary>
        ERR_VERGROUP_NOTEXIST = 7500,
        ERR_VERGROUP_DUPLICATE = 7501,
        ERR_VERGROUP_VER_NOTEXIST = 7502,
        ERR_VERGROUP_DOC_NOTEXIST = 7503,
        ERR_VERGROUP_BADVER = 7504,
        ERR_VERGROUP_PLOCKED = 7505,

        /// <summary>
        /// MLS classification codes take 7510 to 7516 contiguously.
        /// </summary>
        ERR_MLS_INVALID_COMPARTMENT = 7510, //Compartment does not exist
        ERR_MLS_INVALID_CLASSIFICATION = 7511, //Classification does not exist
        ERR_MLS_OOB_CLASSIFICATION = 7512, //Classification order value is outside the valid range
        ERR_MLS_CONTAINER = 7513, //Container classification is not permitted
        ERR_MLS_BAD_CLASS_ORDER = 7514, //Classification order is not correct
        ERR_MLS_DUPLICATE_COMPARTMENT = 7515, //Compartment name is already in use
        ERR_MLS_DUPLICATE_CLASSIFICATION = 7516, //Classification name is already in use

        /// <summary>
        /// Full-text indexing codes start at 7801; 7804, 7815, 7829 and 7835 to 7850 are not
        /// assigned.
        /// </summary>
        IDXERR_FAIL = 7801,
        IDXERR_CORRUPT = 7802,
        IDXERR_BADNOISE = 7803,
        IDXERR_DISKFULL = 7805,	//!< Cannot add or remove documents
        IDXERR_FILEERROR = 7806,
        IDXERR_DELETED = 7807,
        IDXERR_TOOMANYVERSIONS = 7808,
        IDXERR_BTABLEFULL = 7809,
        IDXERR_NOTOPEN = 7810,
        IDXERR_USERCANCEL = 7811,
        IDXERR_INDEXNOTOPEN = 7812,
        IDXERR_NOTEXT = 7813,
        IDXERR_OPENDOCUMENTFAILED = 7814,
        IDXERR_LINKFAILED = 7816,
        IDXERR_BADSHANDLE = 7817,
        IDXERR_HITFILEFAILED = 7818,
        IDXERR_WORDOFFSETFILEFAILED = 7819,
        IDXERR_DOCNOTFULLYINDEXED = 7820,
        IDXERR_INDEXBUSY = 7821,
        IDXERR_UNKNOWNSWAP = 7822,
        IDXERR_BADFILE = 7823,
        IDXERR_CREATE = 7824,
        IDXERR_OPEN = 7825,
        IDXERR_ACCESS = 7826,
        IDXERR_NOENT = 7827,
        IDXERR_NOTFOUND = 7828,
        IDXERR_DEADTHREAD = 7830,
        IDXERR_BADSWRHANDLE = 7831,
        IDXERR_SEMAPHORETIMEOUT = 7832,
        IDXERR_EXCLUDEREBUILD = 7833,
        IDXERR_SEARCHBUSY = 7834,
        /// <summary>
        /// From 7851 the indexing codes report search query syntax faults, such as unmatched
        /// parentheses at 7868 and 7869 or unmatched brackets at 7870 and 7871.
        /// </summary>
        IDXERR_SYNTAX = 7851,
        IDXERR_PARSE = 7852,
        IDXERR_NOSTACK = 7854,
        IDXERR_MISSINGQUOTE = 7855,	//!< Closing quote
        IDXERR_NODISTANCE = 7856,	//!< Invalid "its"/"w" parameter
        IDXERR_INVALIDCHAR = 7857,
        IDXERR_EXTRANOT = 7858,
        IDXERR_MISSINGHIGH = 7859,
        IDXERR_BADLEFT = 7860,
        IDXERR_BADEND = 7861,
        IDXERR_BADAND = 7862,		//!< Invalid AND term
        IDXERR_BADOR = 7863,
        IDXERR_BADNOT = 7864,
        IDXERR_BADRT = 7865,
        IDXERR_BADFOP = 7866,
        IDXERR_BADWITHIN = 7867,
        IDXERR_RPMISMATCH = 7868,
        IDXERR_LPMISMATCH = 7869,
        IDXERR_RBMISMATCH = 7870,
        IDXERR_LBMISMATCH = 7871,
        IDXERR_BADTEMPLATE = 7872,
        IDXERR_BADFIELD = 7873,
        IDXERR_BADPATH = 7874,
        IDXERR_BADID = 7875,
        /// <summary>
        /// The last member has no trailing comma, so a new member added after it needs a comma
        /// placed on this line first.
        /// </summary>
        IDXERR_BADFIELDVALUE = 7876
    }
}
