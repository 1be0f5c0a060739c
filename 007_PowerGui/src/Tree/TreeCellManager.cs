/*
 * Maps node types to TreeCell objects and falls back to a default cell for null nodes, null types
 * and types with no entry. The dictionary is created on the first non-null assignment and dropped
 * once its last entry goes. CellChanged fires on every non-null assignment, on each removal of an
 * existing entry, and when a different default is set.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel.Design;

namespace PowerGui.Tree
{
    public class TreeCellManager
    {
        Dictionary<string, TreeCell> cellType;
        /// <summary>
        /// A TextBox-based cell is used until DefaultValue is set.
        /// </summary>
        TreeCell defaultV = new DefaultTreeCell<System.Windows.Forms.TextBox>();

        public TreeCellManager()
        {
        }

        public virtual TreeCell this[ TreeNode node ] {
            get {
                if (node == null) {
                    return DefaultValue;
                }
                return this[node.NodeType];
            }
        }

        public virtual TreeCell this[ string nodeType ] {
            get {
                if (nodeType == null || cellType == null) {
                    return DefaultValue;
                }
                if (cellType.ContainsKey( nodeType )) {
                    return cellType[nodeType];
                }
                return DefaultValue;
            }
            // Assigning null removes the entry, and removing a type that has no entry raises no
            // event.
            set {
                if (nodeType == null) {
                    throw new ArgumentNullException( "nodeType" );
                }
                if (value == null && cellType == null) {
                    return;
                }
                if (cellType == null) {
                    cellType = new Dictionary<string, TreeCell>();
                }
                if (value == null) {
                    if (cellType.ContainsKey( nodeType )) {
                        cellType.Remove( nodeType );
                        if (cellType.Count == 0) {
                            cellType = null;
                        }
                        OnCellChanged();
                    }
                } else {
                    cellType[ nodeType ] = value;
                    OnCellChanged();
                }
            }
        }

        public virtual TreeCell DefaultValue {
            get { return defaultV; }
            // A null value is replaced by a new TreeCell, so the getter never returns null.
            // Objects are compared by reference.
            set {
                if (value == null) {
                    value = new TreeCell();
                }
                if ( (object) defaultV != (object) value) {
                    defaultV = value;
                    OnCellChanged();
                }
            }
        }

       


        protected virtual void OnCellChanged()
        {
            if (CellChanged != null) {
                CellChanged( this, EventArgs.Empty );
            }
        }

        public event EventHandler CellChanged;
    }
}
