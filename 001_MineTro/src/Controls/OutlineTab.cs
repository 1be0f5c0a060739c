using System;
using System.Windows;
using System.Windows.Input;
using MineTro.Data;
using MineTro.Resources;

namespace MineTro.Controls
{
    /// <summary>
    /// OutlineTab container WPF User Control which hosts the 
    /// MineTro.GUI.WpfOutlineView control.
    /// </summary>
    public partial class OutlineTab
    {
        /// <summary>
        /// Identifies the MineTro <see cref="NMMapsDoc"/> Document dependency property.
        /// </summary>
        public static readonly DependencyProperty DocumentProperty =
            DependencyProperty.Register("Document", typeof(NMMapsDoc), typeof(OutlineTab));
        
        /// <summary>
        /// Identifies the MineTro <see cref="NMMap"/> SelectedMap dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectedMapProperty =
            DependencyProperty.Register("SelectedMap", typeof(NMMap), typeof(OutlineTab));

        /// <summary>
        /// Identifies the IsReadOnly dependency property.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(Boolean), typeof(OutlineTab), new UIPropertyMetadata(false));

        /// <summary>
        /// Initializes a new instance of the <see cref="OutlineTab"/> class.
        /// </summary>
        public OutlineTab()
        {
            // Loads the XAML and assigns the view field that View reads.
            InitializeComponent();
        }

        
        // CLR WRAPPERS ///

        public NMMapsDoc Document
        {
            get
            {
                // No default metadata is registered, so this returns null until a document is set.
                return (NMMapsDoc) GetValue(DocumentProperty);
            }
            set
            {
                // WPF bindings and XAML set the value through SetValue directly and skip this
                // setter, so extra logic here would not run for them.
                SetValue(DocumentProperty, value);
            }
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
        }

        public NMMap SelectedMap
        {
            get
            {
                return (NMMap)GetValue(SelectedMapProperty);
            }
            set
            {
                SetValue(SelectedMapProperty, value);
            }
        }

        /// <summary>
        /// Forwards to the hosted WpfOutlineView. The view field comes from x:Name="view" and is
        /// assigned by InitializeComponent in the constructor.
        /// </summary>
        public GUI.OutlineView View
        {
            get
            {
                return view.View;
            }
        }

        public Boolean IsReadOnly 
        { 
            get
            {
                // The unboxing cast never meets null because the registration gives false as the
                // default.
                return (bool)GetValue(IsReadOnlyProperty); 
            }
            set
            { 
                SetValue(IsReadOnlyProperty, value); 
            } 
        }
    }
}
