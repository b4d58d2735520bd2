/*
 * Parses delimited text into key and text collections, and spells a number out in Portuguese words
 * followed by a currency name. ListaToList and ListaToListDictionary both split their input on ';'
 * into entries and each entry on ':' into a key and a text, silently dropping entries that lack a
 * ':'. extenso right-aligns the value as a 12-character string of integer digits, decimal
 * separator and two cent digits. It then walks that string position by position, choosing each
 * word by the digit's place and appending group, joining and currency words between them.
 * struct_Lista carries ListaToList's entries, and BrowseColsProps holds two column flags.
 */
using System;
using System.Collections.Generic;

using System.Text;
using System.ComponentModel;
using System.Windows.Forms;


namespace JalroMex
{
    #region struct_Lista
    /// <summary>
    /// Key and display text pair. Being a struct, an element read from a List is a copy, so setting
    /// a property on it leaves the list entry unchanged.
    /// </summary>
    public struct struct_Lista
    {
        private object objValue;
        private string stexto;
        #region Value
        public object Value
        {
            get { return objValue; }
            set { objValue = value; }
        }
        #endregion
        #region Texto
        public string Texto
        {
            get { return stexto; }
            set { stexto = value; }
        }
        #endregion
    }

    #endregion
    /// <summary>
    /// Funções globais que devem estar em bibliotecas
    /// </summary>
    public static class Funcoes
    {
        /// <summary>
        /// Builds one struct_Lista per ';' entry, with the text before the first ':' as Value (a
        /// string) and the text up to any second ':' as Texto, so "a:b:c" gives Value "a" and Texto
        /// "b". An entry with no ':' makes subStr[1] throw, and the empty catch swallows that, so
        /// "1:A;x;2:B" gives two items in input order and "" gives an empty list. A null Lista
        /// throws before the try.
        /// </summary>
        public static List<struct_Lista> ListaToList(string Lista )
        {
            List<struct_Lista> listOut = new List<struct_Lista>();
            struct_Lista lstAux ;
            string[] SubStrings;
            string[] subStr ;
            int i;
            
            // A trailing ';' leaves an empty last piece, which the catch drops like any other
            // piece without ':'.
            SubStrings = Lista.Split(';');
            for (i = 0; i <= SubStrings.GetLength(0) - 1; i++)
            {
                if (SubStrings.Length > 0)
                {
                    try
                    {
                        subStr = SubStrings[i].Split(':');
                        lstAux = new struct_Lista();
                        lstAux.Value = subStr[0];
                        lstAux.Texto = subStr[1];
                        listOut.Add(lstAux);
                    }
                    catch
                    {
                    }
                }
            }

            return listOut;
        }
        #region ListaToListDictionary

        /// <summary>
        /// Converter uma string tipo "1:Pessoa1;2:Pessoa2" para list
        /// </summary>
        public static System.Collections.Specialized.ListDictionary ListaToListDictionary(string Lista)
        {
            
            // Splits exactly as ListaToList does, but keys and texts go into a ListDictionary.
            // ListDictionary.Add throws on a key already present and the catch swallows it, so
            // with duplicate keys the first wins: "1:A;1:B" keeps A under key 1.
            System.Collections.Specialized.ListDictionary listOut = new System.Collections.Specialized.ListDictionary();
            string[] SubStrings;
            string[] subStr ;
            int i;
            SubStrings = Lista.Split(';');
            for (i = 0; i <= SubStrings.GetLength(0) - 1; i++)
            {
                if (SubStrings.Length > 0)
                {
                    try
                    {
                        subStr = SubStrings[i].Split(':');
                        listOut.Add(subStr[0], subStr[1]);
                    }
                    catch
                    {
                    }
                }
            }
            return listOut;
        }

        #endregion
        #region Extenso

