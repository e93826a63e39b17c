using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Obnevio.BatchProcessor.ComponentModel;
using Lfso90Connection = Obnevio.BatchProcessor.ComponentModel.LFSO92.Lfso92Connection;
using Obnevio.ComponentModel;
using Obnevio.Project;
using LFSO110Lib;
using LFSOFolderBrowser;

namespace Obnevio.BatchProcessor.UI
{
  /// <summary>
  /// LFCEConnectionControl is a control that is used for choosing (and optionally prompting the user for credentials) to an LFCE repository.
  /// </summary>
  [HelpTopic(Keyword = "LFCE Connection")]
  public partial class LFCEConnectionControl : UserControl, IHelpTopicID, ICustomSelectionFocus
  {
    #region MetadataType enum

    /// <summary>
    /// MetadataType can be used to split loading LF metadata into smaller background threads.
    /// </summary>
    public enum MetadataType
    {
      Templates = 0,
      Fields,
      Tags,
      Rights,
    }
    #endregion

    #region Private Fields

    private const int ConnectionErrorId = 209;
    private const int CannotLogonErrorCode = 9010;

    private bool readOnly;
    private bool isValid;
    private ConnectionProfile currentProfile;
    private bool hasLoggedIn;
    private MetadataCache cache;
    private Guid currentCacheID = Guid.Empty;
    private bool isEditingProfile;
    private bool isPromptingForLogin;
    private string connectionError = string.Empty;
    private bool validateConnectionOnFormShown;
    #endregion

    #region Events
    // Event is raised when either the IDs or names of the repository or server change.
    public event EventHandler ValueChanged;
    // Event is raised any time an applied connection profile differs from the current one, regardless of if the actual connection has been validated or not.
    public event EventHandler ConnectionChanged;
    // Event is raised each time a kind of metadata has been loaded.
    public event EventHandler<EventArgs<MetadataType>> MetadataLoaded;
    // Event is raised when IsValid changes.
    public event EventHandler IsValidChanged;
    #endregion

    #region Public Properties
    /// <summary>
    /// The user cannot change profiles if ReadOnly is set to true.
    /// </summary>
    public bool ReadOnly
    {
      get
      {
        return readOnly;
      }
      set
      {
        if (readOnly != value)
        {
          readOnly = value;
          this.uxChangeProfile.Enabled = !this.ReadOnly;
          this.uxRefresh.Enabled = !this.ReadOnly;
        }
      }
    }

    /// <summary>
    /// IsValid is true if LFSO can be successfully constructed (the selected user can log on).
    /// </summary>
    public bool IsValid
    {
      get { return isValid; }
      private set
      {
        if (isValid != value)
        {
          isValid = value;
          OnIsValidChanged();
        }
      }
    }

    /// <summary>
    /// CurrentProfile is the profile for connection to LFCE repository.
    /// </summary>
    public ConnectionProfile CurrentProfile
    {
      get { return currentProfile; }
    }

    /// <summary>
    /// Help topic id for F1.
    /// </summary>
    public string HelpTopicID
    {
      get
      {
        return "LFCE Connection";
      }
    }

    /// <summary>
    /// AreTemplatesLoaded will be true once the template names have been successfully loaded.
    /// </summary>
    public bool AreTemplatesLoaded
    {
      get { return cache != null && cache.Templates != null; }
    }

    /// <summary>
    /// AreTagsLoaded will be true once the tags have been successfully loaded.
    /// </summary>
    public bool AreTagsLoaded
    {
      get { return cache != null && cache.Tags != null; }
    }

    /// <summary>
    /// AreFieldsLoaded will be true once the fields and FieldsByTemplate metadata have been successfully loaded.
    /// </summary>
    public bool AreFieldsLoaded
    {
      get { return cache != null && cache.Fields != null && cache.FieldsByTemplate != null; }
    }

    /// <summary>
    /// AreRightsLoaded will be true after HasMoveRight and HasDeleteRight have been successfully loaded.
    /// </summary>
    public bool AreRightsLoaded
    {
      get { return cache != null && cache.CanDelete != null && cache.CanMove != null; }
    }

