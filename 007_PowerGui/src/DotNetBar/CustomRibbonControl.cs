/*
 * Adds a designer verb to a custom ribbon control that creates a new tab bound to a ribbon panel,
 * where the panel's type is picked from the project's RibbonPanel subclasses. Choosing the verb
 * opens a designer transaction, asks the type discovery service for candidate types and shows a
 * chooser. If a type is chosen, the tab and panel are created as designer components and the panel
 * is docked, styled and linked to the tab. The tab is then added to the ribbon strip, with change
 * notifications around each edit, and the transaction is committed or cancelled.
 */
using System;
using System.Collections.Generic;

using DevComponents.DotNetBar;
using System.ComponentModel;
using DevComponents.DotNetBar.Design;
using System.ComponentModel.Design;
using System.Windows.Forms.Design;
using System.Windows.Forms;

namespace PowerGui.DotNetBar {
    /// <summary>
    /// Puts the ribbon in the toolbox and attaches the designer below, which holds all the added
    /// behaviour.
    /// </summary>
    [ToolboxItem(true)]
    [Designer(typeof(CustomRibbonControlDesigner))]
    public class CustomRibbonControl : RibbonControl {
        public CustomRibbonControl()
            : base() { }
    }

    public class CustomRibbonControlDesigner : RibbonControlDesigner {
        public CustomRibbonControlDesigner()
            : base() { }

        /// <summary>
        /// Appends the current call stack to a log file on the user's desktop; each call adds to
        /// the end of the file because the writer opens it in append mode.
        /// </summary>
        public static void WriteStackTrace() {
            var desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            var errlog = System.IO.Path.Combine(desktop, "designerror.log");

            using (var f = new System.IO.StreamWriter(errlog, true)) {
                f.Write(Environment.StackTrace);
            }
        }

        /// <summary>
        /// Adds the custom verb to the collection the base designer returns, so the standard ribbon
        /// verbs stay available beside it.
        /// </summary>
        public override DesignerVerbCollection Verbs {
            get {
                DesignerVerbCollection verbs = base.Verbs;
                DesignerVerb verb = new DesignerVerb("Create Custom Tab", new EventHandler(CreateCustomTab));
                verbs.Add(verb);
                return verbs;
            }
        }

        /// <summary>
        /// Builds one tab plus one panel of the given type. It must run inside the caller's
        /// transaction so the whole creation undoes as a single step. It returns silently without a
        /// designer host.
        /// </summary>
        private void CreatePanel(Type pType) {
            this.m_CreatingItem = true;

            try {
                IDesignerHost host = this.GetService(typeof(IDesignerHost)) as IDesignerHost;
                if (host == null)
                    return;

                IComponentChangeService cs = this.GetService(typeof(IComponentChangeService)) as IComponentChangeService;
                RibbonControl Ribbon = this.Control as RibbonControl;

                // Paired with OnSubItemsChanged at the end, so the base designer sees one
                // bracketed change to the ribbon's items.
                this.OnSubItemsChanging();

                RibbonTabItem tab = host.CreateComponent(typeof(RibbonTabItem)) as RibbonTabItem;
                // Properties are set through their descriptors rather than directly, so the
                // designer records and serializes each change.
                TypeDescriptor.GetProperties(tab)["Text"].SetValue(tab, tab.Name);
                RibbonPanel panel = host.CreateComponent(pType) as RibbonPanel;
                TypeDescriptor.GetProperties(panel)["Dock"].SetValue(panel, DockStyle.Fill);
                TypeDescriptor.GetProperties(panel)["ColorSchemeStyle"].SetValue(panel, Ribbon.Style);
                Ribbon.SetRibbonPanelStyle(panel);

                // Changing and changed notifications around the Controls edit let the designer
                // persist the new panel as a child of the ribbon.
                cs.OnComponentChanging(this.Control, TypeDescriptor.GetProperties(typeof(Control))["Controls"]);
                this.Control.Controls.Add(panel);

                // This is required for RibbonPanels so the layout is correct
                panel.SendToBack();

                cs.OnComponentChanged(this.Control, TypeDescriptor.GetProperties(typeof(Control))["Controls"], null, null);

                TypeDescriptor.GetProperties(tab)["Panel"].SetValue(tab, panel);

                // The tab becomes a sub-item of the strip container, again bracketed by
                // notifications on SubItems.
                GenericItemContainer strip = Ribbon.RibbonStrip.StripContainerItem;
                cs.OnComponentChanging(strip, TypeDescriptor.GetProperties(typeof(BaseItem))["SubItems"]);
                strip.SubItems.Add(tab);
                cs.OnComponentChanged(strip, TypeDescriptor.GetProperties(typeof(BaseItem))["SubItems"], null, null);

                // Check for first item and if found select it
                if (strip.SubItems.Count == 1) {
                    TypeDescriptor.GetProperties(tab)["Checked"].SetValue(tab, true);
                }

                this.RecalcLayout();
                this.OnSubItemsChanged();
            } finally {
                // Resetting the flag in finally means an exception during creation still leaves
                // the designer out of its creating state.
                this.m_CreatingItem = false;
            }
        }

        protected virtual void CreateCustomTab(object sender, EventArgs e) {
            this.CreateCustomTab();
        }

        /// <summary>
        /// Runs the verb: it opens a transaction, asks for a panel type and creates the tab.
        /// Nothing happens when no designer host is available.
        /// </summary>
        private void CreateCustomTab() {
            IDesignerHost host = this.GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host != null) {
                DesignerTransaction transaction = host.CreateTransaction("Create Custom Tab");
                IComponentChangeService cs = this.GetService(typeof(IComponentChangeService)) as IComponentChangeService;
                RibbonControl Ribbon = this.Control as RibbonControl;

                Type panelType = GetPossibleType();
                // With no type chosen the transaction opened above is cancelled, so it does not
                // stay open.
                if (panelType == null) {
                    transaction.Cancel();
                    return;
                }

                // A failure cancels the transaction and rethrows. Finally commits only when it was
                // not cancelled, so success commits and failure rolls back.
                try {
                    CreatePanel(panelType);
                } catch {
                    transaction.Cancel();
                    throw;
                } finally {
                    if (!transaction.Canceled) {
                        transaction.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Collects RibbonPanel-derived types from the type discovery service (true excludes global
        /// types) and lets the user pick one. It returns null when the service is missing.
        /// </summary>
        private Type GetPossibleType() {
            ITypeDiscoveryService typeService = this.GetService(typeof(ITypeDiscoveryService)) as ITypeDiscoveryService;
            if (typeService == null)
                return null;

            List<Type> ptypes = new List<Type>();
            foreach (Type t in typeService.GetTypes(typeof(RibbonPanel), true))
                ptypes.Add(t);
            // With no candidates the message is shown but the chooser still opens, with an empty
            // array, and its result is returned as is.
            if (ptypes.Count == 0)
                MessageBoxEx.Show("No RibbonPanel subclass found.");

            using (CustomRibbonChooser ribc = new CustomRibbonChooser()) {
                return ribc.SelectType(ptypes.ToArray());
            }
        }
    }
}
