/*
 * Builds a two-column property editor: each added property becomes a row made of a caption label,
 * a thin splitter stripe and an editor (text box, combo box or check box). These three parts go
 * into the parallel panels SPLabels, SPSeparadores and SPValues, and Items keeps a per-caption
 * record of each row for later lookup. User edits are reported through OnValueChanged with the
 * row's caption, taken from the editor's Tag. DoEvent mutes those reports while the class changes
 * editors itself. PropertiesHeight tracks the content height, and when it exceeds the control's
 * height a scrollbar shifts the grid by a negative top margin.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NorsaVia.UserControls
{
    public partial class PropertyList : UserControl
    {
        //--------------------------------------------------------------------
        //--------------------------------------------------------------------
        //Handling OnValueChanged Event - Start
        public delegate void ValueChangeEvent(string PropertyName, object PropertyValue);

        /// <summary>
        /// Backing delegate for OnValueChanged; handlers read it and invoke it when it is not null.
        /// </summary>
        private ValueChangeEvent valueChanged;
        //Events
        public event ValueChangeEvent OnValueChanged
        {
            add
            {
                ValueChangeEvent current = valueChanged;
                ValueChangeEvent previous;
                do
                {
                    previous = current;
                    // Lock-free subscribe: CompareExchange stores the combined delegate only if
                    // the field still holds the value read, and it returns what it found; if
                    // another thread changed the field meanwhile, the loop retries with that newer
                    // value.
                    current = Interlocked.CompareExchange(ref valueChanged, (ValueChangeEvent)Delegate.Combine(previous,value), previous);
                } while (current != previous);
            }
            remove
            {
                ValueChangeEvent current = valueChanged;
                ValueChangeEvent previous;
                do
                {
                    previous = current;
                    // Same retry loop as add, storing the delegate with value removed.
                    current = Interlocked.CompareExchange(ref valueChanged, (ValueChangeEvent)Delegate.Remove(previous, value), previous);
                } while (current != previous);
            }
        }
        //Handling OnValueChanged Event - Finish

        private List<PropertyListItem> Items = new List<PropertyListItem>();
        /// <summary>
        /// Content height: 32 per row plus 1 for each separator between rows; compared with
        /// ActualHeight to decide whether scrolling is needed.
        /// </summary>
        private double PropertiesHeight;
        /// <summary>
        /// False while this class sets editor values itself, so the change handlers do not report
        /// programmatic updates as user edits.
        /// </summary>
        private bool DoEvent = true;

        //--------------------------------------------------------------------
        //--------------------------------------------------------------------

        public PropertyList()
        {
            InitializeComponent();
        }
        


        //--------------------------------------------------------------------
        //--------------------------------------------------------------------
        //Properties

        public void AddProperty(string Caption, string Value, ComboBoxItem[] Values,bool ReadOnly = false)
        {
            // The label, splitter and value cell are each added to their own panel, and each of
            // them adds a separator only when its panel already holds a row, which keeps the three
            // columns aligned row by row.
            Border BLabel = AddLabel(Caption);
            Border Separator= AddGridSplitter();
            AddSeparatorIfNeeded(SPValues);

            Border BValue=new Border();
            BValue.Height = 32;
            BValue.Background = new SolidColorBrush(Color.FromRgb(240, 240, 240));

            ComboBox CBValue= new ComboBox();           
            if (ReadOnly)
            {
                CBValue.IsEnabled = false;
            }
            CBValue.Margin=new Thickness(0,5,5,5);
            CBValue.Height = 22;
            CBValue.ItemsSource = Values;
            // The items' Content is their value, so Value selects the item that shows it.
            CBValue.SelectedValuePath = "Content";
            CBValue.SelectedValue = Value;
            BValue.Child = CBValue;

            SPValues.Children.Add(BValue);

            // The record ties the caption to the value cell and the splitter border so that focus
            // can highlight both.
            Items.Add(new PropertyListItem(Caption,BLabel, BValue, Separator));

            // The handler is attached after the initial selection so the starting value does not
            // raise OnValueChanged; Tag carries the caption that the handler reports.
            CBValue.SelectionChanged += CB_SelectionChanged;
            CBValue.Tag = Caption;

            SetupScrollbar();
        }

        public void AddProperty(string Caption, string Value, List<string> Values,bool ReadOnly = false)
        {
            Border BLabel = AddLabel(Caption);
            Border Separator = AddGridSplitter();
            AddSeparatorIfNeeded(SPValues);

            Border BValue = new Border();
            BValue.Height = 32;
            BValue.Background = new SolidColorBrush(Color.FromRgb(240, 240, 240));

            ComboBox CBValue = new ComboBox();
            if (ReadOnly)
            {
                CBValue.IsEnabled = false;
            }
            CBValue.Margin = new Thickness(0, 5, 5, 5);
            CBValue.Height = 22;
            CBValue.ItemsSource = Values;
            // No SelectedValuePath is set here, so SelectedValue is matched against the string
            // items themselves.
            CBValue.SelectedValue = Value;
            BValue.Child = CBValue;

            SPValues.Children.Add(BValue);

            Items.Add(new PropertyListItem(Caption, BLabel, BValue, Separator));

            CBValue.SelectionChanged += CB_SelectionChanged;
            CBValue.Tag = Caption;
            SetupScrollbar();
        }

        public void AddProperty(string Caption, string Value, string[] Values,bool ReadOnly = false)
        {
            Border BLabel = AddLabel(Caption);
            Border Separator= AddGridSplitter();
            AddSeparatorIfNeeded(SPValues);

            Border BValue=new Border();
            BValue.Height = 32;
            BValue.Background = new SolidColorBrush(Color.FromRgb(240, 240, 240));

            ComboBox CBValue= new ComboBox();           
            if (ReadOnly)
            {
                CBValue.IsEnabled = false;
            }
            CBValue.Margin=new Thickness(0,5,5,5);
            CBValue.Height = 22;
            CBValue.ItemsSource = Values;
            // Selection is by item equality, which for a string array picks the entry equal to
            // Value.
            CBValue.SelectedItem = Value;
            BValue.Child = CBValue;

            SPValues.Children.Add(BValue);

            Items.Add(new PropertyListItem(Caption,BLabel, BValue, Separator));

            CBValue.SelectionChanged += CB_SelectionChanged;
            CBValue.Tag = Caption;

            SetupScrollbar();
        }

        public void AddProperty(string Caption, bool Value,bool ReadOnly = false)
        {
            Border BLabel = AddLabel(Caption);
            Border Separator= AddGridSplitter();
            AddSeparatorIfNeeded(SPValues);

            Border BValue=new Border();
            BValue.Height = 32;
            BValue.Background = new SolidColorBrush(Color.FromRgb(240, 240, 240));

            CheckBox CHBValue= new CheckBox();
            if (ReadOnly)
            {
                CHBValue.IsEnabled = false;
            }
            CHBValue.VerticalAlignment = VerticalAlignment.Center;
            CHBValue.Margin=new Thickness(0,10,5,9);
            CHBValue.IsChecked = Value;
            BValue.Child = CHBValue;

            SPValues.Children.Add(BValue);

            Items.Add(new PropertyListItem(Caption,BLabel, BValue, Separator));

            // Tag supplies the caption that CHB_Click reports.
            CHBValue.Click += CHB_Click;
            CHBValue.Tag = Caption;

            SetupScrollbar();
        }

        public void AddProperty(String Caption, string Value,bool ReadOnly = false)
        {
            Border BLabel=AddLabel(Caption);
            Border Separator=AddGridSplitter();
            AddSeparatorIfNeeded(SPValues);

            Border BValue=new Border();
            BValue.Height = 32;
            BValue.Background = new SolidColorBrush(Color.FromRgb(240, 240, 240));

            TextBox TB=new TextBox();
            if (ReadOnly)
            {
                // A read-only text box stays focusable and selectable, whereas read-only combo
                // boxes and check boxes are disabled.
                TB.IsReadOnly = true;
            }
            TB.Margin = new Thickness(0, 5, 5, 5);
            TB.Height = 22;
            // Selecting all text on focus lets typing replace the whole value.
            TB.GotFocus+=(object sender, RoutedEventArgs e)=>
            {
                TB.SelectAll();
            };
            TB.Text = Value;
            BValue.Child = TB;

            SPValues.Children.Add(BValue);

            Items.Add(new PropertyListItem(Caption,BLabel, BValue, Separator));

            // Attached after Text is set, so the initial value does not raise OnValueChanged.
            TB.TextChanged += TB_TextChanged;
            TB.Tag = Caption;

            SetupScrollbar();
        }

        public void ResetPropertyValueList(string Caption, List<string> Values)
        {
            // Every row with this caption is updated, not just the first; the selection is cleared
            // before the list is swapped, with DoEvent off so neither step reports a change.
            DoEvent = false;
            foreach (PropertyListItem PLI in Items)
            {
                if (PLI.Caption == Caption)
                {
                    ComboBox CB=PLI.Value.Child as ComboBox;
                    if (CB != null)
                    {
                        CB.SelectedIndex = -1;
                        CB.ItemsSource = Values;
                    }
                }
            }
            DoEvent = true;
        }

        public void SetProperty(string Caption, string Value)
        {
            DoEvent = false;
            foreach (PropertyListItem PLI in Items)
            {
                if (PLI.Caption == Caption)
                {
                    // Only the first row with this caption is updated. For a check box only the
                    // exact text "True" checks it, so "True" (as bool.ToString gives) checks and
                    // "true" or "1" unchecks.
                    if (PLI.Value.Child is TextBox)
                    {
                        ((TextBox)PLI.Value.Child).Text = Value;
                    }
                    else if (PLI.Value.Child is ComboBox)
                    {
                        ((ComboBox)PLI.Value.Child).SelectedValue = Value;
                    }
                    else if (PLI.Value.Child is CheckBox)
                    {
                        ((CheckBox)PLI.Value.Child).IsChecked = Value == "True";
                    }
                    break;
                }
            }
            DoEvent = true;
        }

        public object GetProperty(String Caption)
        {
            foreach (PropertyListItem PLI in Items)
            {
                if (PLI.Caption == Caption)
                {
                    // The editor control itself is returned, so the caller must cast it; an
                    // unknown caption gives null.
                    return PLI.Value.Child;
                }
            }
            return null;
        }

        public void MakeReadOnlyProperty(String Caption)
        {
            foreach (PropertyListItem PLI in Items)
            {
                if (PLI.Caption == Caption)
                {
                    // Read-only is applied per editor type, as in AddProperty, to the first row
                    // with this caption only.
                    if (PLI.Value.Child is TextBox)
                    {
                        ((TextBox)PLI.Value.Child).IsReadOnly = true;
                    }
                    else if (PLI.Value.Child is ComboBox)
                    {
                        ((ComboBox)PLI.Value.Child).IsEnabled = false;
                    }
                    else if (PLI.Value.Child is CheckBox)
                    {
                        ((CheckBox)PLI.Value.Child).IsEnabled = false;
                    }
                    break;
                }
            }
        }
        

        //--------------------------------------------------------------------
        //--------------------------------------------------------------------
        //Help functions

        public void Clear()
        {
            // The scrollbar column is collapsed as well, because with no rows nothing overflows.
            PropertiesHeight = 0;
            CDScrollBar.Width = new GridLength(0);
            SPLabels.Children.Clear();
            SPSeparadores.Children.Clear();
            SPValues.Children.Clear();
            Items.Clear();
        }

        //--------------------------------------------------------------------

        private void SetupScrollbar()
        {
            // Example: three rows give 32 + 33 + 33 = 98; at ActualHeight 60 the bar appears with
            // Maximum 38 and a 60-high viewport, and Value goes back to the top.
            if (PropertiesHeight > ActualHeight)
            {
                CDScrollBar.Width = new GridLength(0, GridUnitType.Auto);
                SBScroller.Maximum = PropertiesHeight - ActualHeight;
                SBScroller.Value = 0;
                SBScroller.ViewportSize = ActualHeight;
            }
            else
            {
                CDScrollBar.Width = new GridLength(0);
                // With no overflow the grid is put back at its unscrolled position.
                GPropriedades.Margin = new Thickness(0);
            }
        }
        
        //--------------------------------------------------------------------

        private void AddSeparatorIfNeeded(StackPanel Container)
        {
            // The first row gets no separator, so separators only ever sit between rows.
            if (Container.Children.Count != 0)
            {
                Border B=new Border();
                B.Style=(Style) Resources["PropertyListSeparator"];
                Container.Children.Add(B);
            }
        }

        private Border AddLabel(string Caption)
        {
            // Adds the 1-unit separator only from the second row on, mirroring
            // AddSeparatorIfNeeded; the first row adds 32, and each later row adds 33.
            if (PropertiesHeight != 0)
            {
                PropertiesHeight++;
            }
            PropertiesHeight += 32;
            AddSeparatorIfNeeded(SPLabels);
            Border BLabel=new Border();
            BLabel.Style=(Style) Resources["PropertyListLabelContainer"];
            TextBlock TB = new TextBlock();
            TB.Text = Caption;
            TB.Style = (Style) Resources["PropertyListLabel"];
            BLabel.Child = TB;

            SPLabels.Children.Add(BLabel);

            return BLabel;
        }
        
        private Border AddGridSplitter()
        {
            AddSeparatorIfNeeded(SPSeparadores);
            StackPanel SP=new StackPanel();
            SP.Orientation = Orientation.Horizontal;
            SP.Height = 32;

            // Two 5-wide borders: a colored stripe, then a gray cell; the variable is reused, so
            // the gray cell is returned and later highlighted with the value cell on focus.
            Border Border=new Border();
            Border.Width = 5;
            Border.Background = new SolidColorBrush(Color.FromRgb(188,199,216));
            SP.Children.Add(Border);

            Border = new Border();
            Border.Width = 5;
            Border.Background = new SolidColorBrush(Color.FromRgb(240, 240, 240));
            SP.Children.Add(Border);

            SPSeparadores.Children.Add(SP);
            
            return Border;
        }


        //--------------------------------------------------------------------
        //--------------------------------------------------------------------

        private void TB_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (DoEvent)
            {
                TextBox TB = (TextBox)sender;
                // Nothing is reported while DoEvent is false or when no one is subscribed.
                if (valueChanged != null)
                {
                    valueChanged((string)TB.Tag, TB.Text);
                }
            }
        }

        private void CHB_Click(object sender, RoutedEventArgs e)
        {
            if (DoEvent)
            {
                CheckBox CHB = (CheckBox)sender;
                if (valueChanged != null)
                {
                    // IsChecked is a nullable bool, so the reported value is a boxed bool or null.
                    valueChanged((string)CHB.Tag, CHB.IsChecked);
                }
            }
        }

        public void CB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DoEvent)
            {
                ComboBox CB = (ComboBox)sender;
                if (valueChanged != null)
                {
                    // SelectedValue is the item itself for a list of strings and the item's Content
                    // for the ComboBoxItem[] overload.
                    valueChanged((string)CB.Tag, CB.SelectedValue);
                }
            }
        }

        private void SBScroller_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Scrolling moves the grid up by the scrollbar value through a negative top margin
            // rather than through a ScrollViewer.
            GPropriedades.Margin = new Thickness(0, -SBScroller.Value, 0, 0);
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetupScrollbar();
            // One page of scrolling equals the visible height.
            SBScroller.LargeChange = ActualHeight;
        }

        private void UserControl_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // The wheel is handled only when content overflows; otherwise the event continues to
            // outer controls.
            if (PropertiesHeight > ActualHeight)
            {
                // Integer division turns one standard 120-unit notch into one SmallChange; wheel
                // up (positive delta) lowers Value, and deltas under 120 move nothing.
                SBScroller.Value -= (e.Delta / 120) * SBScroller.SmallChange;
                e.Handled = true;
            }
        }
    }

    //Internal Class

    class PropertyListItem
    {
        /// <summary>
        /// The gray splitter cell of this row, highlighted together with the value cell.
        /// </summary>
        private Border Separator;
        public readonly Border Value;
        public readonly string Caption;

        public PropertyListItem(string Caption, Border Label, Border Value, Border Separator)
        {
            this.Caption = Caption;
            this.Value = Value;
            this.Separator = Separator;

            // Clicks on either the caption or the value cell move focus to the editor, so a whole
            // row acts as a focus target.
            Label.MouseDown += LabelValue_MouseDown;
            Value.MouseDown += LabelValue_MouseDown;

            Value.Child.GotFocus+= Child_GotFocus;
            Value.Child.LostFocus+= Child_LostFocus;
        }

        private void LabelValue_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Value.Child.Focus();
            e.Handled = true;
        }

        private void Child_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focus paints the value cell and its splitter cell in the selection blue.
            Value.Background = new SolidColorBrush(Color.FromRgb(209, 230, 255));
            Separator.Background = new SolidColorBrush(Color.FromRgb(209, 230, 255));
            e.Handled = true;
        }

        private void Child_LostFocus(object sender, RoutedEventArgs e)
        {
            // Losing focus restores the same gray the cells were created with.
            Value.Background = new SolidColorBrush(Color.FromRgb(240,240,240));
            Separator.Background = new SolidColorBrush(Color.FromRgb(240, 240, 240));
        }
    }
}
