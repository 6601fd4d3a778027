using System;
using System.Drawing;
using System.Windows.Forms;
using RENSALIN;

namespace Clicks_Manager {
    public partial class DlgRename : Form {
        public DlgRename() {
            InitializeComponent();
            Global.lng.ChangeControlTexts(Controls);
        }

        /// <summary>
        /// The other price lists' names; the new name may match none of them.
        /// </summary>
        public string[] Names;

        /// <summary>
        /// An empty name, or one another list has (ignoring case, as CheckDoubleName does), marks
        /// the box red and keeps the dialog open.
        /// </summary>
        private void btOK_Click(object sender, EventArgs e) {
            if (tbName.Text.Trim().Length == 0 || Array.Exists(Names, n => n.Equals(tbName.Text, StringComparison.InvariantCultureIgnoreCase)))
                tbName.BackColor = Color.Red;
            else
                DialogResult = DialogResult.OK;
        }
    }
}
