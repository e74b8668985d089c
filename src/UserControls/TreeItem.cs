/*
 * A tree node built in code: each item owns a vertical panel holding a row (caption border plus
 * toggler) and an indented child panel that holds its children's own panels. Children are kept in
 * a list and are also linked through Parent, PreviousSibling and NextSibling. SetContainer and
 * SetStyle pass the owning Tree and eight styles down recursively, and AddChild applies the
 * parent's current values to each new child. Clicking a caption selects the item and reports to
 * the Tree through its TreeItem_ methods, while clicking the toggler shows or hides the child
 * panel.
 */
using System.Collections.Generic;

using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;


namespace NorsaVia.UserControls
{
    public class TreeItem
    {
        /// <summary>
        /// Set through SetContainer or AddChild; every caption click calls into it, so it must be
        /// set before the user can click.
        /// </summary>
        private Tree Container ;
        /// <summary>
        /// Insertion order; TotalChildren mirrors its count and decides between the with-child and
        /// without-child caption styles.
        /// </summary>
        private List<TreeItem> Children = new List<TreeItem>() ;


        /// <summary>
        /// Root panel of this item; internal so a parent can add it to, or remove it from, its own
        /// child panel.
        /// </summary>
        internal StackPanel SPSelfContainer ;
        private StackPanel SPTogglerCaptionContainer ;
        private Border BToggler ;
        private TextBlock TBTogglerLabel ;
        private Border BCaption ;
        private TextBlock TBCaptionLabel ;
            private StackPanel SPChildContainer ;

            /// <summary>
            /// AddChild sets these sibling links and RemoveChild patches the neighbours around a
            /// removed child, leaving that child's own links unchanged.
            /// </summary>
            internal TreeItem Parent ;
            internal TreeItem PreviousSibling ;
            internal TreeItem NextSibling ;
            /// <summary>
            /// Public fields; writing them directly changes no style or visibility.
            /// </summary>
            public bool IsExpanded ;
            public bool IsSelected ;
            public int TotalChildren ;
            public object ObjectData ;
            public string StringData ;

        private Style Toggler ;
        private Style TogglerLabelCollapsed ;
        private Style TogglerLabelExpanded ;
        private Style CaptionWithChildUnselected ;
        private Style CaptionWithoutChildUnselected ;
        private Style CaptionWithChildSelected ;
        private Style CaptionWithoutChildSelected ;
        private Style CaptionLabel ;





        public TreeItem( string Caption, string StringData, object ObjectData )
        {
            // Nuevo TreeItem

            this.StringData = StringData ;
            this.ObjectData = ObjectData ;

            SPSelfContainer = new StackPanel() ;
            SPSelfContainer.Orientation = Orientation.Vertical ;
                SPSelfContainer.Margin = new Thickness( 0,5,0,0 );

            SPTogglerCaptionContainer = new StackPanel() ;
            SPTogglerCaptionContainer.Orientation = Orientation.Horizontal ;
            SPTogglerCaptionContainer.Margin = new Thickness( 0,0,0,0 );

            // Hidden at first because a new item has no children; AddChild makes it visible when
            // the first child arrives.
            BToggler = new Border() ;
            BToggler.MouseDown += BToggler_MouseDown ;
            BToggler.Visibility = Visibility.Collapsed ;

            TBTogglerLabel = new TextBlock() ;
            TBTogglerLabel.Text = "+" ;

            BToggler.Child = TBTogglerLabel ;

            BCaption = new Border() ;
            BCaption.MouseDown += BCaption_MouseDown ;
            BCaption.MouseUp += BCaption_MouseUp ;

            TBCaptionLabel = new TextBlock() ;
            TBCaptionLabel.Text = Caption ;

            BCaption.Child = TBCaptionLabel ;

            // The caption is added first, so the toggler sits to the right of the caption.
            SPTogglerCaptionContainer.Children.Add( BCaption ) ;
            SPTogglerCaptionContainer.Children.Add( BToggler ) ;

            SPChildContainer = new StackPanel() ;
            SPChildContainer.Orientation = Orientation.Vertical ;
            // The left margin indents each level of children under its parent; the panel starts
            // collapsed.
            SPChildContainer.Margin = new Thickness( 26,0,0,0 ) ;
            SPChildContainer.Visibility = Visibility.Collapsed ;

            SPSelfContainer.Children.Add( SPTogglerCaptionContainer ) ;
            SPSelfContainer.Children.Add( SPChildContainer ) ;
        }



