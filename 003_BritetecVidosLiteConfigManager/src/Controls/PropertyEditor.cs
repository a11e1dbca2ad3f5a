/*
 * A two-column ListView of name/value rows, edited in place by one hidden TextBox child that is
 * moved over the value cell of the selected row. Selecting or clicking a row shows the box with
 * that row's value. Enter, Up/Down, losing focus or leaving the list write the box text back
 * through SaveValue, which marks the row Changed and raises valueChanged only when the text
 * differs. AddValue merges repeated names into a "<multiple>" row. GetValues returns
 * StringPairObject pairs, optionally only edited rows that are not multiple. m_init silences the
 * selection handlers while SetValue and Clear change items.
 */
using System.Collections;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Controls;

/// <summary>
/// Kept in each item's Tag: Changed is set by SaveValue, and Multiple by AddValue when values
/// differ; SetValue or a typed key clears Multiple.
/// </summary>
public class PropertyItemStatus
{
    private bool m_changed = false;
    public bool Changed
    {
        get => m_changed;
        set => m_changed = value;
    }

    private bool m_multiple = false;
    public bool Multiple
    {
        get => m_multiple;
        set => m_multiple = value;
    }
}

/// <summary>
/// Editor for Properties
/// Fill with Names and Values
/// User can edit the Propery Values, all see returned ArrayList
/// </summary>
public class PropertyEditor : ListView
{
    /*
    this class is a simple derivation of the ListView
    if you click on an item, a textbox appears
    */

    bool m_init = false;

    public delegate void ValueChangedEvent(string id, string val);

    /// <summary>
    /// Raised by SaveValue with the row name and the new text, after the cell has been updated.
    /// </summary>
    public event ValueChangedEvent valueChanged;

    /// <summary>
    /// The single edit box shared by all rows; it is a child of the list, so its Top and Left are
    /// in list coordinates.
    /// </summary>
    TextBox m_textBox = null;

    string tr(string text) => Translator.Translate(nameof(PropertyEditor), text);

    /* constructor */

    public PropertyEditor()
    {
        this.View = View.Details;
        // With one selection at most, SelectedItems[0] is always the row being edited.
        MultiSelect = false;
        FullRowSelect = true;

        /* fill columns */
        Columns.Add(tr("Property"), 150, HorizontalAlignment.Left);
        Columns.Add(tr("Value"), 150, HorizontalAlignment.Left);

        SelectedIndexChanged += new System.EventHandler(OnSelectedIndexChanged);
        Click += new System.EventHandler(OnClick);
        Leave += new System.EventHandler(OnLeave);

        m_textBox = new TextBox();
        m_textBox.KeyUp += new KeyEventHandler(OnTextBoxKeyUp);
        m_textBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(OnTextBoxKeyPress);
        m_textBox.LostFocus += new System.EventHandler(OnLostFocus);

        // Stays hidden until a row is selected.
        m_textBox.Hide();
        Controls.Add(m_textBox);
    }

    /* add value */

    public void AddValue(string name, string val)
    {
        // Trace: AddValue("a","1") adds a row; AddValue("a","2") shows "<multiple>" and sets
        // Multiple; a later AddValue("a","1") still differs from "<multiple>", so the row stays
        // multiple.
        ListViewItem item = GetItem(name);
        if (item == null)
        {
            item = new ListViewItem(name);
            item.SubItems.Add(val);
            item.Tag = new PropertyItemStatus();
            this.Items.Add(item);
        }
        else if (item.SubItems[1].Text != val)
        {
            /* multiple values */
            item.SubItems[1].Text = "<multiple>";
            PropertyItemStatus status = (PropertyItemStatus)item.Tag;
            if (status != null)
            {
                status.Multiple = true;
            }
        }
    }

    /* set a concrete value */