        /// <summary>
        /// Converter Número em extenso
        /// </summary>
        public static string extenso(double valor, string Cambio, string Sexo)
        {
            // valor=Número a converter, Cambio=Unidade de troca, Sexo=Adgetivo

            string[] um_singular = new string[10];
            // Each table is indexed by digit minus one: dezenas for tens, centenas for hundreds,
            // dez_singular[u-1] for eleven to nineteen, and um_singular for units, whose first two
            // words follow Sexo.
            string[] dezenas = new string[9];
            string[] centenas = new string[9];
            string[] dez_singular = new string[10];
            System.Text.StringBuilder componente = new System.Text.StringBuilder();

            // A digit branch sets blanco to 1 to suppress the connector that would follow that
            // digit (" e ", " Mil ", " Milhões " or the cent name). It is reset to 0 after every
            // digit.
            int blanco = 0;
            string inteiro = "";
            int espaco_iz = 0;
            string rem = "";
            string moeda_e = "";
            string moeda_m = "";
            string moeda_e_p = "";
            string moeda_m_p = "";
            string moeda_zero = "";

            // Definir consoante o tipo de valor a converter
            if (Cambio == "DOLARES")
            {
                moeda_e = " Cêntimo";
                moeda_e_p = " Cêntimos";
                moeda_m = " Dollar";
                moeda_m_p = " Dollars";
                moeda_zero = " Zero" + moeda_m_p;
            }
            if (Cambio == "EUROS")
            {
                moeda_e = " Cêntimo";
                moeda_e_p = " Cêntimos";
                moeda_m = " Euro";
                moeda_m_p = " Euros";
                moeda_zero = " Zero" + moeda_m_p;
            }
            if (Cambio == "ESCUDOS")
            {
                moeda_e = " Centavo";
                moeda_e_p = " Centavos";
                moeda_m = " Escudo";
                moeda_m_p = " Escudos";
                moeda_zero = " Zero" + moeda_m_p;
            }
            // An empty Cambio returns "" at once. Any other unmatched value keeps all currency
            // words empty, so the number is spelled with no unit names.
            if (Cambio == "")
            {
                return "";
            }


            if (Sexo == "M")
            {
                um_singular[0] = "Um";
                um_singular[1] = "Dois";
            }
            else
            {
                um_singular[0] = "Uma";
                um_singular[1] = "Duas";
            }
            um_singular[2] = "Três";
            um_singular[3] = "Quatro";
            um_singular[4] = "Cinco";
            um_singular[5] = "Seis";
            um_singular[6] = "Sete";
            um_singular[7] = "Oito";
            um_singular[8] = "Nove";
            um_singular[9] = "Zero";
            dezenas[0] = "Dez";
            dezenas[1] = "Vinte";
            dezenas[2] = "Trinta";
            dezenas[3] = "Quarenta";
            dezenas[4] = "Cinquenta";
            dezenas[5] = "Sessenta";
            dezenas[6] = "Setenta";
            dezenas[7] = "Oitenta";
            dezenas[8] = "Noventa";
            centenas[0] = "Cento";
            centenas[1] = "Duzentos";
            centenas[2] = "Trezentos";
            centenas[3] = "Quatrocentos";
            centenas[4] = "Quinhentos";
            centenas[5] = "Seiscentos";
            centenas[6] = "Setecentos";
            centenas[7] = "Oitocentos";
            centenas[8] = "Novecentos";
            dez_singular[0] = "Onze";
            dez_singular[1] = "Doze";
            dez_singular[2] = "Treze";
            dez_singular[3] = "Catorze";
            dez_singular[4] = "Quinze";
            dez_singular[5] = "Dezasseis";
            dez_singular[6] = "Dezassete";
            dez_singular[7] = "Dezoito";
            dez_singular[8] = "Dezanove";
            dez_singular[9] = "Dez";

            // verificar o separador decimal
            var sep_dec =System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

            // valor.ToString() and sep_dec both follow the current culture, so the separator
            // search matches the string's own decimal mark.
            rem = valor.ToString();

            // Operações para o tratamento dos centimos
            rem = rem.Trim();    // Eliminar espaços desnecessários
            int psep_dec = rem.IndexOf(sep_dec);
            // A whole number such as 42 gets the separator and "00" appended, giving "42,00" where
            // ',' is the separator.
            if (psep_dec < 0)
            {
                rem = rem + sep_dec + "00";
            }
            psep_dec = rem.IndexOf(sep_dec);        // Tratamento para 2 casas decimais
            int ncent = rem.Length - psep_dec - 1;
            if (ncent == 1)
            {
                rem = rem + "0";
            }
            // Extra decimals are cut, not rounded: with ',' as the separator, "3,456" becomes
            // "3,45".
            if (ncent > 2)
            {
                rem = rem.Substring(0, rem.IndexOf(sep_dec) + 3);
            }
            espaco_iz = rem.Length;

            // Left-pads with spaces to 12 characters. For values up to 999999999, positions 0-8
            // hold the millions, thousands and units groups three digits each, position 9 holds
            // the separator and positions 10-11 hold the cents. Every position test below relies
            // on this layout.
            for (int i = 0; i < (12 - espaco_iz); i++)
            {
                inteiro = inteiro + " ";
            }
            inteiro = inteiro + rem;
            blanco = 0;
            for (int i = 0; i <= 11; i++)
            {
                // Preenchimento dos compomentes
                if ((inteiro.Substring(i, 1) != " ") && (inteiro.Substring(i, 1) != sep_dec))
                {
                    // Preenchimento das Centenas
                    if ((i == 0) || (i == 3) || (i == 6))
                    {
                        // A hundreds digit of 1 reads "Cento" when more follows in its group and
                        // "Cem" for an exact hundred. At position 6 with higher digits present it
                        // becomes "e Cem", so 1100 reads "Mil e Cem".
                        if (inteiro.Substring(i, 1) == "1")
                        {
                            if (inteiro.Substring(i + 1, 2) != "00")
                                componente.Append(centenas[Convert.ToInt32(inteiro.Substring(i, 1)) - 1]);
                            else
                            {
                                if ((i == 6) && inteiro.Substring(0, 6) != "      ")
                                {
                                    componente.Append("e Cem");
                                    blanco = 1;
                                }
                                else
                                {
                                    componente.Append("Cem");
                                    blanco = 1;
                                }
                            }
                        }
                        else
                        {
                            // A zero hundreds digit, or a hundreds digit followed by "00", sets
                            // blanco so no " e " follows.
                            if (inteiro.Substring(i, 1) != "0")
                            {
                                componente.Append(centenas[Convert.ToInt32(inteiro.Substring(i, 1)) - 1]);
                                if (inteiro.Substring(i + 1, 2) == "00")
                                    blanco = 1;
                            }
                            else
                                blanco = 1;
                        }
                    }
                    else
                    {
                        // Preenchimento das Unidades
                        if ((i == 2) || (i == 5) || (i == 8) || (i == 11))
                        {
                            if (inteiro.Substring(i, 1) == "1")
                            {
                                // A leading 1 in the millions gives "Um Milhão " instead of "Um"
                                // plus " Milhões ". A thousands unit of 1 gives "Mil " when
                                // nothing precedes it or the thousands group is exactly 001, so
                                // 1000 starts "Mil", not "Um Mil".
                                if ((i == 2) && (inteiro.Substring(0, 2) == "  "))
                                {
                                    componente.Append("Um Milhão ");
                                    blanco = 1;
                                }
                                else
                                {
                                    if ((i == 5) && ((inteiro.Substring(0, 5) == "     ") || (inteiro.Substring(3, 3) == "001")))
                                    {
                                        componente.Append("Mil ");
                                        blanco = 1;
                                    }
                                    else
                                        componente.Append(um_singular[Convert.ToInt32(inteiro.Substring(i, 1)) - 1]);
                                }

                            }
                            else
                            {
                                // A zero units digit adds no word but leaves blanco clear, so
                                // 20000000 still gets " Milhões " after "Vinte". Only a last cent
                                // digit of "00" sets blanco, which keeps a zero-cent value from
                                // getting a cent name.
                                if (inteiro.Substring(i, 1) != "0")
                                    componente.Append(um_singular[Convert.ToInt32(inteiro.Substring(i, 1)) - 1]);
                                else
                                {
                                    if ((i == 11) && (inteiro.Substring(10, 2) == "00"))
                                        blanco = 1;
                                }
                            }
                        }
                        else
                        {
                            // Preenchimento das Dezenas
                            if ((i == 1) || (i == 4) || (i == 7) || (i == 10))
                            {
                                // Tens digit 1 reads the next digit too (10 gives "Dez", 13 gives
                                // "Treze"), and i++ skips that units position. The connector below
                                // then runs with the units index, so 13000 still gets " Mil ".
                                if (inteiro.Substring(i, 1) == "1")
                                {
                                    if (inteiro.Substring(i + 1, 1) == "0")
                                        componente.Append(dezenas[Convert.ToInt32(inteiro.Substring(i, 1)) - 1]);
                                    else
                                        componente.Append(dez_singular[Convert.ToInt32(inteiro.Substring(i + 1, 1)) - 1]);
                                    i++;
                                }
                                else
                                {
                                    // Other tens digits take dezenas. A following 0 sets blanco,
                                    // so 30 ends at "Trinta" without " e ".
                                    if (inteiro.Substring(i, 1) != "0")
                                    {
                                        componente.Append(dezenas[Convert.ToInt32(inteiro.Substring(i, 1)) - 1]);
                                        if ((inteiro.Substring(i + 1, 1) == "0"))
                                            blanco = 1;
                                    }
                                    else
                                        blanco = 1;
                                }
                            }
                        }
                    }
                    // The connector depends on position. Position 2 adds " Milhões ". Position 5
                    // adds " Mil " for a non-zero thousands group, or "De" when all six digits
                    // below the millions are zero, so 1000000 gives "Um Milhão De Euros". Position
                    // 11 adds the cent name, position 8 adds nothing because the currency word
                    // follows, and every other position adds " e ", so 325 gives "Trezentos e
                    // Vinte e Cinco".
                    if (blanco == 0)    // Espaços entre palavras (o-> representa não parar)
                    {
                        if ((i == 2))    // o->
                            componente.Append(" Milhões ");
                        else
                        {
                            if (i == 5)
                            {
                                if (inteiro.Substring(3, 6) == "000000")
                                    componente.Append("De");
                                else
                                {
                                    if (inteiro.Substring(3, 3) != "000")   // o->
                                        componente.Append(" Mil ");
                                }
                            }
                            else
                            {
                                if (i == 11)
                                {
                                    // The cent name is singular only for exactly 01 cents.
                                    if (inteiro.Substring(10, 2) == "01")
                                        componente.Append(moeda_e);
                                    else
                                        componente.Append(moeda_e_p);
                                }
                                else
                                {
                                    if (i != 8)   // o->
                                        componente.Append(" e ");
                                }
                            }
                        }
                    }
                    blanco = 0;
                }
                // Convert.ToInt32 accepts the leading pad spaces, so "       21" parses as 21.
                if (inteiro.Substring(i, 1) == sep_dec)     // o->
                {
                    // The padded integer part before the separator picks the singular for exactly
                    // 1 and the plural above 1. Only a total of zero gives " Zero" with the plural.
                    if (Convert.ToInt32(inteiro.Substring(0, i)) == 1)
                        componente.Append(moeda_m);

                    else if (Convert.ToDouble(inteiro.Substring(0, i)) > 1)
                        componente.Append(moeda_m_p);

                    else if (Convert.ToDouble(inteiro) == 0)
                        componente.Append(moeda_zero);
                    // " e " joins the currency name to the cents only when the cents are non-zero
                    // and the total exceeds 1. For 0,50 no integer currency word is written, which
                    // leaves just "Cinquenta Cêntimos".
                    if ((inteiro.Substring(10, 2) != "00") && (Convert.ToDouble(inteiro) > 1))
                        componente.Append(" e ");
                }
            }

            // With ',' as the separator, 21.5 becomes "       21,50" and yields "Vinte e Um Euros
            // e Cinquenta Cêntimos" for EUROS with Sexo "M".
            return componente.ToString();
        }

        #endregion
    }

    /// <summary>
    /// Two column flags: AutoSize starts true and CheckBox false until set.
    /// </summary>
    internal class BrowseColsProps
    {
        private bool blnAutoSize = true;
        private bool blnCheckBox;
        public BrowseColsProps()
        {
        }

        public bool AutoSize
        {
            get { return blnAutoSize; }
            set { blnAutoSize = value; }
        }

        public bool CheckBox
        {
            get { return blnCheckBox; }
            set { blnCheckBox = value; }
        }
    }
}