        /// <summary>
        /// Stores the eight styles and applies those that fit the current expanded, selected and
        /// child-count state, then recurses so one call restyles the whole subtree. The parameter
        /// order puts CaptionLabel before the two selected caption styles. Until this runs, every
        /// style is null.
        /// </summary>
        internal void SetStyle( Style Toggler, Style TogglerLabelCollapsed, Style TogglerLabelExpanded, Style CaptionWithChildUnselected, Style CaptionWithoutChildUnselected, Style CaptionLabel, Style CaptionWithChildSelected, Style CaptionWithoutChildSelected )
        {
            this.Toggler = Toggler ;
            this.TogglerLabelCollapsed = TogglerLabelCollapsed ;
            this.TogglerLabelExpanded = TogglerLabelExpanded ;
            this.CaptionWithChildUnselected = CaptionWithChildUnselected ;
            this.CaptionWithoutChildUnselected = CaptionWithoutChildUnselected ;
            this.CaptionLabel = CaptionLabel ;
            this.CaptionWithChildSelected = CaptionWithChildSelected ;
            this.CaptionWithoutChildSelected = CaptionWithoutChildSelected ;

            BToggler.Style = Toggler ;

            // E.g. an expanded, selected item with children gets TogglerLabelExpanded and
            // CaptionWithChildSelected.
            TBTogglerLabel.Style = ( IsExpanded ? TogglerLabelExpanded : TogglerLabelCollapsed ) ;

            if ( IsSelected )
            {
                BCaption.Style = ( TotalChildren == 0 ? CaptionWithoutChildSelected : CaptionWithChildSelected ) ;
            }
            else
            {
                BCaption.Style = ( TotalChildren == 0 ? CaptionWithoutChildUnselected : CaptionWithChildUnselected ) ;
            }


            TBCaptionLabel.Style = CaptionLabel ;

            foreach ( TreeItem TI in Children )
            {
                TI.SetStyle( Toggler, TogglerLabelCollapsed, TogglerLabelExpanded, CaptionWithChildUnselected, CaptionWithoutChildUnselected, CaptionLabel, CaptionWithChildSelected, CaptionWithoutChildSelected ) ;
            }
        }


        /// <summary>
        /// Recursive, so attaching a subtree to a tree updates every descendant's container.
        /// </summary>
        internal void SetContainer( Tree Container )
        {
            this.Container = Container ;

            foreach ( TreeItem TI in Children )
            {
                TI.SetContainer( Container ) ;
            }
        }


        public string Caption
        {
            get { return TBCaptionLabel.Text ; }
            set { TBCaptionLabel.Text = value ; }
        }


        /// <summary>
        /// Restyles only when the state actually changes and tells the tree nothing; Select below
        /// mirrors it.
        /// </summary>
        internal void Deselect()
        {
            if ( IsSelected )
            {
                IsSelected = false ;

                BCaption.Style = ( TotalChildren == 0 ? CaptionWithoutChildUnselected : CaptionWithChildUnselected ) ;
            }
        }

        internal void Select()
        {
            if ( ! IsSelected )
            {
                IsSelected = true ;

                BCaption.Style = ( TotalChildren == 0 ? CaptionWithoutChildSelected : CaptionWithChildSelected ) ;
            }
        }

        /// <summary>
        /// The expanded state is read from the child panel's visibility; IsExpanded follows it, so
        /// SetStyle picks the matching label style. Handled stops the click from routing on to ancestor elements.
        /// </summary>
        void BToggler_MouseDown( object sender, MouseButtonEventArgs e)
        {
            if ( SPChildContainer.Visibility != Visibility.Collapsed )
            {
                SPChildContainer.Visibility = Visibility.Collapsed ;
                IsExpanded = false ;
                TBTogglerLabel.Text = "+" ;
                TBTogglerLabel.Style = TogglerLabelCollapsed ;
            }
            else
            {
                SPChildContainer.Visibility = Visibility.Visible ;
                IsExpanded = true ;
                TBTogglerLabel.Text = "-" ;
                TBTogglerLabel.Style = TogglerLabelExpanded ;
            }
            e.Handled = true;
        }

