/*
 * Builds a grid model from each branch, in every map of the document, that has task data. The
 * branches are kept in _branches, so model row i always belongs to _branches[i]. Reload rebuilds
 * the list and the model, while FillRows rewrites cell values in place. Cell edits reach
 * Model_GridChanged, which converts the value back into the branch's field. Document redraws reach
 * Document_InvalidateArea, which refills or rebuilds. _updating separates this class's own writes
 * from the user's.
 */
using System;
using System.Collections.Generic;
using MineTro.Data;
using MineTro.Utils;
using PowerGui.Cells;
using PowerGui.Grid;

namespace MineTro.GUI
{
    /// <summary>
    /// The task panel's grid: one row per branch of the document that carries task data (start
    /// or due date, priority, percent complete or resources). Editing a cell sets that field of
    /// the branch through the model; choosing rows reports their branches.
    /// </summary>
    public class TaskPanel : GridView
    {
        private static readonly string[] ColumnNames = { "Task", "Start", "Due", "Priority", "% Complete", "Resources" };
        /// <summary>
        /// Column indices match the positions in ColumnNames; column 0 is the read-only task text.
        /// </summary>
        private const int StartColumn = 1, DueColumn = 2, PriorityColumn = 3, PercentColumn = 4, ResourcesColumn = 5;

        private NMMapsDoc _document;
        /// <summary>
        /// Replaced as a whole by every Reload, so a list returned by Branches earlier keeps
        /// showing the rows as they were then.
        /// </summary>
        private List<NMMapBranch> _branches = new List<NMMapBranch>();
        private SimpleGridModel _model;
        private bool _updating;

        public TaskPanel()
        {
            CellManager[StartColumn] = new TimeCell();
            CellManager[DueColumn] = new TimeCell();
            CellManager[PriorityColumn] = new NumCell();
            CellManager[PercentColumn] = new NumCell();
            Selection.Kind = GridSelectionKind.Row;
            Selection.Mode = GridSelectionMode.Multiple;
            Selection.SelectionChanged += Selection_SelectionChanged;
            // Builds the header row even before a document is set; with no document the model has
            // zero rows.
            Reload();
        }

        public NMMapsDoc Document
        {
            get { return _document; }
            set
            {
                if (_document == value)
                    return;
                if (_document != null)
                    _document.InvalidateArea -= Document_InvalidateArea;
                _document = value;
                if (_document != null)
                    _document.InvalidateArea += Document_InvalidateArea;
                Reload();
            }
        }

        /// <summary>
        /// The branches the rows show, in row order.
        /// </summary>
        public IList<NMMapBranch> Branches
        {
            get { return _branches.AsReadOnly(); }
        }

        public event EventHandler<GenericEventArgs<NMMapBranch[]>> SelectedBranchesChanged;

        private static bool HasTaskData(NMMapBranch branch)
        {
            // The unset values are DateTime.MinValue for dates, 0 for priority and a negative
            // percentage. Any one set field is enough, so a branch at 0 percent complete counts.
            return branch.StartDate != DateTime.MinValue || branch.EndDate != DateTime.MinValue || branch.Priority != 0
                || branch.PercentageComplete >= 0 || branch.ResourcesAllocated.Count > 0;
        }

        private List<NMMapBranch> FindTaskBranches()
        {
            List<NMMapBranch> branches = new List<NMMapBranch>();
            // Row order is map by map, then the order AllBranches yields.
            if (_document != null)
                foreach (NMMap map in _document.Maps)
                    foreach (NMMapBranch branch in map.AllBranches())
                        if (HasTaskData(branch))
                            branches.Add(branch);
            return branches;
        }

        private void Reload()
        {
            // The discarded model's handler is removed so it can no longer write into branches.
            if (_model != null)
                _model.GridChanged -= Model_GridChanged;
            _branches = FindTaskBranches();
            _model = new SimpleGridModel(_branches.Count, ColumnNames.Length);
            for (int col = 0; col < ColumnNames.Length; col++)
                _model[col] = ColumnNames[col];
            // The task text cannot be edited in this grid.
            _model.SetColumEditable(0, false);
            FillRows();
            _model.GridChanged += Model_GridChanged;
            GridModel = _model;
        }

