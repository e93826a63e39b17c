using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Obnevio.BatchProcessor.ComponentModel;

namespace Obnevio.BatchProcessor.UI
{
    /// <summary>
    /// Edits a FolderProperties in a property grid: browses the repository of the document class
    /// being edited and takes the chosen path as the folder's name.
    /// </summary>
    public class EntryPropertiesUITypeEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            FolderProperties folder = value as FolderProperties;
            IObnevioDocumentClass documentClass = context == null ? null : context.Instance as IObnevioDocumentClass;
            if (documentClass == null && provider != null)
                documentClass = provider.GetService(typeof(IObnevioDocumentClass)) as IObnevioDocumentClass;
            if (folder == null || documentClass == null || documentClass.ConnectionFactory == null)
                return value;

            IUIService uiService = provider == null ? null : provider.GetService(typeof(IUIService)) as IUIService;
            IWin32Window owner = uiService == null ? null : uiService.GetDialogOwnerWindow();
            string path;
            using (IRepositoryInfoProvider repository = documentClass.ConnectionFactory.CreateRepositoryInformationProvider(documentClass.ConnectionInfo))
            {
                path = repository.BrowseForFolder(owner);
            }
            // An empty path means the browse was cancelled.
            if (!string.IsNullOrEmpty(path))
                folder.Name = path;
            return folder;
        }
    }
}