        /// <summary>
        /// A click on an unselected item selects and restyles it, then tells the tree. A later
        /// click on an already selected item reports only when ClickCount is above 1, so the second
        /// click of a double click on a fresh item raises the repeated call. Handled keeps the
        /// click from bubbling further up the element tree.
        /// </summary>
        void BCaption_MouseDown( object sender, MouseButtonEventArgs e )
        {
            if ( ! IsSelected )
            {
                IsSelected = true ;

                BCaption.Style = ( TotalChildren == 0 ? CaptionWithoutChildSelected : CaptionWithChildSelected ) ;

                Container.TreeItem_MouseDown( this ) ;
            }
            else if(e.ClickCount > 1)
            {
                Container.TreeItem_MouseDownRepeated( this ) ;
            }

            e.Handled = true ;
        }

        void BCaption_MouseUp( object sender, MouseButtonEventArgs e )
        {
            // Only a right-button release reports to the tree, but every mouse-up is marked
            // handled.
            if ( ( e.ChangedButton == MouseButton.Right )
                && ( e.ButtonState == MouseButtonState.Released ) )
            {
                Container.TreeItem_MouseUp( this ) ;
            }
            e.Handled = true ;
        }


        /// <summary>
        /// The first child reveals the toggler and switches the caption to its with-child style;
        /// the child panel stays collapsed until the toggler is clicked.
        /// </summary>
        public void AddChild( TreeItem Child )
        {
            if ( TotalChildren == 0 )
            {
                BToggler.Visibility = Visibility.Visible ;

                BCaption.Style = ( IsSelected ? CaptionWithChildSelected : CaptionWithChildUnselected ) ;
            }

            // The tree and styles are copied from this item now; later SetContainer or SetStyle
            // calls on this item reach the child again through recursion.
            Child.SetContainer( Container ) ;

            Child.Parent = this ;

            if ( TotalChildren != 0 )
            {
                // Appends after the current last child, e.g. with 2 children the new one becomes
                // Children[1]'s NextSibling and gets Children[1] as its PreviousSibling.
                Child.PreviousSibling = Children[ TotalChildren - 1 ] ;
                Children[ TotalChildren - 1 ].NextSibling = Child ;
            }
            else
            {
                Child.PreviousSibling = null ;
            }
            Child.NextSibling = null ;

            Child.SetStyle( Toggler, TogglerLabelCollapsed, TogglerLabelExpanded, CaptionWithChildUnselected, CaptionWithoutChildUnselected, CaptionLabel, CaptionWithChildSelected, CaptionWithoutChildSelected ) ;

            Children.Add( Child );
            TotalChildren++ ;

            SPChildContainer.Children.Add( Child.SPSelfContainer ) ;
        }


        /// <summary>
        /// Child must be one of this item's children, because TotalChildren drops by one either
        /// way.
        /// </summary>
        public void RemoveChild( TreeItem Child )
        {
            SPChildContainer.Children.Remove( Child.SPSelfContainer ) ;

            Children.Remove( Child ) ;

            if ( Child.PreviousSibling != null )
            {
                Child.PreviousSibling.NextSibling = Child.NextSibling ;
            }

            if ( Child.NextSibling != null )
            {
                Child.NextSibling.PreviousSibling = Child.PreviousSibling ;
            }

            TotalChildren-- ;

            // With no children left, the item collapses, resets the toggler to "+" and hides it,
            // and returns to the without-child caption style that matches its selection.
            if ( TotalChildren == 0 )
            {
                SPChildContainer.Visibility = Visibility.Collapsed ;
                IsExpanded = false ;
                TBTogglerLabel.Text = "+" ;
                TBTogglerLabel.Style = TogglerLabelCollapsed ;
                BToggler.Visibility = Visibility.Collapsed ;

                BCaption.Style = IsSelected ? CaptionWithoutChildSelected : CaptionWithoutChildUnselected ;
            }
        }

        /// <summary>
        /// Clears the data references and detaches every descendant's panel, recursing through the
        /// children; this item's own panel and its parent and sibling links are left as they are.
        /// </summary>
        public void Dispose()
        {
            StringData = null ;
            ObjectData = null ;

            foreach ( TreeItem Child in Children )
            {
                SPChildContainer.Children.Remove( Child.SPSelfContainer ) ;
                Child.Dispose() ;
            }

            Children.Clear() ;
        }



    }
}
