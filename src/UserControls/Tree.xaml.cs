/*
 * Two selectable controls. OneColumnListItem shows a caption in a Border, swaps the Border's style
 * when selected, and passes its mouse events to its OneColumnList. Tree keeps its root TreeItems
 * linked as siblings and holds at most one selected child. It turns item callbacks into its
 * OnChildSelected, OnChildDoubleClicked and OnOpenContextMenu events. Items need SetContainer and
 * SetStyle before use, because the mouse handlers call the container and selection applies the
 * stored styles.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using UserControl = System.Windows.Controls.UserControl;


namespace NorsaVia.UserControls
{
	public class OneColumnListItem
	{
		OneColumnList Container;
		internal Border BItem;
		TextBlock TBItemLabel;
		public bool IsSelected;
		public object ObjectData;
		public string StringData;
        Style ItemLabelContainerUnselected, ItemLabelContainerSelected;

		/// <summary>
		/// StringData and ObjectData are kept only so the caller can read them back. The mouse
		/// handlers are wired here, once per item.
		/// </summary>
		public OneColumnListItem(string Caption, string StringData = null, object ObjectData = null)
		{
			this.StringData = StringData;
			this.ObjectData = ObjectData;
			TBItemLabel = new TextBlock();
			TBItemLabel.Text = Caption;
			
			BItem = new Border();
			BItem.Child = TBItemLabel;
			BItem.MouseDown += BItem_MouseDown;
			BItem.MouseUp += BItem_MouseUp;
		}
		
		/// <summary>
		/// Both container styles are stored so Select, Deselect and clicks can swap them later. The
		/// style matching the current IsSelected is applied at once.
		/// </summary>
		internal void SetStyle(Style ItemLabelContainerUnselected, Style ItemLabelContainerSelected, Style ItemLabel)
		{
			this.ItemLabelContainerUnselected = ItemLabelContainerUnselected;
			this.ItemLabelContainerSelected = ItemLabelContainerSelected;
			BItem.Style = IsSelected?ItemLabelContainerSelected:ItemLabelContainerUnselected;

			TBItemLabel.Style = ItemLabel;
		}			
		internal void SetContainer(OneColumnList Container)
		{
			this.Container = Container;
		}
		/// <summary>
		/// Does nothing when already unselected, and never notifies the container. This lets the
		/// owner clear the old selection without side effects.
		/// </summary>
		internal void Deselect()
		{
			if(IsSelected)
			{
				IsSelected = false;
				BItem.Style = this.ItemLabelContainerUnselected;
			}
		}
		internal void Select()
		{
			if(!IsSelected)
			{
				IsSelected = true;
				BItem.Style = ItemLabelContainerSelected;
			}
		}
		public void Dispose()
		{
			StringData = null;
			ObjectData = null;
		}
		/// <summary>
		/// A press on an unselected item selects it and reports it to the container. A press on a
		/// selected item reports a repeat only when ClickCount exceeds 1, so the first click is
		/// never a double click. Marking the event handled keeps it from bubbling further.
		/// </summary>
		void BItem_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if(!IsSelected)
			{
				IsSelected = true;
				BItem.Style = ItemLabelContainerSelected;
				Container.Item_MouseDown(this);
			}
			else
			{
				if(e.ClickCount>1)
				{				
					Container.Item_MouseDownRepeated(this);
				}
			}
			e.Handled = true;
		}
		/// <summary>
		/// Only a right-button release reaches the container. Every other release is just marked
		/// handled.
		/// </summary>
		void BItem_MouseUp(object sender, MouseButtonEventArgs e)
		{
			if(e.ChangedButton==MouseButton.Right&&e.ButtonState==MouseButtonState.Released)
			{
				Container.Item_MouseUp(this);
			}
			e.Handled = true;
		}
	}

	/// <summary>
	/// Interaction logic for Tree.xaml
	/// </summary>
	public partial class Tree : System.Windows.Controls.UserControl
	{
		/// <summary>
		/// TotalRootItems always matches RootItems.Count, and HasItems reads it.
		/// </summary>
		List<TreeItem> RootItems = new List<TreeItem>();
		public delegate void TreeEvent(TreeItem TI);
		/// <summary>Этот эвент вызывается каждый раз когда выделяется новый элемент с помощью левой клавиши мыши. Если элемент был выделен ранее он не снимает с него выделение</summary>
		public event TreeEvent OnChildSelected;
		/// <summary>Этот эвент вызывается каждый раз когда нажата правая кнопка мыши. Элемент может быть не выделен во время нажатия правой кнопки</summary>
		public event TreeEvent OnOpenContextMenu;
		/// <summary>Этот эвент вызывается каждый раз когда происходит клик на элементе. Первый клик обрабатывается как одиночный.</summary>
		public event TreeEvent OnChildDoubleClicked;
		TreeItem SelectedChild;
		int TotalRootItems;
		public bool HasItems { get { return TotalRootItems != 0; } }
        

		public Tree()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The new child is linked after the current last root. With roots A and B, adding C sets
		/// C.PreviousSibling to B and B.NextSibling to C. Styles come from this control's resources
		/// by key.
		/// </summary>
		public void AddChild(TreeItem Child)
		{
            Child.SetContainer(this);
            Child.Parent = null;
            if (TotalRootItems != 0)
            {
                Child.PreviousSibling = RootItems[TotalRootItems - 1];
                RootItems[TotalRootItems - 1].NextSibling = Child;
            }
            else
            { 
                Child.PreviousSibling = null; 
            }
			Child.NextSibling = null;
			Child.SetStyle((Style)this.Resources["TreeExpandCollapse"],(Style)this.Resources["TreeExpandCollapseLabelCollapsed"],(Style)this.Resources["TreeExpandCollapseLabelExpanded"],(Style)this.Resources["TreeItemWithChildUnselected"],(Style)this.Resources["TreeItemWithoutChildUnselected"],(Style)this.Resources["TreeItemLabel"],(Style)this.Resources["TreeItemWithChildSelected"],(Style)this.Resources["TreeItemWithoutChildSelected"]);
			RootItems.Add(Child);
			TotalRootItems++;
			SPRootItemContainer.Children.Add(Child.SPSelfContainer);
		}

		public void RemoveAllChildren()
		{
            SPRootItemContainer.Children.Clear();
			SelectedChild = null;
			RootItems.Clear();
			TotalRootItems = 0;
		}

		/// <summary>
		/// Selects in code without raising any event. Passing null clears the selection, and
		/// passing the current child does nothing.
		/// </summary>
		public void Select(TreeItem TI)
		{
			if(SelectedChild != TI)
			{
				if(SelectedChild!=null)
				{
					SelectedChild.Deselect();
				}
				SelectedChild = TI;
				if(TI!=null)
				{
					TI.Select();
				}
			}
		}

		/// <summary>
		/// The item has already styled itself as selected. This only deselects the previous child,
		/// records the new one and raises OnChildSelected.
		/// </summary>
		internal void TreeItem_MouseDown(TreeItem Child)
		{
			if (SelectedChild != null)
			{
				SelectedChild.Deselect();
			}
			SelectedChild = Child;
			if (OnChildSelected != null)
			{
				OnChildSelected(Child);
			}
		}

		internal void TreeItem_MouseDownRepeated(TreeItem Child)
		{
			if (OnChildDoubleClicked != null)
			{
				OnChildDoubleClicked(Child);
			}
		}
		
		/// <summary>
		/// Raised on a right-button release, whether or not the item is selected.
		/// </summary>
		internal void TreeItem_MouseUp(TreeItem Child)
		{
			if (OnOpenContextMenu != null)
			{
				OnOpenContextMenu(Child);
			}
		}
	}
}
