/*
 * Keeps string key/text pairs in insertion order and binds them to WinForms list controls, with
 * Value shown and Key as the value member. The static helpers read and select items in controls
 * that are filled this way. Each helper casts every item to DictionaryEntry, and enum keys are
 * stored and matched as their numeric text, so Add and SelectByKey agree.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

using System.Windows.Forms;

namespace ZalvoTo.Libreria
{
    [CLSCompliant(true)]
    public class Dictionary
    {
        /// <summary>
        /// Each entry's key is the item key and its value the display text; the Add overloads take
        /// text first but store key first.
        /// </summary>
        private OrderedDictionary _source;

        public int Count
        {
            get { return _source.Count; }
        }

        /// <summary>
        /// Returns the display text at that position.
        /// </summary>
        public string this[int index]
        {
            get
            {
                return _source[index].ToString();
            }
        }

        /// <summary>
        /// Looking up a missing key gives null, and ToString then throws NullReferenceException.
        /// </summary>
        public string this[string key]
        {
            get
            {
                return _source[key].ToString();
            }
        }

        /// <summary>
        /// Copying into string[] needs string keys. Entries taken from a control keep their
        /// original key objects, so a non-string key makes the copy throw.
        /// </summary>
        public string[] Keys
        {
            get
            {
                var result = new string[_source.Keys.Count];
                _source.Keys.CopyTo(result, 0);
                return result;
            }
        }

        public string[] Values
        {
            get
            {
                var result = new string[_source.Values.Count];
                _source.Values.CopyTo(result, 0);
                return result;
            }
        }

        public bool KeyExists(string key)
        {
            return _source.Contains(key);
        }

        
        
        public Dictionary()
        {
            _source = new OrderedDictionary();
        }

        /// <summary>
        /// Reads each item as a DictionaryEntry while the control is disabled, then restores its
        /// Enabled state. A non-DictionaryEntry item throws InvalidCastException, and a repeated
        /// key throws ArgumentException from OrderedDictionary. Other ListControl types leave the
        /// dictionary empty.
        /// </summary>
        public Dictionary(ListControl control)
            :this()
        {
            bool canUpdate = control.Enabled;
            control.Enabled = false;
            if(control is ComboBox)
            {
                ComboBox c = (ComboBox)control;
                ComboBox.ObjectCollection c2 = c.Items;
                for (int i = 0; i < c2.Count; i++)
                {
                    System.Collections.DictionaryEntry entry = (System.Collections.DictionaryEntry)c2[i];
                    _source.Add(entry.Key, entry.Value);
                }
            }
            else if (control is CheckedListBox)
            {
                CheckedListBox c = (CheckedListBox)control;
                CheckedListBox.ObjectCollection c2 = c.Items;
                for (int i = 0; i < c2.Count; i++)
                {
                    System.Collections.DictionaryEntry entry = (System.Collections.DictionaryEntry)c2[i];
                    _source.Add(entry.Key, entry.Value);
                }
            }
            else if (control is ListBox)
            {
                ListBox c = (ListBox)control;
                ListBox.ObjectCollection c2 = c.Items;
                for (int i = 0; i < c2.Count; i++)
                {
                    System.Collections.DictionaryEntry entry = (System.Collections.DictionaryEntry)c2[i];
                    _source.Add(entry.Key, entry.Value);
                }
            }
            control.Enabled = canUpdate;
        }

        public void Clear()
        {
            _source.Clear();
        }

        /// <summary>
        /// A negative index appends; otherwise the pair is inserted at that position. An index past
        /// Count throws, and a duplicate key throws ArgumentException.
        /// </summary>
        private void _add(string key, string value, int index=-1)
        {
            if (index < 0) _source.Add(key, value);
            else _source.Insert(index, key, value);
        }

        public void Add(string text, string key)
        {
            _add(key, text);
        }

        /// <summary>
        /// The text is also the key, so adding the same text twice throws.
        /// </summary>
        public void Add(string text)
        {
            this.Add(text, text);
        }

        public void Add(int text)
        {
            this.Add(text.ToString());
        }

        public void Add(string text, int key)
        {
            this.Add(text, key.ToString());
        }

        /// <summary>
        /// Keys use the enum's number, for example "2", which matches how GetIndexByKey and
        /// SelectByKey build their lookup key.
        /// </summary>
        public void Add(string text, System.Enum key)
        {
            this.Add(text, key.ToString("D"));
        }

        /// <summary>
        /// Index 0 puts the item first. Two inserts with the default "" key collide on the second
        /// one.
        /// </summary>
        public void Insert(string text, string key="", int index=0)
        {
            _add(key, text, index);
        }

        public void Insert(string text, int key, int index = 0)
        {
            _add(key.ToString(), text, index);
        }

        /// <summary>
        /// Binds the inner ComboBox of the strip item. An empty dictionary changes nothing, so the
        /// control keeps its earlier items.
        /// </summary>
        public void Load(ref ToolStripComboBox control)
        {
            if (this.Count > 0)
            {
                bool canUpdate = control.Enabled;
                control.Enabled = false;
                control.ComboBox.DataSource = new BindingSource(_source, null);
                control.ComboBox.DisplayMember = "Value";
                control.ComboBox.ValueMember = "Key";
                control.Enabled = canUpdate;
            }
        }

        /// <summary>
        /// Shared by the ComboBox, ListBox and CheckedListBox overloads, each of which passes
        /// itself as a ListControl.
        /// </summary>
        private void Load(ref ListControl control)
        {
            if (this.Count > 0)
            {
                bool canUpdate = control.Enabled;
                control.Enabled = false;
                control.DataSource = new BindingSource(_source, null);
                control.DisplayMember = "Value";
                control.ValueMember = "Key";
                control.Enabled = canUpdate;
            }
        }

        public void Load(ref ComboBox control)
        {
            ListControl c = control;
            Load(ref c);
        }

        public void Load(ref ListBox control)
        {
            ListControl c = control;
            Load(ref c);
        }

        public void Load(ref CheckedListBox control)
        {
            ListControl c = control;
            Load(ref c);
        }

        /// <summary>
        /// The fallback goes through Convert.ToString, so a null default gives "". The selected
        /// item must be a DictionaryEntry.
        /// </summary>
        public static string GetSelectedKey(ComboBox control, object default_value = null)
        {
            string result = Convert.ToString(default_value);

            if (control.SelectedItem != null)
            {
                System.Collections.DictionaryEntry entry = (System.Collections.DictionaryEntry)control.SelectedItem;
                result = entry.Key.ToString();
            }
            return result;
        }

        /// <summary>
        /// Keys are compared as exact text, so an int 5 matches "5" and an enum matches its number.
        /// It returns the first matching index, or -1 when none matches.
        /// </summary>
        public static int GetIndexByKey(ComboBox control, Object key)
        {
            int result = -1;
            string _key = "";
            if (key is System.Enum)
            {
                _key = ((Enum)key).ToString("D");
            }
            else
            {
                _key = key.ToString();
            }
            System.Windows.Forms.ComboBox.ObjectCollection co = control.Items;
            for (int i = 0; i < co.Count; i++)
            {
                if (((System.Collections.DictionaryEntry)co[i]).Key.ToString() == _key)
                {
                    result = i;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Select control index for specified key; ritorna -1 in caso di non successo
        /// </summary>
        /// <param name="control"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static int SelectByKey(ref ComboBox control, Object key, bool disabling=true)
        {
            // Only the first matching item is selected. With no match, the selection is left
            // unchanged and -1 is returned. With disabling, the control is disabled during the
            // change and its earlier Enabled state is restored afterward.
            int result = -1;
            string _key = "";
            if (key is Enum)
            {
                _key = ((Enum)key).ToString("D");
            }
            else
            {
                _key = key.ToString();
            }
            bool canUpdate = control.Enabled;
            if (disabling) control.Enabled = false;
            System.Windows.Forms.ComboBox.ObjectCollection co = control.Items;
            for (int i = 0; i < co.Count; i++)
            {
                if (((System.Collections.DictionaryEntry)co[i]).Key.ToString() == _key)
                { 
                    control.SelectedIndex = i;
                    result = i;
                    break;
                }
            }
            if (disabling) control.Enabled = canUpdate;
            return result;
        }

        /// <summary>
        /// Select control index for specified key; ritorna -1 in caso di non successo
        /// </summary>
        /// <param name="control"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static int SelectByKey(ref CheckedListBox control, Object key, bool value, bool disabling=true)
        {
            // Sets the check state of the first matching item to value and leaves every other
            // item's check state as it was; -1 means no item matched.
            int result = -1;
            string _key = "";
            if (key is Enum)
            {
                _key = ((Enum)key).ToString("D");
            }
            else
            {
                _key = key.ToString();
            }
            bool canUpdate = control.Enabled;
            if (disabling) control.Enabled = false;
            System.Windows.Forms.CheckedListBox.ObjectCollection co = control.Items;
            for (int i = 0; i < co.Count; i++)
            {
                if (((System.Collections.DictionaryEntry)co[i]).Key.ToString() == _key)
                {
                    control.SetItemChecked(i, value);
                    result = i;
                    break;
                }
            }
            if (disabling) control.Enabled = canUpdate;
            return result;
        }

        /// <summary>
        /// Returns keys of checked items in list order, or an empty list when none is checked.
        /// </summary>
        public static List<string> GetSelectedKeys(CheckedListBox control)
        {
            List<string> result = new List<string>();
            CheckedListBox.ObjectCollection items = control.Items;
            for (int i = 0; i < items.Count; i++)
            {
                if (control.GetItemChecked(i) == true)
                {
                    System.Collections.DictionaryEntry entry = (System.Collections.DictionaryEntry)items[i];
                    result.Add(entry.Key.ToString());
                }
            }
            return result;
        }
    }
}
