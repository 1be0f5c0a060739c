/*
 * Routes WPF commands for map content to a target found from where the command was raised. ViewOf
 * climbs from the original source to the enclosing WpfNovaView. Inside a view, text commands go to
 * the in-place editor while editing, else to the selected branches. With no selection, they go to
 * every branch of the view's map. Outside a view, they go to the maps chosen in the overview, and
 * Document supplies undo. The CanExecute handlers also hand CommandTool the current font or image
 * size and the undo source for the toolbar.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using EditingCommands = System.Windows.Documents.EditingCommands;
using System.Windows.Media;
using MineTro.Data;
using Style = MineTro.Data.Styles.Style;
using MineTro.Wpf;
using PowerGui.Text;

namespace MineTro.GUI
{
    /// <summary>
    /// The commands that act on the content of the selected maps, bound on the element holding
    /// their views: the edit commands go to the map view the command comes from; font size, bold,
    /// italic, underline, background image size and styles change the selected branches, or else
    /// the selected maps, and report the current value back through CommandTool.
    /// </summary>
    public class NMMapsDocUI
    {
        /// <summary>
        /// Starts as an empty array, and the setter turns null into one, so the handlers loop
        /// without null checks.
        /// </summary>
        IList<NMMap> selectedMaps = new NMMap[0];

        public NMMapsDoc Document { get; set; }

        /// <summary>The maps chosen in the overview; never null.</summary>
        public IList<NMMap> SelectedMaps
        {
            get { return selectedMaps; }
            set { selectedMaps = value ?? new NMMap[0]; }
        }

        public void SetupCommandBinding(UIElement element)
        {
            CommandBindingCollection b = element.CommandBindings;
            // Undo and redo use the view's own history when raised in a view, else the document's
            // undo manager.
            b.Add(new CommandBinding(ApplicationCommands.Undo, (s, e) => Undo(e, false), (s, e) => CanUndo(e, false)));
            b.Add(new CommandBinding(ApplicationCommands.Redo, (s, e) => Undo(e, true), (s, e) => CanUndo(e, true)));
            // Cut is enabled only when the view allows both delete and copy.
            b.Add(new CommandBinding(ApplicationCommands.Cut, (s, e) => ViewOf(e).Cut(), (s, e) => Can(e, v => v.CanDelete && v.CanCopy)));
            b.Add(new CommandBinding(ApplicationCommands.Copy, (s, e) => ViewOf(e).Copy(), (s, e) => Can(e, v => v.CanCopy)));
            b.Add(new CommandBinding(ApplicationCommands.Paste, (s, e) => ViewOf(e).Paste(), (s, e) => Can(e, v => v.CanPaste)));
            b.Add(new CommandBinding(ApplicationCommands.Delete, (s, e) => ViewOf(e).Delete(), (s, e) => Can(e, v => v.CanDelete)));
            b.Add(new CommandBinding(ApplicationCommands.SelectAll, (s, e) => ViewOf(e).SelectAll(), (s, e) => Can(e, v => v.Map != null)));
            b.Add(new CommandBinding(Commands.FontSize, FontSize_Executed, FontSize_CanExecute));
            b.Add(new CommandBinding(EditingCommands.ToggleBold, (s, e) => ToggleTextStyle(e, StyleFlag.Bold), TextStyle_CanExecute));
            b.Add(new CommandBinding(EditingCommands.ToggleItalic, (s, e) => ToggleTextStyle(e, StyleFlag.Italic), TextStyle_CanExecute));
            b.Add(new CommandBinding(EditingCommands.ToggleUnderline, (s, e) => ToggleTextStyle(e, StyleFlag.Underline), TextStyle_CanExecute));
            b.Add(new CommandBinding(EditingCommands.IncreaseFontSize, (s, e) => StepFontSize(e, 1), TextStyle_CanExecute));
            b.Add(new CommandBinding(EditingCommands.DecreaseFontSize, (s, e) => StepFontSize(e, -1), TextStyle_CanExecute));
            b.Add(new CommandBinding(Commands.SetBackgroundImageSize, SetBackgroundImageSize_Executed, BackgroundImage_CanExecute));
            b.Add(new CommandBinding(Commands.ResetBackgroundImageSize, ResetBackgroundImageSize_Executed, BackgroundImage_CanExecute));
            b.Add(new CommandBinding(Commands.ApplyStyle, ApplyStyle_Executed, ApplyStyle_CanExecute));
        }

        #region Targets

        /// <summary>The map view the command was raised in, if any.</summary>
        static NovaView ViewOf(RoutedEventArgs e)
        {
            // Climbs the visual tree, or the logical tree where the node isn't a Visual or has no
            // visual parent. It stops at a WpfNovaView or at the top.
            DependencyObject d = e.OriginalSource as DependencyObject;
            while (d != null && !(d is WpfNovaView))
                d = (d is Visual ? VisualTreeHelper.GetParent(d) : null) ?? LogicalTreeHelper.GetParent(d);
            return d == null ? null : ((WpfNovaView)d).View;
        }

        static void Can(CanExecuteRoutedEventArgs e, Predicate<NovaView> can)
        {
            NovaView view = ViewOf(e);
            e.CanExecute = view != null && can(view);
        }

        /// <summary>The maps the command changes: the view's map, or the maps chosen in the overview.</summary>
        IList<NMMap> Maps(RoutedEventArgs e)
        {
            NovaView view = ViewOf(e);
            // A view without a map yields no maps rather than falling back to the overview's
            // selection.
            if (view != null) return view.Map == null ? new NMMap[0] : new[] { view.Map };
            return SelectedMaps;
        }

        /// <summary>The branches the command changes: those selected in the view, else every branch of the maps.</summary>
        List<NMMapBranch> Branches(RoutedEventArgs e)
        {
            NovaView view = ViewOf(e);
            // The view's selected branches come first. Only when there are none, or there is no
            // view, do all branches of the target maps stand in, skipping maps without a root.
            List<NMMapBranch> result = new List<NMMapBranch>(view != null ? view.MapUI.SelectedBranches : new NMMapBranch[0]);
            if (result.Count == 0)
                foreach (NMMap map in Maps(e))
                    if (map.Root != null) result.AddRange(map.AllBranches());
            return result;
        }

        #endregion

        #region Undo and redo

        void Undo(ExecutedRoutedEventArgs e, bool redo)
        {
            NovaView view = ViewOf(e);
            // Without a view and without a Document, the command does nothing.
            if (view != null)
            {
                if (redo) view.Redo(); else view.Undo();
            }
            else if (Document != null)
            {
                if (redo) Document.UndoManager.Redo(); else Document.UndoManager.Undo();
            }
        }

        void CanUndo(CanExecuteRoutedEventArgs e, bool redo)
        {
            NovaView view = ViewOf(e);
            if (view != null) e.CanExecute = redo ? view.CanRedo : view.CanUndo;
            else e.CanExecute = Document != null && (redo ? Document.UndoManager.CanRedo : Document.UndoManager.CanUndo);
            // The undo source is the document even when the view's history gave the answer.
            CommandTool.SetUndoSource(e, Document);
        }

        #endregion

        #region Font size

        void FontSize_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The parameter may be a float, a double or a string parsed in the current culture.
            // Anything else, or a size of zero or less, does nothing. For example, "12,5" reads as
            // 12.5 only where a comma is the decimal separator.
            object p = CommandTool.GetParameter(e);
            float size;
            if (p is float) size = (float)p;
            else if (p is double) size = (float)(double)p;
            else if (!(p is string) || !float.TryParse((string)p, NumberStyles.Float, CultureInfo.CurrentCulture, out size)) return;
            if (size <= 0) return;
            NovaView view = ViewOf(e);
            // While editing, the size goes to the editor instead of to whole branches.
            if (view != null && view.IsEditing)
            {
                view.Editor.EmSize = size;
                return;
            }
            // Otherwise every run of the target branches gets this size, in one undo group.
            BranchTextStyle.Change(Branches(e), style => style.Add(new TextStyle { EmSize = size }.ToHashtable(StyleFlag.EmSize)));
        }

        void FontSize_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            NovaView view = ViewOf(e);
            List<NMMapBranch> branches = Branches(e);
            e.CanExecute = branches.Count > 0;
            // The value shown is the editor's size while editing, else the size of the font
            // GetHeighestFont returns for the first target branch.
            if (view != null && view.IsEditing) CommandTool.SetValue(e, view.Editor.EmSize);
            else if (branches.Count > 0)
            {
                Font font = branches[0].EnclosedTextArea.Text.GetHeighestFont();
                if (font != null) CommandTool.SetValue(e, font.SizeInPoints);
            }
            CommandTool.SetUndoSource(e, Document);
        }

        #endregion

        #region Bold, italic, underline and font size steps

        void TextStyle_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Shared by bold, italic, underline and the size steps. Each is enabled whenever there
            // is at least one target branch.
            e.CanExecute = Branches(e).Count > 0;
            CommandTool.SetUndoSource(e, Document);
        }

        /// <summary>In the text being edited the selection toggles as the editor's own keys do.</summary>
        void ToggleTextStyle(ExecutedRoutedEventArgs e, StyleFlag flag)
        {
            NovaView view = ViewOf(e);
            if (view != null && view.IsEditing)
            {
                TextView editor = view.Editor;
                // Underline flips between 0 and 1, so any nonzero value turns it off.
                if (flag == StyleFlag.Bold) editor.Bold = !editor.Bold;
                else if (flag == StyleFlag.Italic) editor.Italic = !editor.Italic;
                else editor.Underline = (byte)(editor.Underline == 0 ? 1 : 0);
                return;
            }
            // Outside editing, the new state follows the first target branch's first character and
            // goes on every target branch.
            BranchTextStyle.Toggle(Branches(e), flag);
        }

        void StepFontSize(ExecutedRoutedEventArgs e, int step)
        {
            NovaView view = ViewOf(e);
            if (view != null && view.IsEditing)
            {
                // While editing, only the editor's selection grows or shrinks, by the editor's own
                // step.
                if (step > 0) view.Editor.SelectionBigger(); else view.Editor.SelectionSmaller();
                return;
            }
            BranchTextStyle.StepFontSize(Branches(e), step);
        }

        #endregion

        #region Background image size

        void SetBackgroundImageSize_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            object p = CommandTool.GetParameter(e);
            // Only a SizeF parameter is accepted. It is written straight into each target map's
            // background settings.
            if (!(p is SizeF)) return;
            foreach (NMMap map in Maps(e))
                map.BackgroundSettings.Value.ImageSize = (SizeF)p;
        }

        void ResetBackgroundImageSize_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // An empty size makes the image draw at its own pixel size again.
            foreach (NMMap map in Maps(e))
                map.BackgroundSettings.Value.ImageSize = SizeF.Empty;
        }

        /// <summary>Enabled for maps with a background image; the value is the size it is drawn at.</summary>
        void BackgroundImage_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled as soon as one target map has an image. The first such map alone supplies
            // the value, the slider range and the undo source.
            e.CanExecute = false;
            foreach (NMMap map in Maps(e))
            {
                NMBackgroundSettings settings = map.BackgroundSettings.Value;
                Image image = settings.Image;
                if (image == null) continue;
                e.CanExecute = true;
                // For example, a 2000 by 1500 canvas with a 400 by 300 image gives a slider range
                // of 1 to 2000.
                SizeF size = settings.ImageSize.IsEmpty ? (SizeF)image.Size : settings.ImageSize;
                CommandTool.SetValue(e, size);
                // The sliders reach the larger of the map's canvas and the image's current size.
                CommandTool.SetMinMax(e, 1, Math.Max(Math.Max(map.CanvasSize.Width, map.CanvasSize.Height), Math.Max(size.Width, size.Height)));
                CommandTool.SetUndoSource(e, map);
                break;
            }
        }

        #endregion

        #region Styles

        /// <summary>The style goes on the selected branches, or on the maps when none is selected.</summary>
        List<object> StyleTargets(RoutedEventArgs e)
        {
            NovaView view = ViewOf(e);
            List<object> targets = new List<object>();
            // Selected branches take the style first. With none selected, or outside a view, the
            // target maps take it.
            if (view != null) targets.AddRange(view.MapUI.SelectedBranches);
            if (targets.Count == 0) targets.AddRange(Maps(e));
            return targets;
        }

        void ApplyStyle_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Style style = CommandTool.GetParameter(e) as Style;
            List<object> targets = StyleTargets(e);
            if (style == null || targets.Count == 0) return;
            // Applied inside one undo group on the document, so the change to every target undoes
            // in one step.
            using (MineTro.Utils.UndoManager.BeginGroup(Document))
                style.ApplyStyle(targets);
        }

        void ApplyStyle_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            Style style = CommandTool.GetParameter(e) as Style;
            // The style decides whether it fits, given the same targets that Executed would use.
            e.CanExecute = style != null && style.CanApply(StyleTargets(e));
        }

        #endregion
    }
}
