/*
 * Presents two text boxes as a nullable integer range. Reading a bound parses its box and gives
 * null when the text is not a whole number. Writing a bound fills the box with the number, or
 * empties it for null.
 */
using System.Windows;
using System.Windows.Controls;

namespace VS802_Update
{
    /// <summary>
    /// MtAreaControl.xaml 的交互逻辑
    /// </summary>
    public partial class MtAreaControl : UserControl
    {
        public MtAreaControl()
        {
            InitializeComponent();
        }


        public int? AreaStart
        {
            get
            {
                int value;
                // Empty text, letters such as "abc" or a value past int range such as
                // "99999999999" all fail here and give null.
                if (int.TryParse(txtStart.Text, out value))
                {
                    return value;
                }
                return null;
            }
            set
            {
                // A null value formats as an empty string.
                txtStart.Text = string.Format("{0}", value);
            }
        }

        public int? AreaEnd
        {
            get
            {
                int value;
                if (int.TryParse(txtEnd.Text, out value))
                {
                    return value;
                }
                return null;
            }
            set
            {
                // As with the start bound, null empties the box.
                txtEnd.Text = string.Format("{0}", value);
            }
        }
    }
}
