/*
 * Static-free helpers used by the forms: number parsing that falls back to zero, half-up rounding,
 * left padding, culture-independent conversion of doubles to and from dot-decimal text, a
 * busy-wait delay and a format-string builder. Each method uses only its arguments and the current
 * culture, so callers such as formEncomendas create an instance per use.
 */
using System;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Text;
using System.Globalization;

namespace JalroMex
{
    class cDiversos
    {
        /// <summary>
        /// Math.Round rounds ties to even by default, so a fractional part of exactly 0.5 is nudged
        /// up first: 2.5 with 0 decimals becomes 2.500000000001 and rounds to 3, not 2. Only a
        /// whole-number half is nudged; ties at later decimals keep Math.Round's default.
        /// </summary>
        public double ArredondaVal(double valor, int decimais)
        {
            double val = Math.Floor(valor);

            double frac = valor - val;

            if (frac == 0.5)
                valor = valor + 0.000000000001;

            return Math.Round(valor, decimais);
        }

        /// <summary>
        /// Parses the value's text with the current culture; null, DBNull (empty text) or anything
        /// unparseable yields 0, so a real 0 and a failure look the same.
        /// </summary>
        public double drdouble(object value)
        {
            double val = 0;

            try
            {
                val = double.Parse(value.ToString());
            }
            catch (Exception)
            {
                val = 0;
            }

            return val;
        }

        /// <summary>
        /// Same zero fallback as drdouble, for integers; a null ExecuteScalar result becomes 0.
        /// </summary>
        public int drint(object value)
        {
            int intVal = 0;

            try
            {
                intVal = int.Parse(value.ToString());
            }
            catch (Exception)
            {
                intVal = 0;
            }

            return intVal;
        }

        /// <summary>
        /// Left-pads with chr up to intComp characters: Zerar("42", 5, "0") gives "00042". Length
        /// is measured before trimming, and a value already long enough comes back untouched.
        /// </summary>
        public string Zerar(string strValue, int intComp, string chr)
        {
            string strRetorno = "";

            if (strValue.Length >= intComp)
            {
                return strValue;
            }
            int intDifer = intComp - strValue.Length;
            for (int i = 1; i <= intDifer; i++)
            {
                strRetorno = strRetorno + chr;
            }

            return strRetorno + strValue.Trim();
        }

        /// <summary>
        /// Digits and '-' are kept, the culture's decimal separator becomes '.', anything else such
        /// as group separators is dropped: in a comma culture "1234,5" becomes "1234.5".
        /// </summary>
        public string CurrToSQL(double value)
        {
            string valor = value.ToString();
            string sepDecimal = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;

            System.Text.StringBuilder strNewValue = new System.Text.StringBuilder();

            foreach (char chrChar in valor)
            {
                try
                {
                    int.Parse(chrChar.ToString());
                    strNewValue.Append(chrChar);
                }
                catch (Exception)
                {
                    if (chrChar == '-')
                    {
                        strNewValue.Append(chrChar);
                    }
                    else
                    {
                        if (chrChar.ToString() == sepDecimal)
                            strNewValue.Append(".");
                    }
                }
            }
            
            return strNewValue.ToString();
        }

        /// <summary>
        /// Reverse of CurrToSQL: '.' becomes the culture's separator before parsing. value must not
        /// be null, since Trim runs outside the try; empty or unparseable text gives 0.
        /// </summary>
        public double SQLToCurr(string value)
        {
            double val = 0;

            string valor = value.Trim();

            string sepDecimal = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;

            System.Text.StringBuilder strNewValue = new System.Text.StringBuilder();

            foreach (char chrChar in valor)
            {
                try
                {
                    int.Parse(chrChar.ToString());
                    strNewValue.Append(chrChar);
                }
                catch (Exception)
                {
                    if (chrChar == '-')
                    {
                        strNewValue.Append(chrChar);
                    }
                    else
                    {
                        if (chrChar.ToString() == ".")
                            strNewValue.Append(sepDecimal);
                    }
                }
            }

            try
            {
                val = double.Parse(strNewValue.ToString());
            }
            catch (Exception)
            {
                val = 0;
            }
            return val;
        }

        /// <summary>
        /// Busy-waits on the clock, blocking the calling thread and its message loop for the whole
        /// delay.
        /// </summary>
        public void Espera(double milisecs)
        {
            DateTime inicio = System.DateTime.Now;
            TimeSpan milis;

            do
            {
                milis = System.DateTime.Now - inicio;

            } while (milis.TotalMilliseconds < milisecs);

        }

        /// <summary>
        /// For 2 decimals this gives "#,###,###,##0.00".
        /// </summary>
        public string CriaFormatDecimais(int decimais)
        {
            return string.Format("#,###,###,##0.{0}", new String('0', decimais));
        }
    }

}