    /// <summary>
    /// TemplateNames will be a list of active template names defined on this LFCE repository (or null if not success yet).
    /// </summary>
    public List<string> TemplateNames
    {
      get { return cache == null ? null : cache.Templates; }
    }

    /// <summary>
    /// Fields will be a list of all fields defined on this LFCE repository (null if connection is not valid).
    /// </summary>
    public List<FieldProperties> Fields
    {
      get { return cache == null ? null : cache.Fields; }
    }

    /// <summary>
    /// Tags will be a list of all tags defined on this LFCE repository (null if connection is not valid).
    /// </summary>
    public List<TagProperties> Tags
    {
      get { return cache == null ? null : cache.Tags; }
    }

    /// <summary>
    /// HasMoveRight will be true if the connection has the right to move entries.
    /// </summary>
    public bool HasMoveRight
    {
      // The null check binds first and the ternary comes after it, so the value is false until
      // rights are loaded or when there is no cache.
      get { return cache != null && cache.CanMove.HasValue ? cache.CanMove.Value : false; }
    }

    /// <summary>
    /// HasDeleteRight will be true if the connection has the right to delete entries (false if invalid connection).
    /// </summary>
    public bool HasDeleteRight
    {
      get { return cache != null && cache.CanDelete.HasValue ? cache.CanDelete.Value : false; }
    }

    /// <summary>
    /// IsEditingProfile is true if the user is changing profiles (or editing the current profile), which means the connection info panel in visible (instead of the normal summary).
    /// </summary>
    private bool IsEditingProfile
    {
      get { return isEditingProfile; }
      set
      {
        if (isEditingProfile != value)
        {
          isEditingProfile = value;
          UpdateControls();
        }
      }
    }

    /// <summary>
    /// IsPromptingForLogin is true if the user current has an uncached profile and this control is forcing the user to log into LFCE.
    /// </summary>
    private bool IsPromptingForLogin
    {
      get { return isPromptingForLogin; }
      set
      {
        if (isPromptingForLogin != value)
        {
          isPromptingForLogin = value;
          UpdateControls();
        }
      }
    }
    #endregion

    #region Constructor and Dispose

    /// <summary>
    /// Constructor for LFCEConnectionControl.
    /// </summary>
    public LFCEConnectionControl()
    {
      InitializeComponent();
      this.uxConnectionInfo.Init();
      LfHelpProvider.RegisterControl(this);
    }

    protected override void Dispose(bool disposing)
    {
      LfHelpProvider.UnregisterControl(this);
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }
    #endregion // Constructor and Dispose

    #region Public Methods
    /// <summary>
    /// InitializeWithProfile allows setting the current profile (and whether or not the logon session is already established for that profile).
    /// </summary>
    public void InitializeWithProfile(ConnectionProfile profile, bool hasLoggedIn)
    {
      currentProfile = profile;
      this.hasLoggedIn = hasLoggedIn;

      if (currentProfile == null)
      {
        this.uxServerSummary.Text = Properties.Resources.NotSpecified;
        this.uxRepositorySummary.Text = Properties.Resources.NotSpecified;
        this.uxAuthenticationSummary.Text = Properties.Resources.NotSpecified;
        // With no profile, this opens the edit panel straight away, so the user has to pick a
        // connection.
        this.uxChangeProfile.PerformClick();
      }
      else
      {
        if (currentProfile.UseSSL)
          this.uxServerSummary.Text = string.Format(Properties.Resources.ServerUsingSSL, currentProfile.Server);
        else
          this.uxServerSummary.Text = currentProfile.Server;
        this.uxRepositorySummary.Text = currentProfile.Repository;

        // A login prompt is needed only for a profile with a stored user name that requires a
        // login each session and has not logged in yet. Windows-authentication profiles (no user
        // name) never prompt here.
        bool isRequiredButNotLoggedInYet = !hasLoggedIn && currentProfile.RequireLogin && !string.IsNullOrEmpty(currentProfile.User);
        if (isRequiredButNotLoggedInYet)
        {
          this.uxAuthenticationSummary.Text = Properties.Resources.LoginRequired;
          this.uxAuthenticationSummary.ForeColor = Color.FromArgb(225, 0, 40);
        }
        else if (string.IsNullOrEmpty(currentProfile.User))
        {
          this.uxAuthenticationSummary.Text = profile.RequireLogin ? string.Format(Properties.Resources.LFCE_RequireLoginEachSession, Properties.Resources.WindowsAuthenticationDisplayName) : profile.AuthenticationDisplayText();
          this.uxAuthenticationSummary.ForeColor = SystemColors.ControlText;
        }
        else
        {
          this.uxAuthenticationSummary.Text = profile.RequireLogin ? string.Format(Properties.Resources.LFCE_RequireLoginEachSession, currentProfile.User) : profile.AuthenticationDisplayText();
          this.uxAuthenticationSummary.ForeColor = SystemColors.ControlText;
        }

        // Three startup paths: prompt for the password, load metadata at once when the session is
        // already established, or postpone the connection test until OnFormShown so the form can
        // be shown first.
        if (isRequiredButNotLoggedInYet)
        {
          this.uxConnectionInfo.LoadFromProfile(currentProfile, true);
          this.IsPromptingForLogin = true;
        }
        else if (hasLoggedIn)
        {
          RefreshLFMetadata();
        }
        else
        {
          this.validateConnectionOnFormShown = true;
        }
      }
      UpdateControls();
      Validate();
    }

