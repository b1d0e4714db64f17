using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace ZalvoTo.Libreria
{
    /// <summary>
    /// Componente per la cattura degli HotKey.
    /// </summary>
    [CLSCompliant(true)]
    public class Hotkey
    {
        #region Classe Item

        /// <summary>
        /// Records what was registered, so Unregister can release every id.
        /// </summary>
        private class Item
        {
            public int modifiers;
            public int key;
            public int id;
            
            public Item() { }
        }

        #endregion

        #region Classe Combination

        /// <summary>
        /// Classe Combination.
        /// </summary>
        public class Combination
        {
            Keys _key;
            bool _ctrl, _alt, _shift, _win;
            int _modifiers;

            /// <summary>
            /// Key catturata.
            /// </summary>
            public Keys Key { get { return _key; } }
            /// <summary>
            /// Control catturato.
            /// </summary>
            public bool Ctrl { get { return _ctrl; } }
            /// <summary>
            /// Alt catturato.
            /// </summary>
            public bool Alt { get { return _alt; } }
            /// <summary>
            /// Shift catturato.
            /// </summary>
            public bool Shift { get { return _shift; } }
            /// <summary>
            /// Win catturato.
            /// </summary>
            public bool Win { get { return _win; } }

            /// <summary>
            /// ctor.
            /// </summary>
            /// <param name="m">Un oggetto di tipo System.Windows.Forms.Message.</param>
            public Combination(Message m)
            {
                // The lparam contains the key information so we convert it to a int to be able to process it.
                _key = (Keys)(((int)m.LParam >> 16) & 0xFFFF);
                // lParam carries the key in the high 16 bits and the modifier flags in the low 16.
                // For example, 0x00410003 gives key 0x41 with ALT and CTRL.
                _modifiers = ((int)m.LParam & 0xFFFF);

                _alt = CheckModifier(Modifiers.ALT);
                _ctrl = CheckModifier(Modifiers.CTRL);
                _shift = CheckModifier(Modifiers.SHIFT);
                _win = CheckModifier(Modifiers.WIN);
            }

            private bool CheckModifier(Modifiers modifier)
            {
                // True only when every bit of the flag is set.
                return (_modifiers & (int)modifier) == (int)modifier;
            }
        }
        #endregion

        private const int WIN_MSGID = 0x0312;

        [DllImport("user32.dll")]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, int fsModifiers, int vk);
        [DllImport("user32.dll")]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        private IntPtr hWnd;
        private List<Item> Data;

        /// <summary>
        /// Enum Modifiers.
        /// </summary>
        public enum Modifiers
        {
            /// <summary>
            /// Bit flags combined into one value for RegisterHotKey, e.g. CTRL with SHIFT gives
            /// 0x6.
            /// </summary>
            NONE = 0,
            /// <summary>
            /// Alt Key.
            /// </summary>
            ALT = 0x1,
            /// <summary>
            /// Ctrl Key.
            /// </summary>
            CTRL = 0x2,
            /// <summary>
            /// Shift Key.
            /// </summary>
            SHIFT = 0x4,
            /// <summary>
            /// Win Key.
            /// </summary>
            WIN = 0x8
        }


        public Hotkey(System.Windows.Forms.Form form)
        {
            // Reading Handle creates the window handle if needed. Every hotkey is tied to this
            // window.
            hWnd = form.Handle;
            Data = new List<Item>();
        }

        private bool AddItem(Keys key, int modifiers)
        {
            var item = new Item();
            item.modifiers = modifiers;
            item.key = (int)key;
            // The id puts the modifiers above the key, so each combination has its own on this
            // window, and Unregister uses the same id.
            item.id = (item.modifiers << 8) | item.key;
            // Only a registered item is kept, for Unregister to release.
            bool registered = RegisterItem(item);
            if (registered) Data.Add(item);
            return registered;
        }

        /// <summary>
        /// Aggiunge un HotKey.
        /// </summary>
        /// <param name="key">Keys.</param>
        /// <param name="modifiers">ZalvoTo.Libreria.Hotkey.Modifiers.</param>
        /// <returns>Bool.</returns>
        public bool Add(Keys key, params Modifiers[] modifiers)
        {
            int mod = 0;
            foreach (var item in modifiers)
                mod += (int)item;
            return AddItem(key, mod);
        }

        private bool RegisterItem(Item item)
        {
            return RegisterHotKey(hWnd, item.id, item.modifiers, item.key);
        }

        /// <summary>
        /// Deregistra gli HotKey.
        /// </summary>
        /// <returns></returns>
        public bool Unregister() {
            bool result = true;
            foreach (var item in Data)
                result = !UnregisterHotKey(hWnd, item.id) ? false : result;
            Data.Clear();
            return result;
        }

        public static bool IsFired(int msgid)
        {
            // Only tells whether the id equals WIN_MSGID. The key and modifiers come from
            // Combination.
            return msgid == WIN_MSGID;
        }

    }
}
