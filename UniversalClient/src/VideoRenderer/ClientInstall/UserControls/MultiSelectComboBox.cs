/*
 * Turns a WPF ComboBox into a check-box list: each key of the ItemsSource dictionary becomes a
 * Node, shown as a CheckBox bound to its Title and IsSelected. Setting either ItemsSource or
 * SelectedItems rebuilds the nodes through Fill. Fill checks a node when its key is in the
 * selected dictionary and subscribes to the node's changes. Toggling a box then adds to or removes
 * from that same dictionary and refreshes the text. The selected dictionary is held by reference,
 * so the caller sees the changes in the instance it passed.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace UniversalClient.VideoRenderer.ClientInstall.UserControls
{
    /// <summary>
    /// A drop-down of check boxes, one Node per key of ItemsSource. Checking a node puts its key
    /// and value into SelectedItems, the dictionary the caller handed in and reads back; the box
    /// shows the checked keys.
    /// </summary>
    public class MultiSelectComboBox : ComboBox
    {
        private readonly ObservableCollection<Node> _nodes = new ObservableCollection<Node>();
        private Dictionary<string, object> _items = new Dictionary<string, object>();
        private Dictionary<string, object> _selectedItems = new Dictionary<string, object>();

        public MultiSelectComboBox()
        {
            var check = new FrameworkElementFactory(typeof(CheckBox));
            check.SetBinding(ContentControl.ContentProperty, new Binding(nameof(Node.Title)));
            check.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(Node.IsSelected)));
            ItemTemplate = new DataTemplate { VisualTree = check };
            // Editable but read-only lets the box show its own Text, the joined keys, which the
            // user cannot type over.
            IsEditable = true;
            IsReadOnly = true;
            // The base ItemsSource is bound once to the node collection; the new ItemsSource below
            // hides it and takes a dictionary.
            base.ItemsSource = _nodes;
        }

        public new Dictionary<string, object> ItemsSource
        {
            get { return _items; }
            // Null becomes an empty dictionary, so Fill and Node_PropertyChanged have something to
            // read.
            set { _items = value ?? new Dictionary<string, object>(); Fill(); }
        }

        public Dictionary<string, object> SelectedItems
        {
            get { return _selectedItems; }
            set { _selectedItems = value ?? new Dictionary<string, object>(); Fill(); }
        }

        private void Fill()
        {
            // Old nodes are unsubscribed before the clear, so discarded nodes can no longer write
            // into the selected dictionary.
            foreach (var node in _nodes)
                node.PropertyChanged -= Node_PropertyChanged;
            _nodes.Clear();
            foreach (var key in _items.Keys)
            {
                // A key in SelectedItems that is missing from ItemsSource gets no node and stays
                // in the dictionary untouched.
                var node = new Node(key) { IsSelected = _selectedItems.ContainsKey(key) };
                node.PropertyChanged += Node_PropertyChanged;
                _nodes.Add(node);
            }
            ShowSelected();
        }

        private void Node_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var node = (Node)sender;
            if (node.IsSelected)
                _selectedItems[node.Title] = _items[node.Title];
            else
                _selectedItems.Remove(node.Title);
            ShowSelected();
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            // A row is chosen by its check box; the box keeps showing the checked keys.
            base.OnSelectionChanged(e);
            // Resetting the index drops the row the click picked; the selection change this raises
            // finds nothing selected.
            SelectedIndex = -1;
            ShowSelected();
        }

        private void ShowSelected()
        {
            Text = string.Join(", ", _nodes.Where(n => n.IsSelected).Select(n => n.Title));
        }
    }
}
