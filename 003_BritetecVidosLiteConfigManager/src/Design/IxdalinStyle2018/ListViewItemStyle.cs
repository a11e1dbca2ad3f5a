/*
 * Styles one list item from its item type and from a selection state kept in step with the owning
 * ListItem. Colors come from a three-level table: the item type picks a set of rows, the style
 * state picks a row, and entry 2 of that row is the border color. A style change is raised when
 * SetColors replaces the table, when ItemType changes and on each selection event. Titles share
 * one static bold font, while other types use the text-box font, padding and label layout
 * inherited from TextBoxStyle.
 */
using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.LayoutManagement;

namespace Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018
{
    public class ListViewItemStyle : TextBoxStyle
    {
        public enum ItemTypeEnum
        {
            Title,
            Item,
            /// <summary>
            /// SubItem takes Item's value 1, so both get the same colors and borders, and TabItem
            /// continues from it at 2.
            /// </summary>
            SubItem = Item,
            TabItem,
            Action,
            Link
        }

        private ItemTypeEnum m_itemType = ItemTypeEnum.Item;
        public ItemTypeEnum ItemType
        {
            get { return m_itemType; }
            set
            {
                // Setting the current type again raises no style change; because the field starts
                // as Item, constructing with Item raises none either.
                if (value != m_itemType)
                {
                    m_itemType = value;
                    SendStyleChanged();
                }
            }
        }

        /// <summary>
        /// Has one row per style state, with four colors each; BorderColor reads entry 2.
        /// </summary>
        static public Color[][] DarkThemeItemColorTable = new Color[][]
        {
                new Color[] { IxdalinColors2.IxdalinDarkGray,      IxdalinColors2.IxdalinWhite,      Color.FromArgb(0x0d, IxdalinColors2.IxdalinWhite), IxdalinColors2.IxdalinWhite },
                new Color[] { IxdalinColors2.IxdalinDarkGray,      IxdalinColors2.IxdalinWhite,      IxdalinColors2.IxdalinLightGray, Color.FromArgb(0xff, 0x06, 0x8e, 0xc0) },
                new Color[] { IxdalinColors2.IxdalinDarkGrayB50,   IxdalinColors2.IxdalinLightGray,  IxdalinColors2.IxdalinDarkGrayB75, Color.FromArgb(0xff, 0x06, 0x8e, 0xc0) },
                new Color[] { IxdalinColors2.IxdalinDarkGray,      IxdalinColors2.IxdalinLightGrayB25,      Color.FromArgb(0x0d, IxdalinColors2.IxdalinWhite), IxdalinColors2.Transparent },
                new Color[] { Color.FromArgb(0xff, 0x52, 0x5e, 0x6c),  IxdalinColors2.IxdalinLightGrayW75,     Color.FromArgb(0x0d, IxdalinColors2.IxdalinWhite), IxdalinColors2.Transparent },
        };

        /// <summary>
        /// Entry 2 is Transparent in every row, so items using this table get a transparent border
        /// color.
        /// </summary>
        static public Color[][] ExpertItemColorTable = new Color[][]
        {
                new Color[] { Color.FromArgb(0xff, 0x3E, 0x47, 0x50),  IxdalinColors2.IxdalinLightBlue,   IxdalinColors2.Transparent, IxdalinColors2.IxdalinLightBlue },
                new Color[] { Color.FromArgb(0xff, 0x3E, 0x47, 0x50),  IxdalinColors2.IxdalinWhite,       IxdalinColors2.Transparent, IxdalinColors2.IxdalinWhite },
                new Color[] { Color.FromArgb(0xff, 0x3E, 0x47, 0x50),  IxdalinColors2.IxdalinWhite,       IxdalinColors2.Transparent, IxdalinColors2.IxdalinWhite },
                new Color[] { Color.FromArgb(0xff, 0x52, 0x5e, 0x6c),  IxdalinColors2.IxdalinLightGrayW75,        IxdalinColors2.Transparent, IxdalinColors2.IxdalinLightGrayW75 },
                new Color[] { Color.FromArgb(0xff, 0x52, 0x5e, 0x6c),  IxdalinColors2.IxdalinLightGrayW75,        IxdalinColors2.Transparent, IxdalinColors2.IxdalinLightGrayW75 },
        };

