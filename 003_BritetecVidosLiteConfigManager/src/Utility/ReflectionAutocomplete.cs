/*
 * Gives a FilterCombobox a drop-down of suggested RCP property names taken from
 * PropertySolver.ReflectionList. Each text change rebuilds a sorted ListBox placed under the combo
 * from the matching keys and full names, then shows it with the first item selected. The arrow
 * keys move the selection, Tab or a click writes the chosen name into the combo, and Escape or
 * Enter hide the list. m_listBoxPropertiesEventLock stops programmatic selection changes from
 * writing text back, and the combo's ignoreEnter flag is raised while the list is open. Losing
 * focus hides the list through a one-second timer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;
using PropertyDescriptor = System.ComponentModel.PropertyDescriptor;
using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.DBControls;

/// <summary>
/// ReflectionAutocomplete.cs - è questa classe fornisce gli autocomplete suggetions per il campo di testo usato per editare i parametri RCP 
/// </summary>
namespace Britetec.VidosLite.ConfigManager.Utility
{
	#region Autocomplete


	/// <summary>
	/// ReflectionAutocomplete è questa classe fornisce gli autocomplete suggetions per il campo di testo usato per editare i parametri RCP 
	/// </summary>
	public class ReflectionAutocomplete : IReflectionAware
	{
		#region Attributes

		/// <summary>
		/// FilterCombobox riferinento
		/// </summary>
		FilterCombobox m_comboBoxSearch; 

		/// <summary>
		/// The suggestion list; it is created here and disposed by this class.
		/// </summary>
		ListBox m_listBoxProperties;

		/// <summary>
		/// disabilita il event listener quando il contenuto viene cambiato
		/// </summary>
		bool m_listBoxPropertiesEventLock;

		/// <summary>
		/// Acts as a one-shot hide delay: it is started on focus loss and stopped by its own
		/// handler or when new suggestions appear.
		/// </summary>
		System.Timers.Timer m_listBoxPropertiesTimer;

		
		Control m_listBoxPropertiesParent;

		/// <summary>
		/// IRootAutocompleteFilter è la root 
		/// </summary>
		Type m_rootType = typeof(IRootAutocompleteFilter);
		
		#endregion

		#region Construction Destruction

		/// <summary>
		/// Inizializza la classe Reflection Autocomplete
		/// </summary>
		public ReflectionAutocomplete(FilterCombobox comboBoxSearch)
		{
			// The combo must already have a Parent, because the list is added to the parent's
			// Controls. The list is sized and placed once here and then follows the combo's
			// SizeChanged and LocationChanged events.
			this.m_comboBoxSearch = comboBoxSearch;

			// Add the event handlers

			this.m_comboBoxSearch.TextChanged += 
				new EventHandler(OnComboBoxSearch_TextChanged);

			this.m_comboBoxSearch.PreviewKeyDown += 
				new PreviewKeyDownEventHandler(OnComboBoxSearch_PreviewKeyDown);

			this.m_comboBoxSearch.KeyDown += 
				new KeyEventHandler(OnComboBoxSearch_KeyDown);

			this.m_comboBoxSearch.LostFocus += new EventHandler(OnComboBoxSearch_LostFocus);

			this.m_comboBoxSearch.LocationChanged += new System.EventHandler(OnLocationChanged);

			this.m_comboBoxSearch.SizeChanged += new System.EventHandler(OnCBSizeChanged);
			// create a new listbox
			this.m_listBoxProperties = new ListBox();
			this.m_listBoxProperties.Name = "m_listBoxProperties";
			this.m_listBoxProperties.TabIndex = 0;
			// Sorted, so suggestions appear alphabetically whatever order the dictionary returns
			// them in.
			this.m_listBoxProperties.Sorted = true;
			ListBoxVisible = false;
            this.m_listBoxProperties.Font = this.m_comboBoxSearch.Font;

			this.m_listBoxProperties.SelectedIndexChanged +=
				new EventHandler(OnlistBoxProperties_SelectedIndexChanged);

			// add the listbox to the parent control
			this.m_comboBoxSearch.Parent.Controls.Add(this.m_listBoxProperties);

			OnCBSizeChanged(this, new EventArgs());

			this.m_listBoxPropertiesTimer = new System.Timers.Timer();
			this.m_listBoxPropertiesTimer.Interval = 1000;
			// With a SynchronizingObject, the Elapsed handler is marshalled through that object
			// instead of running on a thread-pool thread.
			this.m_listBoxPropertiesTimer.SynchronizingObject = Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceManager.SynchronizingObject;
			this.m_listBoxPropertiesTimer.Elapsed += 
				new ElapsedEventHandler(this.ListBoxPropertiesTimerEventProcessor);
		}

        void OnCBSizeChanged(object sender, EventArgs e)
        {
            // The width follows the combo; the height is fixed at REM(15).
            this.m_listBoxProperties.Size = new Size(m_comboBoxSearch.Width, Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.WinUtil.REM(15));
            OnLocationChanged(sender, e);
        }

		void OnLocationChanged(object sender, EventArgs e) 
		{
            // Places the list at the combo's left edge, REM_3_0 below its top.
            this.m_listBoxProperties.Location = new Point(m_comboBoxSearch.Left, m_comboBoxSearch.Top + Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.WinUtil.REM_3_0);
		}

		#region IDisposable Members

		/// <summary>
		/// Rimozione dei riferimenti nella classe necessari per il funzionamento della funzionalità autocomplete 
		/// </summary>
		public void Dispose()
		{
			// Each -= builds a new delegate, which still removes the handler because delegates
			// compare equal by target and method.
			this.m_listBoxPropertiesTimer.Stop();
			if (this.m_comboBoxSearch != null)
			{
				// Remove handlers

				this.m_comboBoxSearch.TextChanged -= 
					new EventHandler(OnComboBoxSearch_TextChanged);

				this.m_comboBoxSearch.PreviewKeyDown -= 
					new PreviewKeyDownEventHandler(OnComboBoxSearch_PreviewKeyDown);

				this.m_comboBoxSearch.KeyDown -= 
					new KeyEventHandler(OnComboBoxSearch_KeyDown);

				this.m_comboBoxSearch.LostFocus -= new EventHandler(OnComboBoxSearch_LostFocus);

				this.m_comboBoxSearch.LocationChanged -= new System.EventHandler(OnLocationChanged);

				this.m_comboBoxSearch.SizeChanged -= new System.EventHandler(OnCBSizeChanged);

				this.m_comboBoxSearch = null;
			}

			if (this.m_listBoxProperties != null)
			{
				this.m_listBoxProperties.SelectedIndexChanged -= 
					new EventHandler(OnlistBoxProperties_SelectedIndexChanged);
				
				this.m_listBoxProperties.Dispose();
				this.m_listBoxProperties = null;
			}
		}		
		#endregion

		#endregion

		#region Methods

		/// <summary>
		/// Returns "?" unchanged, the selected substring when a selection exists, or otherwise the
		/// whole text. For example, text "Video.Bitrate" with SelectionStart 6 and SelectionLength
		/// 7 gives "Bitrate". A selection running past the end of the text gives an empty string,
		/// which TextChanged treats as nothing to suggest.
		/// </summary>
		string GetCurrentProperties()
		{
			string text = m_comboBoxSearch.Text; 
			
			if (text == "?")
				return text;
            // if the combobox has a range selected then get that one
             if (m_comboBoxSearch.SelectionStart >= 0 
                && m_comboBoxSearch.SelectionLength > 0)
            {
                if (text.Length < (m_comboBoxSearch.SelectionStart + m_comboBoxSearch.SelectionLength))
                    return string.Empty;
               try {
                    text = text.Substring(m_comboBoxSearch.SelectionStart, 
                        m_comboBoxSearch.SelectionLength);
                }
                catch (Exception) {
                    return text;
                }

                return text;
            }

            return text;
        }

		#region IReflectionAware Members
		/// <summary>
		/// Adding the list to another parent's Controls moves it there from the combo's parent.
		/// </summary>
		public void SetParent(Control parent)
		{
			m_listBoxPropertiesParent = parent;
			parent.Controls.Add(m_listBoxProperties);
		}
		#endregion

		/// <summary>
		/// Replaces the selected range with toSet and puts the caret after it; with no selection,
		/// or with text "?", the whole text is replaced. For example, text "ab.cd.ef" with a
		/// selection starting at 3 of length 2 gives before "ab." and after ".ef", so toSet "X"
		/// yields "ab.X.ef" with the caret at 4.
		/// </summary>
		void ReplaceCurrentProperty(string toSet)
		{
			if (toSet.Length == 0)
				return;

			int length = m_comboBoxSearch.SelectionLength;
			int selectionStart = m_comboBoxSearch.SelectionStart;

			int selectionEnd = length + selectionStart;


			string text = m_comboBoxSearch.Text;
			if (text == "?" || length == 0)
			{
				m_comboBoxSearch.SetText(toSet, toSet.Length);
				return;
			}

			string before = "";
			string after = "";
			// A selection starting at 0 leaves before empty, and one reaching the end of the text
			// leaves after empty.
			if (selectionStart > 0 && selectionStart < text.Length)
				before = text.Substring(0, selectionStart);

			if (selectionEnd > 0 && selectionEnd < text.Length)
				after = text.Substring(selectionEnd, text.Length - selectionEnd);

			string newText = before + toSet + after;
            m_comboBoxSearch.SetText(newText, before.Length + toSet.Length);
        }

		void ListBoxPropertiesTimerEventProcessor(Object myObject,
			ElapsedEventArgs myEventArgs) 
		{
			// Stopping first makes the timer fire only once per focus loss.
			this.m_listBoxPropertiesTimer.Stop();
			if (this.m_listBoxProperties != null)
			{
				this.ListBoxVisible = false;
			}
		}
		#endregion

		#region Events

		void OnComboBoxSearch_TextChanged(object sender, EventArgs e)
		{
			// The list is hidden first, so text with no matches leaves it closed.
			ListBoxVisible = false;
			
			string text = GetCurrentProperties();

			if (text.Length == 0)
			{
                return; 
			}

			IReadOnlyDictionary<string, ReflectionUtils.ReflectionProperty> var = 
				PropertySolver.ReflectionList.Properties;

			this.m_listBoxProperties.Items.Clear();

			// For "?" the list gets an empty entry, which sorts first and is ignored by
			// SelectedIndexChanged because its text is empty, followed by every key.
			if (text == "?")
				m_listBoxProperties.Items.Add(string.Empty);

			foreach (KeyValuePair<string,ReflectionUtils.ReflectionProperty> entry in var)
			{
				if (text == "?")
					m_listBoxProperties.Items.Add(entry.Key);
				else
				{
					// Lists keys that start with the typed text, ignoring case, but are not
					// exactly equal to it.
					if (entry.Key.StartsWith(text,StringComparison.InvariantCultureIgnoreCase) 
						&& text != entry.Key)
					{
						m_listBoxProperties.Items.Add(entry.Key);
					}

					// Full names are also offered when they differ from the key. After a trailing
					// dot only the remainder is listed: text "Video." with full name
					// "Video.Bitrate" lists "Bitrate", which SelectedIndexChanged later appends
					// back onto the text.
					if (entry.Value.FullName != entry.Key 
						&& entry.Value.FullName.StartsWith(text,StringComparison.InvariantCultureIgnoreCase))
					{
						if (text.EndsWith("."))
						{
							string propP = entry.Value.FullName.Substring(text.Length, entry.Value.FullName.Length - text.Length);
							// if the member name is te same as the current property type then
							// leve the member name
							if (propP != text)
								m_listBoxProperties.Items.Add(propP);
						}
						else if (text != entry.Value.FullName)
						{
							m_listBoxProperties.Items.Add(entry.Value.FullName);
						}
					}
				}
			}



			if (m_listBoxProperties.Items.Count >= 1)
			{
				m_listBoxPropertiesTimer.Stop();

				// The lock stops this programmatic selection from writing the first suggestion
				// into the combo.
				m_listBoxPropertiesEventLock = true;
				
				this.m_listBoxProperties.SelectedIndex = 0;

				m_listBoxPropertiesEventLock = false;

				this.ListBoxVisible = true;

				OnLocationChanged(this, new EventArgs());

				this.m_listBoxProperties.BringToFront();
				
				// The flag is raised at once, because ListBoxVisible sets it only after its delay.
				m_comboBoxSearch.ignoreEnter = true;
			}
		}

		bool ListBoxVisible 
		{
			set 
			{

				// ignoreEnter follows Visible only 100 ms later, from a continuation task. So
				// after Enter sets it true and closes the list, that Enter is still ignored by the
				// combo.
				Task.Delay(100)
					.ContinueWith(t =>
					{
						m_comboBoxSearch.ignoreEnter = value;
					});
				
				m_listBoxProperties.Visible = value;
			}
		}
		void OnComboBoxSearch_KeyDown(object sender, KeyEventArgs e)
		{
			// Keys are intercepted only while suggestions are shown.
			if (!m_listBoxProperties.Visible)
				return;

			switch (e.KeyCode)
			{

				// Enter only closes the list; it does not apply the highlighted item.
				case Keys.Return:
					e.Handled = true;
					m_comboBoxSearch.ignoreEnter = true;
                    ListBoxVisible = false;
                    break;
				
				case Keys.Up:
					e.Handled = true;
					// Movement stops at the first and last items, and the lock keeps the combo
					// text unchanged while browsing.
					if (m_listBoxProperties.SelectedIndex - 1 < 0)
						return;
					m_listBoxPropertiesEventLock = true;
					
					m_listBoxProperties.SelectedIndex--;

					m_listBoxPropertiesEventLock = false;
					break;
				
				case Keys.Down:
					e.Handled = true;
					if (m_listBoxProperties.SelectedIndex + 1 >= m_listBoxProperties.Items.Count)
						return;
					
					m_listBoxPropertiesEventLock = true;
					
					m_listBoxProperties.SelectedIndex++;
					m_listBoxPropertiesEventLock = false;
					break;

				// Tab applies the highlighted item.
				case Keys.Tab:
					e.Handled = true;

					m_comboBoxSearch.ignoreEnter = true;

					this.OnlistBoxProperties_SelectedIndexChanged(null, null);

					break;
				
				case Keys.Escape:
					e.Handled = true;
					ListBoxVisible = false;
					break;

			}
		}


		void OnComboBoxSearch_PreviewKeyDown(object sender, 
			PreviewKeyDownEventArgs e)
		{
			// Tab is handled here as well as in KeyDown. Applying an item hides the list, and
			// KeyDown acts only while the list is visible.
			if (e.KeyCode == Keys.Tab && m_listBoxProperties.Visible)
			{
				e.IsInputKey = false;
				this.OnlistBoxProperties_SelectedIndexChanged(null, null);
			}
		}


		void OnComboBoxSearch_LostFocus(object sender, EventArgs e)
		{
			// The list is hidden one second later unless new suggestions stop the timer first.
			this.m_listBoxPropertiesTimer.Start();
		}

		
		/// <summary>
		/// Runs when the user picks an item and is also called directly, with null arguments, on
		/// Tab. Changes made under the lock and the empty "?" entry are skipped.
		/// </summary>
		void OnlistBoxProperties_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (m_listBoxPropertiesEventLock)
				return;

			if (this.m_listBoxProperties.Text.Length == 0)
			{
                return;
			}

			// After a trailing dot, the item is a member remainder and is appended; otherwise it
			// replaces the current selection or the whole text.
			if (m_comboBoxSearch.Text.EndsWith("."))
			{
                var toSet = (m_comboBoxSearch.Text + m_listBoxProperties.Text);
                m_comboBoxSearch.SetText(toSet, toSet.Length);
			}
			else
			{
				ReplaceCurrentProperty(m_listBoxProperties.Text);
			}
			
			// Focus goes back to the combo so typing can continue.
			m_comboBoxSearch.Focus();
			
			this.ListBoxVisible = false;
		}

		#endregion
	}

	#endregion
}
