// Stand-in for the vendor's Obnevio.Project library: error reporting and the process-wide data-store
// registry (BaseProject), and help routing (LfHelpProvider). Errors and help keywords go to standard
// error; no dialog and no help viewer is opened.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Obnevio.ComponentModel;

namespace Obnevio.Project
{
    public static class BaseProject
    {
        private static readonly Dictionary<string, IDataStore> dataStores = new Dictionary<string, IDataStore>();

        public static void ShowErrorMessage(Exception ex)
        {
            ShowErrorMessage(ex, false);
        }

        /// <summary>
        /// Reports the error with its inner exceptions; logOnly marks a report the user need not act on.
        /// </summary>
        public static void ShowErrorMessage(Exception ex, bool logOnly)
        {
            if (ex == null)
                return;
            string prefix = logOnly ? "Warning: " : "Error: ";
            for (Exception current = ex; current != null; current = current.InnerException)
            {
                Console.Error.WriteLine(prefix + current.Message);
                prefix = "  Caused by: ";
            }
        }

        public static void ShowErrorMessage(string message)
        {
            Console.Error.WriteLine("Error: " + message);
        }

        public static bool HasDataStore(string id)
        {
            lock (dataStores)
            {
                return dataStores.ContainsKey(id);
            }
        }

        /// <summary>
        /// Registers the store under its Id, replacing any store registered before under that Id.
        /// </summary>
        public static void SetDataStore(IDataStore store)
        {
            if (store == null)
                throw new ArgumentNullException("store");
            lock (dataStores)
            {
                dataStores[store.Id] = store;
            }
        }

        /// <summary>
        /// Returns null when no store has that Id.
        /// </summary>
        public static IDataStore GetDataStore(string id)
        {
            IDataStore store;
            TryGetDataStore(id, out store);
            return store;
        }

        public static bool TryGetDataStore(string id, out IDataStore store)
        {
            lock (dataStores)
            {
                return dataStores.TryGetValue(id, out store);
            }
        }

        /// <summary>
        /// Drops every entry of the store with that Id; the store stays registered.
        /// </summary>
        public static void ResetDataStore(string id)
        {
            IDataStore store;
            if (TryGetDataStore(id, out store))
                store.Clear();
        }
    }

    /// <summary>
    /// Names the help topic of a control or form.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class HelpTopicAttribute : Attribute
    {
        private string keyword;

        public string Keyword
        {
            get { return this.keyword; }
            set { this.keyword = value; }
        }
    }

    public interface IHelpTopicID
    {
        string HelpTopicID { get; }
    }

    /// <summary>
    /// Keeps the controls that offer help and answers F1 on them with ShowHelp.
    /// </summary>
    public static class LfHelpProvider
    {
        private static readonly Dictionary<Control, int> controls = new Dictionary<Control, int>();

        public static void RegisterControl(Control control)
        {
            RegisterControl(control, 0);
        }

        public static void RegisterControl(Control control, int helpContextId)
        {
            if (control == null)
                throw new ArgumentNullException("control");
            lock (controls)
            {
                if (!controls.ContainsKey(control))
                {
                    control.HelpRequested += OnHelpRequested;
                    control.Disposed += OnDisposed;
                }
                controls[control] = helpContextId;
            }
        }

        public static void UnregisterControl(Control control)
        {
            if (control == null)
                return;
            lock (controls)
            {
                if (controls.Remove(control))
                {
                    control.HelpRequested -= OnHelpRequested;
                    control.Disposed -= OnDisposed;
                }
            }
        }

        /// <summary>
        /// Writes the control's help keyword to standard error.
        /// </summary>
        public static void ShowHelp(Control control)
        {
            string keyword = GetKeyword(control);
            if (keyword != null)
                Console.Error.WriteLine("Help: " + keyword);
        }

        /// <summary>
        /// The keyword comes from IHelpTopicID, else HelpTopicAttribute, else the registered help
        /// context id; the nearest registered parent answers for an unregistered child.
        /// </summary>
        private static string GetKeyword(Control control)
        {
            for (Control current = control; current != null; current = current.Parent)
            {
                IHelpTopicID topic = current as IHelpTopicID;
                if (topic != null && !String.IsNullOrEmpty(topic.HelpTopicID))
                    return topic.HelpTopicID;
                object[] attributes = current.GetType().GetCustomAttributes(typeof(HelpTopicAttribute), true);
                if (attributes.Length > 0 && !String.IsNullOrEmpty(((HelpTopicAttribute)attributes[0]).Keyword))
                    return ((HelpTopicAttribute)attributes[0]).Keyword;
                int contextId;
                bool registered;
                lock (controls)
                {
                    registered = controls.TryGetValue(current, out contextId);
                }
                if (registered && contextId != 0)
                    return contextId.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            return null;
        }

        private static void OnHelpRequested(object sender, HelpEventArgs e)
        {
            ShowHelp((Control)sender);
            e.Handled = true;
        }

        private static void OnDisposed(object sender, EventArgs e)
        {
            UnregisterControl((Control)sender);
        }
    }

    public class ChangedEventArgs<T> : EventArgs
    {
        private readonly T newValue;

        public ChangedEventArgs(T oldValue, T newValue)
        {
            this.newValue = newValue;
        }

        public T NewValue
        {
            get { return this.newValue; }
        }
    }
}