    /// <summary>
    /// OnFormShown can trigger automatic validation of the connection info.
    /// </summary>
    public void OnFormShown()
    {
      if (this.validateConnectionOnFormShown)
      {
        this.validateConnectionOnFormShown = false;
        try
        {
          this.uxConnectingLabel.Visible = true;
          this.uxConnectingLabel.BringToFront();
          // DoEvents repaints the "connecting" label before the synchronous Validate call blocks
          // the UI thread.
          Application.DoEvents();

          // ToConnectionInfo is called on currentProfile without a null check. It is reached only
          // when InitializeWithProfile set validateConnectionOnFormShown, which happens only for a
          // non-null profile.
          ConnectionManager.Validate(this.currentProfile.ToConnectionInfo(), null);
          this.hasLoggedIn = true;
          RefreshLFMetadata();
          Validate();
        }
        catch (Exception ex)
        {
          Exception exception = ER.NewException(ConnectionErrorId, ex, ex.Message);
          ReportConnectionError(exception.Message);

          // if it's a LFSO cannot logon exception, prompt the user to set (or retype) their password.
          if (ex is LFSOException && ((LFSOException)ex).ErrorCode == CannotLogonErrorCode)
          {
            IsEditingProfile = false;
            IsPromptingForLogin = true;
          }
        }
        finally
        {
          this.uxConnectingLabel.Visible = false;
        }
      }
    }

    /// <summary>
    /// GetTemplateFields will get the fields associated with the provided template.
    /// </summary>
    /// <param name="template">template name</param>
    /// <returns>FieldProperties for the fields on the template, or null</returns>
    public List<FieldProperties> GetTemplateFields(string template)
    {
      // Returns null both for an unknown template and while fields are still loading, so callers
      // cannot tell these two cases apart.
      if (cache != null && cache.FieldsByTemplate != null && cache.FieldsByTemplate.ContainsKey(template))
        return cache.FieldsByTemplate[template];
      return null;
    }

    /// <summary>
    /// ShowLFFolderBrowser will display the LFFolderBrowser dialog.
    /// </summary>
    /// <param name="initialPath">initialPath for the browser</param>
    /// <param name="parent">The dialog returned is parented to this control (so that alt-tabbing works)</param>
    /// <param name="topControlHandle">not used</param>
    /// <returns>the result of the folder browser, or null if the connection is not valid</returns>
    public string ShowLFFolderBrowser(string initialPath, Control parent, IntPtr topControlHandle = default(IntPtr))
    {
      // A new connection is opened just for the browser and disposed when it closes. Returns null
      // when the connection is not valid or there is no profile.
      if (IsValid && currentProfile != null)
      {
        using (LFFolderBrowserCtrl dlg = new LFFolderBrowserCtrl())
        using (Lfso90Connection connection = new Lfso90Connection(currentProfile.ToConnectionInfo()))
        {
          dlg.DatabaseObject = connection.Repository;
          dlg.Language = System.Globalization.CultureInfo.CurrentUICulture.Name;
          dlg.Parent = parent;
          dlg.InitialPath = initialPath;
          return dlg.DisplayFolderBrowser();
        }
      }
      return null;
    }
    #endregion // Public Methods

