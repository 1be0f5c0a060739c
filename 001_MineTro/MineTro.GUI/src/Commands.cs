/*
 * Declares the application's routed UI commands as 28 static read-only properties. Each command is
 * created once, when the class is first used, and every read returns that same instance. A command
 * carries no handler of its own: WPF routes its Execute and CanExecute up the element tree to
 * whatever CommandBinding a window registers for that instance. Menu items, key gestures and
 * bindings must therefore all use these properties, because a newly built command with the same
 * name would not match any binding.
 */
using System.Windows.Input;

namespace MineTro.GUI
{
    /// <summary>
    /// The application's own commands. Each is a static property, since DocumentWindow collects them
    /// by reflection over the public properties of this class.
    /// </summary>
    public static class Commands
    {
        /// <summary>
        /// The arguments are the display text for menus, the command's Name and the owner type. In
        /// every entry the Name repeats the property name exactly, so a command can be matched back
        /// to its property by name.
        /// </summary>
        public static RoutedUICommand About { get; } = new RoutedUICommand("About", "About", typeof(Commands));
        public static RoutedUICommand ActivateAdornmentsLibrary { get; } = new RoutedUICommand("Adornments", "ActivateAdornmentsLibrary", typeof(Commands));
        public static RoutedUICommand ActivateGraphicsLibrary { get; } = new RoutedUICommand("Graphics Library", "ActivateGraphicsLibrary", typeof(Commands));
        public static RoutedUICommand AddSuggestion { get; } = new RoutedUICommand("Add Suggestion", "AddSuggestion", typeof(Commands));
        public static RoutedUICommand ApplyStyle { get; } = new RoutedUICommand("Apply Style", "ApplyStyle", typeof(Commands));
        public static RoutedUICommand BrowseStyles { get; } = new RoutedUICommand("Browse Styles", "BrowseStyles", typeof(Commands));
        public static RoutedUICommand ChangeViewMode { get; } = new RoutedUICommand("Change View Mode", "ChangeViewMode", typeof(Commands));
        public static RoutedUICommand CheckForUpdate { get; } = new RoutedUICommand("Check for Update", "CheckForUpdate", typeof(Commands));
        /// <summary>
        /// Display text can be shorter than the property name, such as "Notes" for EditBranchNotes
        /// or "Language" for SetUILanguage. Code that needs to identify a command should use its
        /// Name or the instance, not Text.
        /// </summary>
        public static RoutedUICommand EditBranchNotes { get; } = new RoutedUICommand("Notes", "EditBranchNotes", typeof(Commands));
        public static RoutedUICommand EditMapStyle { get; } = new RoutedUICommand("Edit Map Style", "EditMapStyle", typeof(Commands));
        public static RoutedUICommand EditScreenScript { get; } = new RoutedUICommand("Screenwriting", "EditScreenScript", typeof(Commands));
        public static RoutedUICommand EditShapeStyle { get; } = new RoutedUICommand("Edit Shape Style", "EditShapeStyle", typeof(Commands));
        public static RoutedUICommand ExitApp { get; } = new RoutedUICommand("Exit", "ExitApp", typeof(Commands));
        public static RoutedUICommand FocusTarget { get; } = new RoutedUICommand("Focus Target", "FocusTarget", typeof(Commands));
        public static RoutedUICommand FontSize { get; } = new RoutedUICommand("Font Size", "FontSize", typeof(Commands));
        public static RoutedUICommand FormatBackground { get; } = new RoutedUICommand("Format Background", "FormatBackground", typeof(Commands));
        public static RoutedUICommand FormatShape { get; } = new RoutedUICommand("Format Shape", "FormatShape", typeof(Commands));
        public static RoutedUICommand NavigateTo { get; } = new RoutedUICommand("Navigate To", "NavigateTo", typeof(Commands));
        public static RoutedUICommand Navigator { get; } = new RoutedUICommand("Navigator", "Navigator", typeof(Commands));
        public static RoutedUICommand NewMap { get; } = new RoutedUICommand("New Map", "NewMap", typeof(Commands));
        public static RoutedUICommand NewMapFromBranch { get; } = new RoutedUICommand("New Map from Branch", "NewMapFromBranch", typeof(Commands));
        public static RoutedUICommand ResetBackgroundImageSize { get; } = new RoutedUICommand("Reset Image Size", "ResetBackgroundImageSize", typeof(Commands));
        public static RoutedUICommand SetBackgroundImageSize { get; } = new RoutedUICommand("Set Image Size", "SetBackgroundImageSize", typeof(Commands));
        public static RoutedUICommand SetUILanguage { get; } = new RoutedUICommand("Language", "SetUILanguage", typeof(Commands));
        public static RoutedUICommand SetupOutlineNumbering { get; } = new RoutedUICommand("Outline Numbering", "SetupOutlineNumbering", typeof(Commands));
        public static RoutedUICommand Website { get; } = new RoutedUICommand("Website", "Website", typeof(Commands));
        /// <summary>
        /// Zoom and ZoomPopup are separate instances, so a window binds each one to its own
        /// handler. In a menu, only the trailing ellipsis in the text tells them apart.
        /// </summary>
        public static RoutedUICommand Zoom { get; } = new RoutedUICommand("Zoom", "Zoom", typeof(Commands));
        public static RoutedUICommand ZoomPopup { get; } = new RoutedUICommand("Zoom...", "ZoomPopup", typeof(Commands));
    }
}
