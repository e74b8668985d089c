/*
 * Keeps a vertical list of OneColumnListItem entries in a stack panel, with a separator border
 * between neighbours. It shows the scroll view while items exist and a no-information text block
 * when none remain. Each added item gets this list as its container and three styles from the
 * control's resources. Items report mouse activity through the internal Item_ methods, which track
 * the single selected item and raise the public selection, double-click and context-menu events.
 * Select changes the selection from code without raising any event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;


namespace NorsaVia.UserControls
{
    public partial class OneColumnList : UserControl
    {

        public delegate void OneColumnListEvent( OneColumnListItem OCLI ) ;

        public event OneColumnListEvent OnItemSelected ;
        public event OneColumnListEvent OnOpenContextMenu ;
        public event OneColumnListEvent OnItemDoubleClicked ;



        private List<OneColumnListItem> Items = new List<OneColumnListItem>() ;

        private OneColumnListItem SelectedItem = null ;
        /// <summary>
        /// Counts items, not separators; it stays equal to Items.Count while items are changed only
        /// through AddItem, RemoveItem and RemoveAllItems, and HasItems reads it.
        /// </summary>
        private int TotalItems ;

        



        public OneColumnList()
        {
            InitializeComponent() ;
        }


        public bool HasItems { get { return  ( TotalItems != 0 ) ; } }


        /// <summary>
        /// Yields in insertion order; being a public GetEnumerator, it lets foreach run over the
        /// control directly, and changing the list during that loop makes the List enumerator
        /// throw.
        /// </summary>
        public IEnumerator<OneColumnListItem> GetEnumerator()
        {
            foreach ( OneColumnListItem OCLI in Items )
            {
                yield return OCLI ;
            }

        }


        public void AddItem( OneColumnListItem Item )
        {
            SVContainer.Visibility = Visibility.Visible ;
            TBNoInfo.Visibility = Visibility.Collapsed ;

            Item.SetContainer( this ) ;

            // A separator goes before every item but the first, so items and separators alternate
            // in the panel, e.g. 3 items give 5 children: item, separator, item, separator, item.
            if ( TotalItems != 0 )
            {
                SPItemsContainer.Children.Add( new Border() { Style = ( Style )Resources[ "ItemSeparator" ] } ) ;
            }

            Item.SetStyle( ( Style )Resources[ "ItemLabelContainerUnselected" ], ( Style )Resources[ "ItemLabelContainerSelected" ], ( Style )Resources[ "ItemLabel" ] ) ;

            Items.Add( Item );
            TotalItems++ ;

            SPItemsContainer.Children.Add( Item.BItem ) ;
        }

        public void RemoveItem( OneColumnListItem Item )
        {
            if ( SelectedItem == Item )
            {
                SelectedItem = null ;
            }
            // Keeps the alternating layout: removing the first item also removes the separator
            // after it when another item follows; any other item goes together with the separator
            // just before it.
            int Index = SPItemsContainer.Children.IndexOf( Item.BItem ) ;
            if ( Index == 0 )
            {
                SPItemsContainer.Children.RemoveAt( 0 ) ;
                if ( TotalItems > 1 )
                {
                    SPItemsContainer.Children.RemoveAt( 0 ) ;
                }
            }
            else
            {
                SPItemsContainer.Children.RemoveAt( Index ) ;
                SPItemsContainer.Children.RemoveAt( Index - 1 ) ;
            }

            Items.Remove( Item ) ;
            TotalItems-- ;

            if ( TotalItems == 0 )
            {
                TBNoInfo.Visibility = Visibility.Visible ;
                SVContainer.Visibility = Visibility.Collapsed ;
            }
        }



        public void RemoveAllItems()
        {
            SPItemsContainer.Children.Clear() ;

            SelectedItem = null ;
            Items.Clear() ;
            TotalItems = 0 ;

            // Resets the scroll position so a list that is filled again starts at the top.
            SVContainer.ScrollToTop() ;

            TBNoInfo.Visibility = Visibility.Visible ;
            SVContainer.Visibility = Visibility.Collapsed ;
        }



        /// <summary>
        /// Passing null clears the selection; unlike a mouse selection, no event is raised.
        /// </summary>
        public void Select( OneColumnListItem Item )
        {
            if ( SelectedItem != Item )
            {
                if ( SelectedItem != null )
                {
                    SelectedItem.Deselect() ;
                }

                SelectedItem = Item ;

                if ( Item != null )
                {
                    Item.Select() ;
                }
            }
        }


        /// <summary>
        /// Deselects the previous item even when it is the same one, does not call Select on the
        /// new item, and always raises OnItemSelected.
        /// </summary>
        internal void Item_MouseDown( OneColumnListItem Item )
        {
            if ( SelectedItem != null )
            {
                SelectedItem.Deselect() ;
            }
            SelectedItem = Item ;
                
            if ( OnItemSelected != null )
            {
                OnItemSelected( Item ) ;
            }
        }

        internal void Item_MouseDownRepeated( OneColumnListItem Item )
        {
            if ( OnItemDoubleClicked != null )
            {
                OnItemDoubleClicked( Item ) ;
            }
        }

        internal void Item_MouseUp( OneColumnListItem Item )
        {
            if ( OnOpenContextMenu != null )
            {
                OnOpenContextMenu( Item ) ;
            }
        }



    }
}
