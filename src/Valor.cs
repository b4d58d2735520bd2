using System;
using System.Windows.Forms;

namespace JalroMex
{
    /// <summary>
    /// Campo numérico: Val mostra o número com Decimais casas e lê de volta o que foi escrito.
    /// </summary>
    public class Valor : System.Windows.Forms.TextBox
    {
        private int m_Decimais = 0;

        public Valor()
        {
            this.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
            this.TextAlign = HorizontalAlignment.Right;
        }

        public int Decimais
        {
            get { return m_Decimais; }
            set { m_Decimais = value; }
        }

        public double Val
        {
            get
            {
                double valor = 0;
                double.TryParse(Text.Trim(), out valor);
                return valor;
            }
            set
            {
                Text = value.ToString("F" + m_Decimais);
            }
        }
    }
}
