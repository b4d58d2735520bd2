/*
 * A user control that wraps a single combo box filled from a list string. Setting Lista parses the
 * string with Funcoes.ListaToList into value/text pairs, loads them into a DataTable keyed on
 * value, and binds the combo to that table. Chave returns the selected value, or the last key
 * assigned while nothing is selected, and assigning it selects the matching row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

namespace JalroMex
{
    public partial class esel : UserControl
    {
        /// <summary>
        /// The primary key on "value" means a list with a repeated value makes Rows.Add throw a
        /// ConstraintException.
        /// </summary>
        DataTable dt;

        public esel()
        {
            InitializeComponent();
            //
            // carrega a datatable
            //
            dt = new DataTable();
            dt.Columns.Add(new DataColumn("value", typeof(Object)));
            dt.Columns.Add(new DataColumn("text", typeof(string)));
            DataColumn[] pk = new DataColumn[1];
            pk[0] = this.dt.Columns["value"];
            dt.PrimaryKey = pk;
        }

        private string mvChave = "";
        private string mvLista = "";

        private void esel_Click(object sender, EventArgs e)
        {

        }

        public string Chave
        {
            get
            {
                // With nothing selected (index -1), the getter falls back to the stored key, so a
                // key set before the list loads can still be read.
                if (comboSel.SelectedIndex >= 0)
                    return (string)(comboSel.SelectedValue);
                else
                    return mvChave;
            }
            set
            {
                mvChave = value;
                // An empty key leaves the current selection unchanged.
                if (mvChave.Length > 0)
                    comboSel.SelectedValue = mvChave;
            }
        }

        public ComboBox m_ctrl
        {
            get
            {
                return comboSel;
            }
        }

        public string Texto
        {
            get
            {
                return comboSel.Text;
            }
        }

        public string Lista
        {
            get
            {

                return mvLista;
            }
            set
            {
                // The list is reloaded on every assignment, even when the text is unchanged.
                mvLista = value;
                LoadLista();

            }
        }
        private void esel_Resize(object sender, EventArgs e)
        {
            this.Height = comboSel.Height;
            this.Width = comboSel.Width;
        }

        private void LoadLista()
        {
            // A null or empty list keeps the rows already loaded.
            if (mvLista == null) return;
            if (mvLista.Length == 0) return;

            List<struct_Lista> lts = Funcoes.ListaToList(mvLista);
            // Old rows are cleared so each assignment replaces the contents rather than appending
            // to them.
            dt.Rows.Clear();

            for (int x = 0; x < lts.Count; x++)
            {
                dt.Rows.Add(lts[x].Value, lts[x].Texto);
            }

            comboSel.DataSource = dt;
            // The first entry is selected by default after binding.
            comboSel.SelectedIndex = 0;
            comboSel.DisplayMember = "text";
            comboSel.ValueMember = "value";
        }


    }
}