        private void FillRows()
        {
            _updating = true;
            try
            {
                for (int row = 0; row < _branches.Count; row++)
                {
                    NMMapBranch branch = _branches[row];
                    _model[row, 0] = branch.EnclosedTextArea != null ? branch.EnclosedTextArea.Text.String : "";
                    // Unset fields become null cells rather than their stored unset values, so the
                    // grid shows them blank. Example: priority 0 and percentage -1 show blank,
                    // while percentage 0 shows 0. Numbers are stored as decimal.
                    _model[row, StartColumn] = branch.StartDate != DateTime.MinValue ? (object)branch.StartDate : null;
                    _model[row, DueColumn] = branch.EndDate != DateTime.MinValue ? (object)branch.EndDate : null;
                    _model[row, PriorityColumn] = branch.Priority != 0 ? (object)(decimal)branch.Priority : null;
                    _model[row, PercentColumn] = branch.PercentageComplete >= 0 ? (object)(decimal)branch.PercentageComplete : null;
                    // Joined with ", ", which Model_GridChanged splits again on commas. Example:
                    // resources A and B show as "A, B".
                    _model[row, ResourcesColumn] = string.Join(", ", new List<string>(branch.ResourcesAllocated).ToArray());
                }
            }
            finally
            {
                _updating = false;
            }
        }

        /// <summary>
        /// Task data changed elsewhere shows in the rows; a branch that gains or loses its task
        /// data adds or removes a row.
        /// </summary>
        private void Document_InvalidateArea(object sender, GenericRoutedEventArgs<System.Drawing.RectangleF> e)
        {
            // No refresh while a cell is being edited, so the user's typing is kept, and none
            // while this class is writing to a branch.
            if (_updating || IsEditing)
                return;
            List<NMMapBranch> branches = FindTaskBranches();
            // IndexOf gives each branch's position in the new list, which is compared with the old
            // list at the same position. If both hold the same branches in the same order, the
            // rows are only refilled; any difference in count or order rebuilds the model.
            if (branches.Count == _branches.Count && branches.TrueForAll(b => _branches[branches.IndexOf(b)] == b))
                FillRows();
            else
                Reload();
        }

        private void Model_GridChanged(object sender, GridEventArgs e)
        {
            // Only the first row of a change is handled; negative rows or columns and rows past
            // the branch list are ignored.
            if (_updating || e.FirstRow < 0 || e.FirstRow >= _branches.Count || e.Column < 0)
                return;
            NMMapBranch branch = _branches[e.FirstRow];
            object value = _model[e.FirstRow, e.Column];
            // Also stops Document_InvalidateArea, if the branch's setter raises it, from
            // refreshing the grid in the middle of the write.
            _updating = true;
            try
            {
                switch (e.Column)
                {
                    case StartColumn:
                        // A cleared date cell writes DateTime.MinValue, the unset value. If no
                        // field stays set, the next redraw drops the row.
                        branch.StartDate = value is DateTime ? (DateTime)value : DateTime.MinValue;
                        break;
                    case DueColumn:
                        branch.EndDate = value is DateTime ? (DateTime)value : DateTime.MinValue;
                        break;
                    case PriorityColumn:
                        // A cleared cell writes 0; Convert.ToInt32 rounds a decimal to the nearest
                        // even number, so 2.5 becomes 2.
                        branch.Priority = value == null ? 0 : Convert.ToInt32(value);
                        break;
                    case PercentColumn:
                        // A cleared cell writes -1, which falls below the >= 0 test that counts a
                        // percentage as set.
                        branch.PercentageComplete = value == null ? -1f : Convert.ToSingle(value);
                        break;
                    case ResourcesColumn:
                        // The list is replaced entirely and empty pieces are dropped. Example: "A,
                        // ,B" gives A and B, and an empty or null cell clears all resources.
                        branch.ResourcesAllocated.Clear();
                        foreach (string resource in Convert.ToString(value).Split(','))
                            if (resource.Trim().Length > 0)
                                branch.ResourcesAllocated.Add(resource.Trim());
                        break;
                }
            }
            finally
            {
                _updating = false;
            }
        }

        private void Selection_SelectionChanged(object sender, GridSelectionEventArgs e)
        {
            if (SelectedBranchesChanged == null)
                return;
            List<NMMapBranch> branches = new List<NMMapBranch>();
            // Selected row numbers outside the branch list are skipped.
            foreach (int row in Selection.GetSelectedRows())
                if (row >= 0 && row < _branches.Count)
                    branches.Add(_branches[row]);
            SelectedBranchesChanged(this, new GenericEventArgs<NMMapBranch[]>(branches.ToArray()));
        }
    }
}