        /// <summary>
        /// This is indexed by ItemType, and the same table fills slots 0 and 1, so titles and items
        /// look alike under it.
        /// </summary>
        static public Color[][][] DarkColorTable = new Color[][][] {
            DarkThemeItemColorTable,
            DarkThemeItemColorTable,
        };

        static public Color[][][] ExpertColorTable = new Color[][][] {
            ExpertItemColorTable,
            ExpertItemColorTable,
        };

        private Color[][][] m_colors = ColorScheme.ListViewDefaultColorTable;
        public override Color[][] Colors
        {
            get { return m_colors[(int)ItemType]; }
        }

        public override Color BorderColor
        {
            get
            {
                var state = (int)GetStyleState();
                Color borderColor = Color.Empty;
                // A state beyond the table, or a row with fewer than three colors, gives
                // Color.Empty rather than an index error.
                if (Colors.Length > state && Colors[state].Length > 2)
                {
                    borderColor = Colors[state][2];
                }
                return borderColor;
            }
        }

        static private FontInfo s_contentFont;
        public override FontInfo FontContent
        {
            get
            {
                // The bold title font is built once and shared by all instances through a static
                // field, using the size of the first title that asks for it; titles get that font,
                // other items the base content font.
                if (ItemType == ListViewItemStyle.ItemTypeEnum.Title && s_contentFont == null)
                {
                    var oilX = 0;
                    var oilYB = 0;
                    s_contentFont = new FontInfo(IxdalinFontsScaled.GetFont(ColorScheme.DefaultFont, FontStyle.Bold, s_fontSize[m_size], out oilX, out oilYB), oilX, oilYB);
                }
                return ItemType == ListViewItemStyle.ItemTypeEnum.Title ? s_contentFont : base.FontContent;
            }
        }

        public override BorderInfo[] Borders
        {
            get
            {
                BorderInfo[] borders = new BorderInfo[4];

                // SubItem passes this test too, since it has Item's value; every other type gets
                // four empty entries.
                if (ItemType == ItemTypeEnum.Item || ItemType == ItemTypeEnum.TabItem)
                {
                    var b = new BorderInfo(BorderStyle.FixedSingle, BorderColor);
                    // Entry 1 is filled only while hovered and entry 3 always, both with the
                    // current state's border color.
                    if (m_state.HasFlag(State.Hover))
                    {
                        borders[1] = b;
                    }
                    borders[3] = new BorderInfo(BorderStyle.FixedSingle, BorderColor);
                    return borders;
                }

                return new BorderInfo[4];
            }
        }
        public ListViewItemStyle(ItemTypeEnum type, ListItem ixdalinControl, IxdalinStyle.Size size)
            : base(ixdalinControl, size)
        {
            // The ListItem parameter supplies SelectionChanged, which keeps this style's Selected
            // flag matching the item from construction onward.
            ixdalinControl.SelectionChanged += OnSelectionChanged;
            ItemType = type;
        }

        internal void SetColors(Color[][][] colors)
        {
            // The caller's table is stored as given, and Colors indexes it on the next read.
            m_colors = colors;
            SendStyleChanged();
        }

        internal void OnSelectionChanged(ListItem item, ListItem.SelectedEventArgs e)
        {
            // A null item is ignored; otherwise the Selected flag is set or cleared to match
            // item.Selected, and a style change is raised even when the flag did not change.
            if (item != null)
            {
                if (item.Selected)
                    m_state |= State.Selected;
                else
                    m_state &= ~State.Selected;
                SendStyleChanged();
            }
        }
    }
}