    #region Protected Methods
    protected virtual void OnConnectionChanged()
    {
      if (ConnectionChanged != null)
        ConnectionChanged(this, EventArgs.Empty);
    }

    protected virtual void OnMetadataLoaded(MetadataType type)
    {
      if (MetadataLoaded != null)
        MetadataLoaded(this, new EventArgs<MetadataType>(type));
    }

    protected virtual void OnIsValidChanged()
    {
      if (IsValidChanged != null)
        IsValidChanged(this, EventArgs.Empty);
    }

    protected virtual void OnValueChanged()
    {
      if (ValueChanged != null)
        ValueChanged(this, EventArgs.Empty);
    }
    #endregion // Protected Methods

    #region Private Methods
    /// <summary>
    /// UpdateControls changes the visibility between the connection profile summary, and showing the connection info panel.
    /// </summary>
    private void UpdateControls()
    {
      this.uxSummaryContainer.Visible = currentProfile != null;
      this.uxRefresh.Visible = currentProfile != null;

      // With no profile the container fills the whole control from the top. Otherwise it starts
      // just below the change-profile link, including both margins.
      int containerTop = currentProfile == null ? 0 : this.uxChangeProfile.Bottom + this.uxChangeProfile.Margin.Bottom + this.uxContainer.Margin.Top;
      this.uxContainer.Bounds = new Rectangle(0, containerTop, this.Width, this.Height - containerTop);
      this.uxChangeProfile.Visible = !isEditingProfile && currentProfile != null;
      // While editing, the placeholder label takes the link's place, so the layout keeps its spot
      // while the link itself is hidden.
      this.uxChangeProfileFaker.Visible = isEditingProfile && currentProfile != null;

      // Layout is suspended while several children change visibility together, so the flow panel
      // arranges them once.
      this.uxContainer.SuspendLayout();
      this.uxConnectionInfo.Visible = isEditingProfile || isPromptingForLogin;
      this.uxApply.Visible = isEditingProfile || isPromptingForLogin;
      this.uxCancel.Visible = isEditingProfile && currentProfile != null;
      this.uxContainer.ResumeLayout(true);

      this.uxContainer.Visible = isEditingProfile || isPromptingForLogin;

      this.uxApply.Text = isEditingProfile ? Properties.Resources.Apply : Properties.Resources.LogIn;
      this.uxCancel.Enabled = string.IsNullOrEmpty(connectionError) ? true : false;
      this.uxSummaryContainer.Enabled = !isEditingProfile;

      // In a pure login prompt, only the credential fields are shown. When editing, the full
      // connection details are shown.
      this.uxConnectionInfo.ShowLoginOnly = isPromptingForLogin && !isEditingProfile;
    }

    /// <summary>
    /// Validation of the connection info allows seeing if the connection profile can log into the LFCE repository.
    /// </summary>
    private void Validate()
    {
      if (currentProfile != null)
      {
        // A logon counts as attempted when this session has logged in, when the profile does not
        // require a login, or when it uses Windows authentication (no user name). Validity also
        // waits for the deferred check in OnFormShown and needs no reported connection error.
        bool hasTriedToLogOn = hasLoggedIn || !this.currentProfile.RequireLogin || string.IsNullOrEmpty(currentProfile.User);
        this.IsValid = hasTriedToLogOn && !validateConnectionOnFormShown && string.IsNullOrEmpty(connectionError);
      }
      else
        this.IsValid = false;
    }
    #endregion

    #region Private BackgroundWorkers

