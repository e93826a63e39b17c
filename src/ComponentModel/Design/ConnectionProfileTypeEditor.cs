using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Obnevio.BatchProcessor.UI;

namespace Obnevio.BatchProcessor.ComponentModel.Design
{
    /// <summary>
    /// Edits a ConnectionProfile in a property grid with the connection profile dialog.
    /// </summary>
    public class ConnectionProfileTypeEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            IWindowsFormsEditorService service = provider == null ? null : provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
            // Without a manager the dialog does not check the name against stored profiles.
            using (ConnectionProfileEditor dialog = new ConnectionProfileEditor(null, false))
            {
                dialog.Profile = value as ConnectionProfile;
                DialogResult result = service == null ? dialog.ShowDialog() : service.ShowDialog(dialog);
                return result == DialogResult.OK ? dialog.Profile : value;
            }
        }
    }
}