    public void SetValue(string name, string val)
    {
        // Unknown names are ignored; the value is set without marking the row Changed.
        ListViewItem item = GetItem(name);
        if (item == null)
        {
            return;
        }
        m_init = true;
        item.SubItems[1].Text = val;
        if (m_textBox.Visible)
        {
            m_textBox.Text = val;
        }
        PropertyItemStatus status = (PropertyItemStatus)item.Tag;
        if (status != null)
        {
            status.Multiple = false;
        }
        m_init = false;
    }

    /* set writable mode for current item */

    private int m_lastRow = -1;

    /// <summary>
    /// With no selection, the row last edited is saved and forgotten, so typed text is kept when
    /// the selection becomes empty. With a selection, the box takes the row's value and is placed
    /// over its value cell.
    /// </summary>
    private void SetCurrentItemWriteable()
    {
        if (SelectedItems == null || SelectedItems.Count == 0)
        {
            if (m_lastRow >= 0)
            {
                /* store value */
                SaveValue(m_lastRow);
            }
            m_lastRow = -1;
            return;
        }
        /* write the current row */
        m_lastRow = SelectedItems[0].Index;

        m_textBox.Text = this.Items[m_lastRow].SubItems[1].Text;
        m_textBox.Top = this.Items[m_lastRow].Bounds.Top;
        m_textBox.Width = Columns[1].Width;
        // Right-aligns the box within the row, over the value column.
        m_textBox.Left = this.Items[m_lastRow].Bounds.Width - m_textBox.Width;
        m_textBox.Show();
    }

    /* switch the multiple state of the current value */

    private void SetCurrentValueMultiple(bool on)
    {
        if (SelectedItems == null || SelectedItems.Count == 0)
        {
            return;
        }
        int row = SelectedItems[0].Index;

        PropertyItemStatus status = (PropertyItemStatus)Items[row].Tag;
        if (status == null || status.Multiple == on)
        {
            return;
        }
        /* switching */
        status.Multiple = on;
        if (m_textBox.Visible)
        {
            if (on)
            {
                m_textBox.Text = "<multiple>";
            }
            else
            {
                m_textBox.Text = "";
            }
        }
        if (on)
        {
            Items[row].SubItems[1].Text = "<multiple>";
        }
        else
        {
            Items[row].SubItems[1].Text = "";
        }
    }

    /* set all columns is manually */

    public void SetColumnWidth(int index, int size)
    {
        // An index past the last column is ignored.
        if (index < Columns.Count)
        {
            Columns[index].Width = size;
        }
    }

    /* search for item with a specified name */

    public ListViewItem GetItem(string name)
    {
        // Linear search returning the first row whose name matches, or null.
        IEnumerator myEnumerator = Items.GetEnumerator();
        while (myEnumerator.MoveNext())
        {
            ListViewItem item = (ListViewItem)myEnumerator.Current;
            if (item != null && item.Text == name)
            {
                return item;
            }
        }
        return null;
    }

    /* get values */

    public ArrayList GetValues(bool changedValuesOnly)
    {
        ArrayList results = new ArrayList();
        IEnumerator myEnumerator = Items.GetEnumerator();
        while (myEnumerator.MoveNext())
        {
            ListViewItem item = (ListViewItem)myEnumerator.Current;
            if (item != null)
            {
                if (changedValuesOnly)
                {
                    PropertyItemStatus status = (PropertyItemStatus)item.Tag;
                    // In changed-only mode, rows without status, unedited rows and multiple rows
                    // are skipped.
                    if (status == null || !status.Changed || status.Multiple)
                    {
                        continue;
                    }
                }
                StringPairObject stringPair = new StringPairObject(item.Text, item.SubItems[1].Text);
                results.Add(stringPair);
            }
        }
        return results;
    }

    private void SaveCurrentValue()
    {
        if (SelectedItems == null || SelectedItems.Count == 0)
        {
            return;
        }
        SaveValue(SelectedItems[0].Index);
    }