    /// <summary>
    /// RefreshLFMetadata causes the metadata to be reloaded on a background thread.
    /// </summary>
    private void RefreshLFMetadata()
    {
      // Clearing the cache first makes every AreXLoaded property report false until the new steps
      // finish, so callers never see metadata from the previous profile mixed with the new one.
      cache = null;
      BackgroundWorker worker = new BackgroundWorker();
      worker.DoWork += new DoWorkEventHandler(Worker_DoWork);
      worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted);

      // A fresh cache gets a new ID, and only that ID is accepted on completion. Results from an
      // earlier refresh still running are then dropped and their connection disposed, so a quick
      // second Apply cannot overwrite newer metadata with older data.
      MetadataCache arg = new MetadataCache(currentProfile.ToConnectionInfo());
      currentCacheID = arg.ID;
      worker.RunWorkerAsync(arg);
    }

    /// <summary>
    /// Metadata loading is handled on a background thread.
    /// </summary>
    private void Worker_DoWork(object sender, DoWorkEventArgs e)
    {
      // This runs on a worker thread. It works only on the cache object passed in and never
      // touches this.cache. Any new step added here must also be added to the chain in
      // Worker_RunWorkerCompleted, or loading stops after it.
      MetadataCache cache = (MetadataCache)e.Argument;
      Exception error = null;
      if (cache.WhatToLoadNext == MetadataType.Rights)
      {
        bool canDelete;
        bool canMove;
        GetRights(cache.Connection, out canDelete, out canMove, out error);
        cache.CanDelete = canDelete;
        cache.CanMove = canMove;
      }
      else if (cache.WhatToLoadNext == MetadataType.Templates)
      {
        List<string> templates;
        GetTemplates(cache.Connection, out templates, out error);
        cache.Templates = templates;
      }
      else if (cache.WhatToLoadNext == MetadataType.Tags)
      {
        List<TagProperties> tags;
        GetTags(cache.Connection, out tags, out error);
        cache.Tags = tags;
      }
      else if (cache.WhatToLoadNext == MetadataType.Fields)
      {
        List<FieldProperties> fields;
        Dictionary<string, List<FieldProperties>> fieldsByTemplate;
        GetFields(cache.Connection, out fields, out fieldsByTemplate, out error);
        cache.Fields = fields;
        cache.FieldsByTemplate = fieldsByTemplate;
      }
      // Error is always overwritten, so a step that succeeds clears the error from the previous
      // step.
      cache.Error = error;
      e.Result = cache;
    }

    private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      MetadataCache cache = (MetadataCache)e.Result;
      // Stale results (an older cache ID) and results that arrive after the control is disposed
      // are not stored; their connection is disposed in the else branch so the repository session
      // is still closed.
      if (cache.ID == this.currentCacheID && !IsDisposed)
      {
        this.cache = cache;

        // On the first failing step the chain stops and later kinds are never requested. The cache
        // is still kept, so kinds that loaded before the failure stay available while the rest
        // remain null.
        if (cache.Error != null)
        {
          cache.Connection.Dispose();
          ReportConnectionError(cache.Error.Message);
          return;
        }
        // Loading runs as a chain on the same worker: Rights, then Templates, Tags and Fields, one
        // RunWorkerAsync per step. Each new run starts from this completed handler, after IsBusy
        // has gone false, so the worker is never started twice at once.
        if (cache.WhatToLoadNext == MetadataType.Rights)
        {
          OnMetadataLoaded(MetadataType.Rights);
          cache.WhatToLoadNext = MetadataType.Templates;
          ((BackgroundWorker)sender).RunWorkerAsync(cache);
        }
        else if (cache.WhatToLoadNext == MetadataType.Templates)
        {
          OnMetadataLoaded(MetadataType.Templates);
          cache.WhatToLoadNext = MetadataType.Tags;
          ((BackgroundWorker)sender).RunWorkerAsync(cache);
        }
        else if (cache.WhatToLoadNext == MetadataType.Tags)
        {
          OnMetadataLoaded(MetadataType.Tags);
          cache.WhatToLoadNext = MetadataType.Fields;
          ((BackgroundWorker)sender).RunWorkerAsync(cache);
        }
        else if (cache.WhatToLoadNext == MetadataType.Fields)
        {
          // Fields is the last step, so the shared connection is disposed only here or on error or
          // staleness. Disposing it earlier would break the steps that follow, which all reuse
          // cache.Connection.
          OnMetadataLoaded(MetadataType.Fields);
          cache.Connection.Dispose();
        }
      }
      else
      {
        cache.Connection.Dispose();
      }
    }

    /// <summary>
    /// GetRights determines if the connection can delete entries, or move entries.
    /// </summary>
    /// <param name="connection">connection to the repository</param>
    private void GetRights(Lfso90Connection connection, out bool canDelete, out bool canMove, out Exception error)
    {
      try
      {
        canDelete = connection.get_HasFeatureRight(Feature_Right.LFRights_Delete);
        canMove = connection.get_HasFeatureRight(Feature_Right.LFRights_Move);
        error = null;
      }
      catch (Exception ex)
      {
        canDelete = false;
        canMove = false;
        error = ER.NewException(ConnectionErrorId, ex, ex.Message);
      }
    }

    /// <summary>
    /// GetTemplates obtains a sorted list of the template names.
    /// </summary>
    /// <param name="connection">connection to the repository</param>
    private void GetTemplates(Lfso90Connection connection, out List<string> templates, out Exception error)
    {
      try
      {
        templates = new List<string>();
        ILFCollection allTemplates = ((ILFDatabase)connection.Database).GetAllTemplates();
        // The LFSO collections are 1-based, so i runs from 1 to Count inclusive. Starting at 0
        // would fail or skip an item.
        for (int i = 1; i <= allTemplates.Count; i++)
        {
          ILFTemplate template = (ILFTemplate)allTemplates[i];
          templates.Add(template.Name);
        }
        templates.Sort();
        error = null;
      }
      catch (Exception ex)
      {
        templates = null;
        error = ER.NewException(ConnectionErrorId, ex, ex.Message);
      }
    }

    /// <summary>
    /// GetTags loads all the tags that the current connection has access to.
    /// </summary>
    /// <param name="connection">connection to the repository</param>
    private void GetTags(Lfso90Connection connection, out List<TagProperties> tags, out Exception error)
    {
      try
      {
        tags = new List<TagProperties>();
        ILFCollection names = connection.GetAuthorizedTags() as ILFCollection;
        // The IsDisposed check lets a long tag load stop early once the control is closed. The
        // partial list is harmless because the completed handler drops results for a disposed
        // control.
        for (int i = 1; i <= names.Count && !IsDisposed; i++)
        {
          ILFTag tag = (ILFTag)names[i];
          tags.Add(TagProperties.Create(tag.ID, tag.Name, tag.Description, tag.IsSecure));
        }
        error = null;
      }
      catch (Exception ex)
      {
        tags = null;
        error = ER.NewException(ConnectionErrorId, ex, ex.Message);
      }
    }

    /// <summary>
    /// GetFields obtains the definition of LF fields and the associated templates.
    /// </summary>
    /// <param name="connection">connection to the repository</param>
    private void GetFields(Lfso90Connection connection, out List<FieldProperties> fields, out Dictionary<string, List<FieldProperties>> fieldsByTemplate, out Exception error)
    {
      try
      {
        fields = new List<FieldProperties>();
        fieldsByTemplate = new Dictionary<string, List<FieldProperties>>();

        ILFCollection c = ((ILFDatabase)connection.Database).GetAllTemplateFieldsEx(false);
        foreach (ILFTemplateField templateField in c)
        {
          if (IsDisposed)
            break;

          FieldProperties field = new FieldProperties();
          field.Name = templateField.Name;
          field.Type = Field_TypeToFieldType(templateField.Type);
          field.IsMultiValued = templateField.MultiValued;
          field.Size = templateField.Size;
          field.RegexError = templateField.RegexError;
          field.Regex = templateField.Regex;
          field.IsRequired = templateField.Required;
          field.DefaultValue = templateField.Default;
          // The default value is turned into a string and then passed through TokenMigrator. An
          // InvalidCastException is swallowed, which keeps the default that was already assigned
          // instead of failing the whole field load.
          if (field.DefaultValue != null)
          {
            field.DefaultValue = field.DefaultValue.ToString();
            try
            {
              field.DefaultValue = Obnevio.BatchProcessor.ComponentModel.Design.TokenMigrator.MigrateString((string)field.DefaultValue);
            }
            catch (InvalidCastException) { }

          }

          // List values are copied only for list-type fields. Indexing is 1-based up to
          // templateField.Count, and an empty list leaves ListValues unset.
          if (field.Type == FieldType.SingleLineAlphaNumericWithList && templateField.Count > 0)
          {
            List<string> values = new List<string>();
            for (int i = 1; i <= templateField.Count; i++)
            {
              values.Add(templateField[i]);
            }
            field.ListValues = values;
          }
          fields.Add(field);

          // A field shared by several templates is the same FieldProperties instance in every
          // template's list, so changing it through one template changes it for all of them.
          foreach (ILFTemplate template in templateField.GetAllTemplates())
          {
            string templateName = template.Name;
            if (!fieldsByTemplate.ContainsKey(templateName))
              fieldsByTemplate[templateName] = new List<FieldProperties>();
            fieldsByTemplate[templateName].Add(field);
          }
        }
        error = null;
      }
      catch (Exception ex)
      {
        fields = null;
        fieldsByTemplate = null;
        error = ER.NewException(ConnectionErrorId, ex, ex.Message);
      }
    }

    /// <summary>
    /// Field_TypeToFieldType converts between LFSO and LFCE enums.
    /// </summary>
    private static FieldType Field_TypeToFieldType(Field_Type fieldType)
    {
      switch (fieldType)
      {
        case Field_Type.LINK:
          return FieldType.Link;
        case Field_Type.DATE:
          return FieldType.Date;
        case Field_Type.IMAGE:
          return FieldType.OleObject;
        case Field_Type.LIST:
          return FieldType.SingleLineAlphaNumericWithList;
        case Field_Type.LONG_INTEGER:
          return FieldType.LongInteger;
        case Field_Type.DOUBLE:
          return FieldType.Double;
        case Field_Type.BOOLEAN:
          return FieldType.YesNo;
        case Field_Type.STRING:
          return FieldType.SingleLineAlphaNumeric;
        case Field_Type.TIME:
          return FieldType.Time;
        // NONE throws, and the exception is caught in GetFields, where it becomes the step's error
        // and stops the metadata chain. Any Field_Type not listed here falls back to
        // SingleLineAlphaNumeric.
        case Field_Type.NONE:
          throw ER.NewNotSupportedException();
        default:
          return FieldType.SingleLineAlphaNumeric;
      }
    }
    #endregion // Private BackgroundWorkers

    #region Event Handlers and Logic
    /// <summary>
    /// Changing profiles allows the connection info panel to be visible (hiding the profile summary info).
    /// </summary>
    private void uxChangeProfile_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      this.uxConnectionInfo.LoadFromProfile(currentProfile, !hasLoggedIn);
      IsEditingProfile = true;
    }

    /// <summary>
    /// Clicking refresh reloads the LF metadata of a valid connection.
    /// </summary>
    private void uxRefresh_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      if (IsValid)
        RefreshLFMetadata();
    }

    /// <summary>
    /// Clicking Apply causes a check that the connection can logon, and reloading all the LF metadata.
    /// </summary>
    private void uxApply_Click(object sender, EventArgs e)
    {
      this.uxErrorDetails.Text = string.Empty;
      this.uxErrorDetails.Visible = false;

      this.uxConnectingLabel.Visible = true;
      this.uxConnectingLabel.BringToFront();
      Application.DoEvents();

      if (this.uxConnectionInfo.IsValid)
      {
        connectionError = string.Empty;
        this.IsEditingProfile = false;
        this.IsPromptingForLogin = false;
        // The profile is rebuilt from the login panel's contents rather than changing
        // currentProfile, so Equals can tell whether anything actually changed.
        ConnectionProfile profile = new ConnectionProfile(false);
        this.uxConnectionInfo.SetConnectionProfile(profile);
        // A profile equal to the current one is not reinitialized and raises no events, so
        // metadata is not reloaded and the earlier connection error is cleared without a new check
        // being run.
        if (!profile.Equals(currentProfile))
        {
          InitializeWithProfile(profile, true);
          OnConnectionChanged();
          OnValueChanged();
        }
      }
      else
      {
        this.uxErrorDetails.BackColor = this.BackColor;
        this.uxErrorDetails.Visible = true;
      }
      this.uxConnectingLabel.Visible = false;
    }

    /// <summary>
    /// Clicking cancel changes profile causes the connection info panel to hide, and the current profile summary info to be visible again.
    /// </summary>
    private void uxCancel_Click(object sender, EventArgs e)
    {
      this.uxErrorDetails.Text = string.Empty;
      this.uxErrorDetails.Visible = false;
      this.IsEditingProfile = false;
    }

    /// <summary>
    /// Allow pressing Return for apply and Escape for cancel, as defaults.
    /// </summary>
    private void uxConnectionInfo_ProcessDialogKeyEvent(object sender, HandledEventArgs<Keys> e)
    {
      // Return and Escape are always marked handled, even when no action applies, so the keys do
      // not reach the hosting dialog's default buttons.
      if (e.Value == Keys.Return)
      {
        if (IsEditingProfile || IsPromptingForLogin)
          this.uxApply.PerformClick();
        e.Handled = true;
      }
      else if (e.Value == Keys.Escape)
      {
        if (IsEditingProfile && currentProfile != null)
          this.uxCancel.PerformClick();
        e.Handled = true;
      }
    }

    /// <summary>
    /// This method is called from a background thread, so if called indirectly, it must use invoke.
    /// </summary>
    private void ReportConnectionError(string error)
    {
      if (this.InvokeRequired)
      {
        this.Invoke((Action<string>)((x) => ReportConnectionError(x)), new object[] { error });
      }
      else
      {
        this.connectionError = error;
        this.uxErrorDetails.BackColor = this.BackColor;
        this.uxErrorDetails.Text = error;
        this.uxErrorDetails.Visible = !string.IsNullOrEmpty(error);
        Validate();
        // After any connection error, the edit panel is opened so the user can correct the
        // profile. While an error is set, UpdateControls disables Cancel, so the user cannot
        // return to a failing profile.
        this.uxChangeProfile.PerformClick();
      }
    }
    #endregion // Event Handlers and Logic

    #region ICustomSelectionFocus Members

    public void SetSelectionFocus(bool fromBack)
    {
      this.uxChangeProfile.Focus();
    }
    #endregion

    #region MetadataCache

    /// <summary>
    /// MetadataCache holds the metadata loaded step by step on background threads for one connection.
    /// </summary>
    private class MetadataCache
    {
      private ConnectionInfo connectionInfo;
      private Lfso90Connection connection;

      public MetadataCache(ConnectionInfo connectionInfo)
      {
        ID = Guid.NewGuid();
        this.connectionInfo = connectionInfo;
        // Loading always starts with Rights, and the completed handler moves through the rest in a
        // fixed order.
        WhatToLoadNext = MetadataType.Rights;
      }

      public Guid ID { get; private set; }

      /// <summary>
      /// Connection is created on first use and terminates its session when closed.
      /// </summary>
      public Lfso90Connection Connection
      {
        get
        {
          // The connection is created lazily on the worker thread at the first step and then
          // shared by every later step. TerminateOnClose ends the repository session when it is
          // disposed.
          if (connection == null)
          {
            connection = new Lfso90Connection(connectionInfo);
            connection.TerminateOnClose = true;
          }
          return connection;
        }
      }

      public MetadataType WhatToLoadNext { get; set; }

      public Exception Error { get; set; }

      public List<string> Templates { get; set; }

      public List<TagProperties> Tags { get; set; }

      public List<FieldProperties> Fields { get; set; }

      public Dictionary<string, List<FieldProperties>> FieldsByTemplate { get; set; }

      public bool? CanDelete { get; set; }

      public bool? CanMove { get; set; }
    }
    #endregion
  }
}