    /// <summary>
    /// Nothing happens when the box text equals the cell; otherwise the cell is updated, the row
    /// marked Changed and valueChanged raised in that order.
    /// </summary>
    private void SaveValue(int index)
    {
        if (Items[index].SubItems[1].Text != m_textBox.Text)
        {
            Items[index].SubItems[1].Text = m_textBox.Text;
            PropertyItemStatus status = (PropertyItemStatus)Items[index].Tag;
            if (status != null)
            {
                status.Changed = true;
            }
            if (valueChanged != null)
            {
                valueChanged(Items[index].Text, m_textBox.Text);
            }
        }
    }

    /* event handler */

    private void OnLostFocus(object sender, System.EventArgs args)
    {
        if (m_lastRow >= 0)
        {
            /* store value */
            SaveValue(m_lastRow);
        }
        FinishEditing();
    }

    /* stop editing and hide edit box */

    private void FinishEditing()
    {
        // Hides the box without saving; callers save first when needed.
        m_lastRow = -1;
        if (m_textBox != null)
        {
            m_textBox.Hide();
        }
    }

    /* jump to next row up in textbox write mode */

    private void JumpNextRowUp()
    {
        if (SelectedItems == null || SelectedItems.Count == 0)
        {
            return;
        }
        // Selecting the neighbor raises SelectedIndexChanged, which moves the box there; on the
        // first or last row nothing changes.
        if (SelectedItems[0].Index > 0)
        {
            Items[SelectedItems[0].Index - 1].Selected = true;
        }
    }

    /* jump to next row down in textbox write mode */

    private void JumpNextRowDown()
    {
        if (SelectedItems == null || SelectedItems.Count == 0)
        {
            return;
        }
        if (SelectedItems[0].Index + 1 < Items.Count)
        {
            Items[SelectedItems[0].Index + 1].Selected = true;
        }
    }

    /* clear all rows */

    public void Clear()
    {
        // Set so the removals do not run the selection handlers and open the edit box.
        m_init = true;
        IEnumerator myEnumerator = Items.GetEnumerator();
        while (myEnumerator.MoveNext())
        {
            ListViewItem item = (ListViewItem)myEnumerator.Current;
            if (item != null)
            {
                item.Remove();
            }
        }
        m_init = false;
    }


    /* event handler: change value by mouse click */

    private void OnSelectedIndexChanged(object sender, System.EventArgs e)
    {
        if (m_init)
        {
            return;
        }
        SetCurrentItemWriteable();
    }

    /* event handler: change value by mouse click */

    private void OnClick(object sender, System.EventArgs e)
    {
        if (m_init)
        {
            return;
        }
        if (!m_textBox.Visible)
        {
            SetCurrentItemWriteable();
        }
    }

    /* event handler for keys in textbox */

    private void OnTextBoxKeyUp(object sender, KeyEventArgs e)
    {
        // Up/Down save then move, and Enter saves and hides. Navigation and modifier keys are
        // ignored; any other key ends the "<multiple>" state.
        switch (e.KeyCode)
        {
            case Keys.Up:
                SaveCurrentValue();
                JumpNextRowUp();
                break;
            case Keys.Down:
                SaveCurrentValue();
                JumpNextRowDown();
                break;
            case Keys.Enter:
                SaveCurrentValue();
                FinishEditing();
                break;
            case Keys.ShiftKey:
            case Keys.Escape:
            case Keys.PageUp:
            case Keys.PageDown:
            case Keys.Left:
            case Keys.Right:
            case Keys.Scroll:
            case Keys.Shift:
            case Keys.Alt:
                break;
            default:
                SetCurrentValueMultiple(false);
                break;
        }
    }

    protected void OnTextBoxKeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
    {
        // Characters that KeyPassed rejects are marked handled, so they are never inserted.
        e.Handled = !XmlStringValueController.KeyPassed(e.KeyChar);
    }

    private void OnLeave(object sender, System.EventArgs e)
    {
        // Saves and hides the box but leaves m_lastRow set.
        SaveCurrentValue();
        m_textBox.Hide();
    }
}
