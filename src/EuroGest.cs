/*
 * Prices, discounts, rounding, stock balances and order lines for sales are worked out here
 * against SQL Server, and each public method takes an open SqlConnection or SqlTransaction from
 * its caller. Rounding of amounts uses per-customer or per-supplier settings read in
 * Arredonda_Valores and applied by the text-slicing ArredondaVal. VerTabDescontos and GetBonus
 * pick one promotion or bonus rule by matching dates. SaldoProduto picks a stock-balance stored
 * procedure from the filters that are filled in. LancaMovPro_CliLinEnc ties these together: it
 * checks stock, takes a control number from ProximoNumControloEncomenda, rounds the amounts and
 * writes a movement row and an order line inside the caller's transaction. The class holds no
 * fields, so every call builds its own commands and nothing is carried between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Data.SqlClient;

namespace JalroMex
{
    /// <summary>
    /// Has no fields, so an instance only groups the methods. Each method works purely from its
    /// arguments, the database and the static settings on MainMod.
    /// </summary>
    public class EuroGest
    {
        /// <summary>
        /// Rounds an amount with the decimal places and rounding mode stored on one customer or
        /// supplier record, picked by which part of a document the amount is. For example, if the
        /// customer row holds decmerlin 2 and arremerlin 3 and MainMod.DecimaisGeral is at least 2,
        /// then rounding 17.101 as ValorProdutos_Iliquido goes to ArredondaVal with 2 places and
        /// mode 3 and returns 17.11. The reader stays open on conn while it runs, so conn cannot
        /// carry another open reader at the same time.
        /// </summary>
        public double Arredonda_Valores(SqlConnection conn, string strCliFor, string strEntidade, double curValor_a_Arredondar, TipoArredondamento intTipoArredonda)
        {
            double curValorFinal = 0;

            string strTabela = "";

            // "C" in any case selects the customers table. Every other value, "F" or empty
            // included, selects the suppliers table. A null strCliFor throws on ToUpper before any
            // query runs.
            if (strCliFor.ToUpper() == "C")
            {
                strTabela = "clientes";
            }
            else
            {
                strTabela = "fornece";
            }

            // The input is the default result. It comes back unrounded when no record matches the
            // code.
            curValorFinal = curValor_a_Arredondar;

            cDiversos cDiversos = new cDiversos();
            SqlCommand SqlCmd = new SqlCommand();
            SqlCmd.Connection = conn;
            // The table name cannot be a SQL parameter, so it is formatted into the text. It is
            // always one of the two literals chosen above. The two tables must share all twenty
            // column names in the select.
            SqlCmd.CommandText = string.Format("Select decvalor,arrevalor,decdesc,arredesc,deciva,arreiva,decmerlin,arremerlin,decdesclin,arredesclin,decivalin,arreivalin,decmergeral,arremergeral,decdescgeral,arredescgeral,decivageral,arreivageral,dectotalgeral,arretotalgeral from {0} with(nolock) where codigo=@codigo", strTabela);
            // A null entity code is sent as an empty string.
            SqlCmd.Parameters.Add("@codigo", System.Data.SqlDbType.VarChar).Value = strEntidade ?? "";
            SqlDataReader rsClientes = SqlCmd.ExecuteReader();
            // The reader is closed even when the rounding throws, so the connection is not left
            // busy.
            try
            {
                // Only the first matching row is read.
                if (rsClientes.Read())
                {
                    // Both values start at 0 and stay at 0 when intTipoArredonda matches none of
                    // the ten kinds below.
                    object vlrArredonda;
                    object vlrTipoArredonda;

                    vlrArredonda = 0;
                    vlrTipoArredonda = 0;

                    // Each kind maps to a pair of columns. The dec column holds the decimal places
                    // and the arre column holds the ArredondaVal mode.
                    if (intTipoArredonda == TipoArredondamento.Valor_Iliquido)
                    {
                        vlrArredonda = rsClientes["decvalor"];
                        vlrTipoArredonda = rsClientes["arrevalor"];
                    }
                    else if (intTipoArredonda == TipoArredondamento.Valor_Desconto)
                    {
                        vlrArredonda = rsClientes["decdesc"];
                        vlrTipoArredonda = rsClientes["arredesc"];
                    }
                    else if (intTipoArredonda == TipoArredondamento.Valor_IVA)
                    {
                        vlrArredonda = rsClientes["deciva"];
                        vlrTipoArredonda = rsClientes["arreiva"];
                    }
                    else if (intTipoArredonda == TipoArredondamento.ValorProdutos_Iliquido)
                    {
                        vlrArredonda = rsClientes["decmerlin"];
                        vlrTipoArredonda = rsClientes["arremerlin"];
                    }
                    else if (intTipoArredonda == TipoArredondamento.ValorProdutos_Desconto)
                    {
                        vlrArredonda = rsClientes["decdesclin"];
                        vlrTipoArredonda = rsClientes["arredesclin"];
                    }
                    else if (intTipoArredonda == TipoArredondamento.ValorProdutos_IVA)
                    {
                        vlrArredonda = rsClientes["decivalin"];
                        vlrTipoArredonda = rsClientes["arreivalin"];
                    }
                    else if (intTipoArredonda == TipoArredondamento.Total_Iliquido)
                    {
                        vlrArredonda = rsClientes["decmergeral"];
                        vlrTipoArredonda = rsClientes["arremergeral"];
                    }
                    else if (intTipoArredonda == TipoArredondamento.Total_Desconto)
                    {
                        vlrArredonda = rsClientes["decdescgeral"];
                        vlrTipoArredonda = rsClientes["arredescgeral"];
                    }
                    else if (intTipoArredonda == TipoArredondamento.Total_IVA)
                    {
                        vlrArredonda = rsClientes["decivageral"];
                        vlrTipoArredonda = rsClientes["arreivageral"];
                    }
                    else if (intTipoArredonda == TipoArredondamento.Total_Total)
                    {
                        vlrArredonda = rsClientes["dectotalgeral"];
                        vlrTipoArredonda = rsClientes["arretotalgeral"];
                    }


                    // The record's decimal places are capped at the global setting. For example, a
                    // record holding 4 with DecimaisGeral at 2 rounds to 2 places.
                    int intCasasDec = cDiversos.drint(vlrArredonda);
                    if (intCasasDec > MainMod.DecimaisGeral)
                    {
                        intCasasDec = MainMod.DecimaisGeral;
                    }
            
                    // The mode is passed as the raw column value. ArredondaVal converts it with
                    // cDiversos.drint.
                    curValorFinal = ArredondaVal(curValor_a_Arredondar,
                                                intCasasDec, vlrTipoArredonda);

                }
            }
            finally
            {
                rsClientes.Close();
            }

            return curValorFinal;
        }


        /// <summary>
        /// Returns the last comp characters of str, for example "0100" with 2 gives "00". A comp
        /// larger than the string's length makes the start index negative, and Substring then
        /// throws.
        /// </summary>
        private string Right_String(string str, int comp)
        {
            return str.Substring(str.Length - comp);
        }


        
        /// <summary>
        /// Rounds curVal to CasasDec decimal places by slicing its text form. Tipo selects the
        /// mode: 1 rounds to nearest, 2 truncates, 3 rounds up, 4 returns the value untouched, and
        /// anything else truncates like 2. For 12.3456 at 2 places: strParteInteira is "12", i is 4,
        /// strParte2 is "3456", curResParte2 is 34 and curCasasDec is 56. Mode 1 gives 12.35, mode
        /// 2 gives 12.34 and mode 3 gives 12.35. The result's text is always built with a "." and
        /// so is read back in the invariant culture, whatever the device's decimal separator.
        /// </summary>
        public double ArredondaVal(double curVal, object CasasDec, object Tipo)
        {
            string strParte1 = "";
            string strParte2 = "";
            int i = 0;
            double curCasasDec = 0;
            double curResParte2 = 0;
            string strParteInteira = "";
            string strValCompleto = "";


            cDiversos cDiversos = new cDiversos();
            // Both settings arrive as objects, often straight from a data row, so they are
            // converted here.
            int intCasasDec = cDiversos.drint(CasasDec);
            int intTipo = cDiversos.drint(Tipo);

            // Mode 4 is checked before the sign, so a negative value also comes back untouched.
            if (intTipo == 4)
            {
                return curVal;
            }

            // A negative amount is rounded by its magnitude, so truncation and round-up work
            // away from zero the same as for a positive amount.
            if (curVal < 0)
            {
                return -ArredondaVal(-curVal, CasasDec, Tipo);
            }

            // The whole-number part and the full value are both turned into text. The slicing
            // below relies on only the digits after the separator differing between the two
            // strings.
            strParteInteira = Convert.ToString(Math.Floor(curVal)).Trim();
            strValCompleto = Convert.ToString(curVal).Trim();

            // i counts the digits after the decimal separator, and the minus one skips the
            // separator itself. For 12.3456 the full text is 7 characters and the integer text is
            // 2, so i is 4. For a whole number such as 12 both texts are "12" and i is -1.
            i = strValCompleto.Length - strParteInteira.Length - 1;

            // Places cannot exceed the digits present. For example, 12.3 at 2 places caps to 1,
            // and a whole number caps to -1.
            if (intCasasDec > i)
            {
                intCasasDec = i;
            }

            // When the value has no more digits than asked for, there is nothing to drop and it
            // returns as it came. This is the route for 12.3 at 2 places and for every whole
            // number.
            if (i == intCasasDec)
            {
                return curVal;
            }

            // The decimals are taken from the text form of curVal itself, since the text of
            // curVal - Math.Floor(curVal) can carry binary noise such as 0.340999999999999.
            string strDecimais = "0" + strValCompleto.Substring(strParteInteira.Length);

            // Skips the leading "0" and the separator and keeps the i decimal digits. For example,
            // "0.3456" gives "3456".
            strParte2 = strDecimais.Substring(2, i);
            // The leading "0" reads no kept digits, at 0 places, as 0.
            curResParte2 = Convert.ToDouble("0" + strParte2.Substring(0, intCasasDec));
            // The digits past the kept places, read as a number, for example 56 for "3456" at 2
            // places. A value above 0 tells round-up that something is being cut off.
            curCasasDec = Convert.ToDouble(strParte2.Substring(intCasasDec, i - intCasasDec));

            // strParte1 starts as the integer text and is rebuilt per mode into the result's text.
            strParte1 = strParteInteira;

            // Kept places above 0 take the first switch. Exactly 0 kept places takes the second,
            // where curResParte2 is 0 because nothing was read into it.
            if (intCasasDec > 0)
            {
                switch (intTipo)
                {
                    case 1:
                        // A trailing 5 gets a small nudge first, one place past the last digit.
                        // This makes Math.Round, which rounds half to even by default, round the
                        // half upwards instead. For example, 2.345 at 2 places goes to 2.3451,
                        // which rounds to 2.35, and 0.03495 goes to 0.034951, which stays 0.03.
                        if (strParte2.EndsWith("5"))
                        {
                            curVal = curVal + Math.Pow(10, -(i + 1));
                        }
                        return (Math.Round(curVal, intCasasDec));
                    case 2:
                        // The kept digits are padded back to their places, so 12.056 keeps
                        // 12.05 and not 12.5.
                        strParte1 = string.Format("{0}.{1}", strParte1, curResParte2.ToString().PadLeft(intCasasDec, '0'));
                        return (Convert.ToDouble(strParte1, CultureInfo.InvariantCulture));
                    // Round up: the kept digits are raised by one. The branch inside carries into
                    // the integer part when the raised digits come out as zero, as 99 to 100.
                    case 3:
                        // For example, 12.996 at 2 places has strParte2 "996", curResParte2 99 and
                        // curCasasDec 6. The 99 becomes 100, its last two characters "00" read as
                        // 0, and the integer part carries to give 13.0. For 12.3456 the 34 becomes
                        // 35, which is not 0, so the text below becomes 12.35.
                        if (curCasasDec > 0)
                        {
                            curResParte2 = curResParte2 + 1;
                            if ((Convert.ToDouble(Right_String(curResParte2.ToString().PadLeft(intCasasDec, '0'), intCasasDec)) == 0))
                            {
                                curResParte2 = 0;
                                // The integer part plus one prints without a separator, so the
                                // text is, for example, "13.0".
                                strParte2 = string.Format("{0}.{1}", Convert.ToDouble(strParte1) + 1, curResParte2);
                                return (Convert.ToDouble(strParte2, CultureInfo.InvariantCulture));
                            }
                        }
                        // Reached when no carry happened. The raised digits are padded back to
                        // their places, so 12.041 at 2 places gives 12.05.
                        strParte1 = string.Format("{0}.{1}", Convert.ToDouble(strParte1), curResParte2.ToString().PadLeft(intCasasDec, '0'));
                        return (Convert.ToDouble(strParte1, CultureInfo.InvariantCulture));
                    default:
                        // Any mode other than 1 to 4 rebuilds the integer and kept digits
                        // unchanged, which truncates the same as mode 2.
                        strParte1 = string.Format("{0}.{1}", Convert.ToDouble(strParte1), curResParte2.ToString().PadLeft(intCasasDec, '0'));
                        return Convert.ToDouble(strParte1, CultureInfo.InvariantCulture);
                }
            }
            else
            {
                // At 0 places the value is brought to a whole number. strParte2 holds every
                // decimal digit and curResParte2 is 0.
                switch (intTipo)
                {
                    case 1:
                        // Only a single dropped digit of exactly 5 gets the nudge. For example,
                        // 2.5 becomes 2.51 and rounds to 3, where half to even would give 2. A
                        // value such as 2.25 has strParte2 "25" and is rounded as it stands.
                        if (strParte2 == "5")
                        {
                            curVal = curVal + 0.01;
                        }
                        return (Math.Round(curVal, intCasasDec));
                    case 2:
                        // With no digits kept, the text is the integer part followed by a bare
                        // point, such as "12.", and it reads back as 12.
                        strParte1 = string.Format("{0}.{1}", strParte1, strParte2.Substring(0, intCasasDec));
                        return Convert.ToDouble(strParte1, CultureInfo.InvariantCulture);
                    case 3:
                        // For 12.3 the text is "12.0", which reads as 12, and adding one gives 13.
                        if (curCasasDec > 0)
                        {
                            strParte1 = string.Format("{0}.{1}", strParte1, curResParte2);
                            return (Convert.ToDouble(strParte1, CultureInfo.InvariantCulture) + 1);
                        }
                        else
                        {
                            strParte1 = string.Format("{0}.{1}", strParte1, curResParte2);
                            return Convert.ToDouble(strParte1, CultureInfo.InvariantCulture);
                        }
                    default:
                        // Anything but modes 1 and 3 drops the decimals, so 12.7 gives 12.
                        strParte1 = string.Format("{0}.{1}", strParte1, curResParte2);
                        return (Convert.ToDouble(strParte1, CultureInfo.InvariantCulture));
                }
            }

        }

        /// <summary>
        /// Works out the price and three discounts for one customer, product and warehouse on the
        /// date strData, and returns everything through the ref arguments. It first gathers
        /// candidate rows from tabdescontos and picks one NumRegisto. Next it loads that promotion,
        /// the product's price lists and discounts, and the customer's discounts. The Config_
        /// arguments then set the ordinary price and discounts, and the chosen promotion may
        /// replace them. strEncontrou comes back "S" only when a promotion changed something.
        /// strPrecoValor and strPrecario are assigned only inside the promotion step, so otherwise
        /// they keep whatever the caller passed in.
        /// </summary>
        public void VerTabDescontos(SqlConnection conn, string Config_TipoPreco,
            string Config_TipoDesconto, string Config_Preco, string Config_Desconto1,
            string Config_Desconto2, string Config_Desconto3, string Config_TabDescontosMandaDataVazia,
            string strCliente, string strProduto, string strArmazem, string strData,
            ref string strEncontrou, ref double curPreco, ref double curDesc1, ref double curDesc2, ref double curDesc3,
            ref string strPrecoValor, ref string strPrecario, ref string strDataPromo)
        {
            System.Data.DataTable rsTabDescontos;
            System.Data.DataTable rsArt;
            System.Data.DataTable rsCli;
            System.Data.SqlClient.SqlDataAdapter tRs;

            // Outputs are reset before any query, so a caller with no promotion sees an empty
            // period and "N".
            strDataPromo = "";

            strEncontrou = "N";

            bool bolTeveData = false;
            // One command serves every query below. The three parameters stay attached as
            // CommandText changes, and each later statement uses only the ones it names.
            SqlCommand SqlCmd = new SqlCommand();
            SqlCmd.Connection = conn;
            SqlCmd.Parameters.Add("@cliente", System.Data.SqlDbType.VarChar).Value = strCliente ?? "";
            SqlCmd.Parameters.Add("@produto", System.Data.SqlDbType.VarChar).Value = strProduto ?? "";
            SqlCmd.Parameters.Add("@armazem", System.Data.SqlDbType.VarChar).Value = strArmazem ?? "";

            // Candidate rows for the selection step. A dias of -1 marks an undated row, and any
            // other value is the length of its period in days.
            List<TabDescontosArray> Promocoes = new List<TabDescontosArray>();


            // With this setting, an undated row for the same customer, product and warehouse is
            // searched for first. If one exists, the dated search is skipped entirely.
            if (Config_TabDescontosMandaDataVazia == "1")
            {
                SqlCmd.CommandText = "select NumRegisto from tabdescontos with (nolock) where DataInicial='' and DataFinal='' and cliente=@cliente and produto=@produto and armazem=@armazem";
                SqlDataReader rs = SqlCmd.ExecuteReader();
                // Only the first such row becomes a candidate.
                if (rs.Read())
                {
                    TabDescontosArray rowArray = new TabDescontosArray();
                    // para estes verifica se tem uma data valida ou em branco
                    rowArray.dias = -1; // no de dias de validade
                    rowArray.numRegisto = Convert.ToInt32(rs["NumRegisto"]);
                    rowArray.dois = int.MaxValue;
                    Promocoes.Add(rowArray);
                    bolTeveData = true;
                }
                // The reader is closed before the shared command runs again.
                rs.Close();
            }

            if (bolTeveData == false)
            {
                // Rows come newest start first, and empty start dates sort last. This order
                // decides which undated row wins when no dated row qualifies.
                SqlCmd.CommandText = "select NumRegisto,DataInicial,DataFinal,Armazem from tabdescontos  with (nolock) where cliente=@cliente and produto=@produto and armazem=@armazem order by datainicial desc";
                SqlDataReader rs = SqlCmd.ExecuteReader();
                while (rs.Read())
                {

                    //Flag, se tem um registo valido (com data)
                    bool bolValido = false;
                    // Dates are compared as strings, so DataInicial, DataFinal and strData must
                    // all use the same zero-padded year-first format for the ordering to hold. A
                    // row without DataInicial has no period to count, so it is not taken as dated.
                    if (rs["datainicial"].ToString().Trim() != "" && (strData.CompareTo(rs["datainicial"].ToString().Trim()) >= 0))
                    {
                        // The end date must also be on or after strData. An empty end compares
                        // lower than any non-empty strData, so a row with a start and no end is
                        // never a dated candidate and is not undated either.
                        if (strData.CompareTo(rs["datafinal"].ToString().Trim()) <= 0)
                        {
                            // The period length counts both ends. The same start and end give 0
                            // days, so dias is 1. A period from day 1 to day 7 gives 6 days, so
                            // dias is 7.
                            TimeSpan ts = Convert.ToDateTime(rs["datafinal"]) - Convert.ToDateTime(rs["datainicial"]);

                            TabDescontosArray rowArray = new TabDescontosArray();
                            rowArray.dias = Convert.ToInt32(ts.TotalDays) + 1;
                            rowArray.dois = int.MaxValue;
                            rowArray.numRegisto = Convert.ToInt32(rs["NumRegisto"]);

                            Promocoes.Add(rowArray);

                            bolValido = true;
                        }
                    }

                    //Se não foi marcado, é porque não é um desconto valido na epoca
                    if (bolValido == false)
                    {
                        //marca como registo valido para registos sem data
                        if (rs["datainicial"].ToString().Trim() == "" && rs["datafinal"].ToString().Trim() == "")
                        {
                            TabDescontosArray rowArray = new TabDescontosArray();

                            rowArray.dias = -1;
                            rowArray.dois = int.MaxValue;
                            rowArray.numRegisto = Convert.ToInt32(rs["NumRegisto"]);
                            

                            Promocoes.Add(rowArray);

                        }
                        bolValido = true;
                    }
                }
                rs.Close();
                bolTeveData = true;
            }

            // Picks the winning NumRegisto. Among dated candidates the shortest period wins, and
            // on equal lengths the higher NumRegisto wins. An undated candidate is taken only
            // while nothing has been chosen, and a later dated one still replaces it because min
            // is still int.MaxValue. For example, a 31-day promotion loses to a 7-day one, and two
            // 7-day ones numbered 12 and 15 give 15.
            int min = int.MaxValue;
            int min2 = int.MaxValue;
            int numRegistoEncontrado = 0;

            foreach (TabDescontosArray t in Promocoes)
            {
                if (t.dias != -1)
                {
                    // Every dated candidate has dias of at least 1 here, since its end does not
                    // precede its start.
                    if ((t.dias > 0) && ((t.dias < min) || ((t.dias == min) && (t.numRegisto > numRegistoEncontrado))) && (t.dois <= min2))
                    {
                        min = t.dias;
                        min2 = t.dois;
                        numRegistoEncontrado = t.numRegisto;
                    }
                }
                else
                {
                    // deu pa validar pois os descontos sao sem data
                    if (numRegistoEncontrado == 0)
                    {
                        // pode ter sido validar por outro, para não dar wrong data
                        numRegistoEncontrado = t.numRegisto;
                    }

                }
            }
            

            // If no candidate was found, numRegistoEncontrado stays 0 and this query is expected
            // to return no rows. In that case the loop below does nothing and the ordinary price
            // and discounts remain.
            SqlCmd.CommandText = string.Format("select PrecoDesc,PrecoDigit,PrecoPro,Desc1Digit,Desc2Digit,Desc3Digit,DescCli,DescPro,DataInicial,DataFinal from tabdescontos with (nolock) where numregisto={0}", numRegistoEncontrado);
            // The adapter uses conn as it finds it and runs the current CommandText, so each Fill
            // must come after its own CommandText is set.
            rsTabDescontos = new System.Data.DataTable();
            tRs = new System.Data.SqlClient.SqlDataAdapter(SqlCmd);
            tRs.Fill(rsTabDescontos);

            // The product's discount columns are aliased to desconto1 to desconto3, the same names
            // as the customer's, so the same column-name building works on either table.
            SqlCmd.CommandText = "select codigo,precovenda1,precovenda2,precovenda3,precovenda4,precovenda5,precovenda6,precovenda7,descontovenda1 as desconto1,descontovenda2 as desconto2,descontovenda3 as desconto3 from produtos with (nolock) where codigo=@produto";
            rsArt = new System.Data.DataTable();
            tRs = new System.Data.SqlClient.SqlDataAdapter(SqlCmd);
            tRs.Fill(rsArt);

            // The customer's price list number is read as precario. It is appended to "precovenda"
            // below.
            SqlCmd.CommandText = "select codigo,desconto1,desconto2,desconto3,precostock as precario from clientes with (nolock) where codigo=@cliente";
            rsCli = new System.Data.DataTable();
            tRs = new System.Data.SqlClient.SqlDataAdapter(SqlCmd);
            tRs.Fill(rsCli);

            // The outputs start at 0. If a lookup below fails, the values not yet set stay 0.
            curPreco = 0;
            curDesc1 = 0;
            curDesc2 = 0;
            curDesc3 = 0;

            //Busca Preço e Desconto sem promoção, Tem de estar aqui senão da erro de leitura
            // quando nao encontra promoção bem valida
            try
            {
                // "C" takes the price list named on the customer record. For example, precario "3"
                // reads the product's precovenda3. "P" takes the fixed list in Config_Preco. Any
                // other value leaves the price at 0.
                if (Config_TipoPreco == "C")
                {
                    //Precario do cliente
                    string strRPrecario = rsCli.Rows[0]["precario"].ToString();

                    curPreco = Convert.ToDouble(rsArt.Rows[0]["precovenda" + strRPrecario]);

                }
                else if (Config_TipoPreco == "P")
                {
                    //Normal
                    curPreco = Convert.ToDouble(rsArt.Rows[0]["precovenda" + Config_Preco]);
                }


                // Each Config_Desconto setting is a column suffix. For example, Config_Desconto1
                // "2" puts the customer's or the product's desconto2 into curDesc1.
                if (Config_TipoDesconto == "C")
                {
                    curDesc1 = Convert.ToDouble(rsCli.Rows[0]["desconto" + Config_Desconto1]);
                    curDesc2 = Convert.ToDouble(rsCli.Rows[0]["desconto" + Config_Desconto2]);
                    curDesc3 = Convert.ToDouble(rsCli.Rows[0]["desconto" + Config_Desconto3]);
                }
                else if (Config_TipoDesconto == "P")
                {
                    //Normal
                    curDesc1 = Convert.ToDouble(rsArt.Rows[0]["desconto" + Config_Desconto1]);
                    curDesc2 = Convert.ToDouble(rsArt.Rows[0]["desconto" + Config_Desconto2]);
                    curDesc3 = Convert.ToDouble(rsArt.Rows[0]["desconto" + Config_Desconto3]);
                }
            }
            catch
            {
            }

            // Every branch below ends in break, so at most the first promotion row is applied.
            foreach (System.Data.DataRow rsRefTabDescontos in rsTabDescontos.Rows)
            {
                // Caso o preco exista activa a variavel Encontrou
                // esta parte do codigo nao compara pois uma promoção de preco tem prioridade
                // sobre uma de desconto, esta tem de ser actualizada para validar promocoes sobrepostas de desconto
                // e tanto c desconto e  preco.
                strDataPromo = string.Format("{0}/{1}", rsRefTabDescontos["DataInicial"], rsRefTabDescontos["datafinal"]);

                // "P" is a price-only promotion. A typed price wins over a price-list reference,
                // and the discounts keep their ordinary values.
                if (rsRefTabDescontos["precodesc"].ToString().Trim() == "P")
                {
                    strPrecoValor = "P";

                    if (Convert.ToDouble(rsRefTabDescontos["precodigit"]) != 0)
                    {
                        curPreco = Convert.ToDouble(rsRefTabDescontos["precodigit"]);
                        strEncontrou = "S";
                        break;
                    }
                    else if (rsRefTabDescontos["precopro"].ToString().Trim() != "")
                    {
                        // strPrecario receives the stored value even when it is not one of 1 to 7.
                        strPrecario = rsRefTabDescontos["precopro"].ToString();

                        // A list number from 1 to 7 takes that product price. Any other value
                        // leaves the ordinary price and strEncontrou at "N".
                        if (rsRefTabDescontos["precopro"].ToString().Trim() == "1")
                        {
                            curPreco = Convert.ToDouble(rsArt.Rows[0]["precovenda1"]);
                            strEncontrou = "S";
                            break;
                        }
                        else if (rsRefTabDescontos["precopro"].ToString().Trim() == "2")
                        {
                            curPreco = Convert.ToDouble(rsArt.Rows[0]["precovenda2"]);
                            strEncontrou = "S";
                            break;
                        }
                        else if (rsRefTabDescontos["precopro"].ToString().Trim() == "3")
                        {
                            curPreco = Convert.ToDouble(rsArt.Rows[0]["precovenda3"]);
                            strEncontrou = "S";
                            break;
                        }
                        else if (rsRefTabDescontos["precopro"].ToString().Trim() == "4")
                        {
                            curPreco = Convert.ToDouble(rsArt.Rows[0]["precovenda4"]);
                            strEncontrou = "S";
                            break;
                        }
                        else if (rsRefTabDescontos["precopro"].ToString().Trim() == "5")
                        {
                            curPreco = Convert.ToDouble(rsArt.Rows[0]["precovenda5"]);
                            strEncontrou = "S";
                            break;
                        }
                        else if (rsRefTabDescontos["precopro"].ToString().Trim() == "6")
                        {
                            curPreco = Convert.ToDouble(rsArt.Rows[0]["precovenda6"]);
                            strEncontrou = "S";
                            break;
                        }
                        else if (rsRefTabDescontos["precopro"].ToString().Trim() == "7")
                        {
                            curPreco = Convert.ToDouble(rsArt.Rows[0]["precovenda7"]);
                            strEncontrou = "S";
                            break;
                        }
                        else
                        {
                            break;
                        }

                    }
                    else
                    {
                        break;
                    }

                }
                else if (rsRefTabDescontos["precodesc"].ToString().Trim() == "D")
                {
                    // The ordinary discounts are dropped first, so the promotion's values replace
                    // all three. For example, desc1digit 10 with the others 0 gives 10, 0 and 0.
                    strPrecoValor = "D";
                    curDesc1 = 0;
                    curDesc2 = 0;
                    curDesc3 = 0;

                    // Typed discounts apply only when neither desccli nor descpro is filled
                    // in. If desccli is filled, the customer's discount1-3 are used. If only
                    // descpro is filled, the product's discount1-3 are used.
                    if ((rsRefTabDescontos["desccli"].ToString().Trim() == "") && (rsRefTabDescontos["descpro"].ToString().Trim() == ""))
                    {
                        if ((rsRefTabDescontos["descpro"].ToString().Trim() == ""))
                        {
                            // Each typed discount counts only when it is not 0, and any one of
                            // them found sets strEncontrou.
                            if (Convert.ToDouble(rsRefTabDescontos["desc1digit"]) != 0)
                            {
                                curDesc1 = Convert.ToDouble(rsRefTabDescontos["desc1digit"]);
                                strEncontrou = "S";
                            }

                            if (Convert.ToDouble(rsRefTabDescontos["desc2digit"]) != 0)
                            {
                                curDesc2 = Convert.ToDouble(rsRefTabDescontos["desc2digit"]);
                                strEncontrou = "S";
                            }

                            if (Convert.ToDouble(rsRefTabDescontos["desc3digit"]) != 0)
                            {
                                curDesc3 = Convert.ToDouble(rsRefTabDescontos["desc3digit"]);
                                strEncontrou = "S";
                            }
                            break;
                        }
                        break;
                    }
                    else if (rsRefTabDescontos["desccli"].ToString().Trim() != "")
                    {
                        // The customer's first three discount columns are used directly here, not
                        // the columns chosen by the Config_Desconto settings.
                        curDesc1 = Convert.ToDouble(rsCli.Rows[0]["desconto1"]);
                        curDesc2 = Convert.ToDouble(rsCli.Rows[0]["desconto2"]);
                        curDesc3 = Convert.ToDouble(rsCli.Rows[0]["desconto3"]);
                        strEncontrou = "S";
                        break;
                    }
                    else if (rsRefTabDescontos["descpro"].ToString().Trim() != "")
                    {
                        // These are the product's descontovenda1 to descontovenda3, through the
                        // aliases in the product query.
                        curDesc1 = Convert.ToDouble(rsArt.Rows[0]["desconto1"]);
                        curDesc2 = Convert.ToDouble(rsArt.Rows[0]["desconto2"]);
                        curDesc3 = Convert.ToDouble(rsArt.Rows[0]["desconto3"]);

                        strEncontrou = "S";
                        break;
                    }
                    else
                    {
                        break;
                    }
                }
                else if (rsRefTabDescontos["precodesc"].ToString().Trim() == "T")
                {
                    strPrecoValor = "T";
                    if (Convert.ToDouble(rsRefTabDescontos["precodigit"]) != 0)
                    {
                        curPreco = Convert.ToDouble(rsRefTabDescontos["precodigit"]);
                        strEncontrou = "S";
                    }
                    else if (rsRefTabDescontos["precopro"].ToString().Trim() != "")
                    {
                        strPrecario = rsRefTabDescontos["precopro"].ToString();

                        // These are separate ifs, but the trimmed value can equal only one number,
                        // so at most one price applies.
                        if (rsRefTabDescontos["precopro"].ToString().Trim() == "1")
                        {
                            curPreco = Convert.ToDouble(rsArt.Rows[0]["precovenda1"]);
                            strEncontrou = "S";
                        }
                        if (rsRefTabDescontos["precopro"].ToString().Trim() == "2")
                        {
                            curPreco = Convert.ToDouble(rsArt.Rows[0]["precovenda2"]);
                            strEncontrou = "S";
                        }
                        if (rsRefTabDescontos["precopro"].ToString().Trim() == "3")
                        {
                            curPreco = Convert.ToDouble(rsArt.Rows[0]["precovenda3"]);
                            strEncontrou = "S";
                        }
                        if (rsRefTabDescontos["precopro"].ToString().Trim() == "4")
                        {
                            curPreco = Convert.ToDouble(rsArt.Rows[0]["precovenda4"]);
                            strEncontrou = "S";
                        }
                        if (rsRefTabDescontos["precopro"].ToString().Trim() == "5")
                        {
                            curPreco = Convert.ToDouble(rsArt.Rows[0]["precovenda5"]);
                            strEncontrou = "S";
                        }
                        if (rsRefTabDescontos["precopro"].ToString().Trim() == "6")
                        {
                            curPreco = Convert.ToDouble(rsArt.Rows[0]["precovenda6"]);
                            strEncontrou = "S";
                        }
                        if (rsRefTabDescontos["precopro"].ToString().Trim() == "7")
                        {
                            curPreco = Convert.ToDouble(rsArt.Rows[0]["precovenda7"]);
                            strEncontrou = "S";
                        }
                    }

                    // caso a promoção seja de preco e de desconto e nao tenha encontrado preço na anterior
                    curDesc1 = 0;
                    curDesc2 = 0;
                    curDesc3 = 0;


                    // Preco na promocao com a fim de validar min maximo
                    if (Convert.ToDouble(rsRefTabDescontos["desc1digit"]) != 0)
                    {
                        strEncontrou = "S";
                        curDesc1 = Convert.ToDouble(rsRefTabDescontos["desc1digit"]);
                    }

                    if (Convert.ToDouble(rsRefTabDescontos["desc2digit"]) != 0)
                    {
                        strEncontrou = "S";
                        curDesc2 = Convert.ToDouble(rsRefTabDescontos["desc2digit"]);
                    }

                    if (Convert.ToDouble(rsRefTabDescontos["desc3digit"]) != 0)
                    {
                        strEncontrou = "S";
                        curDesc3 = Convert.ToDouble(rsRefTabDescontos["desc3digit"]);
                    }


                    // A filled desccli or descpro overrides the typed discounts just set, using
                    // the customer's or the product's three discounts.
                    if (rsRefTabDescontos["desccli"].ToString().Trim() != "")
                    {
                        curDesc1 = Convert.ToDouble(rsCli.Rows[0]["desconto1"]);
                        curDesc2 = Convert.ToDouble(rsCli.Rows[0]["desconto2"]);
                        curDesc3 = Convert.ToDouble(rsCli.Rows[0]["desconto3"]);
                        strEncontrou = "S";
                        break;
                    }
                    else if (rsRefTabDescontos["descpro"].ToString().Trim() != "")
                    {
                        curDesc1 = Convert.ToDouble(rsArt.Rows[0]["desconto1"]);
                        curDesc2 = Convert.ToDouble(rsArt.Rows[0]["desconto2"]);
                        curDesc3 = Convert.ToDouble(rsArt.Rows[0]["desconto3"]);

                        strEncontrou = "S";
                        break;
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    // Any other code applies nothing, so the ordinary price and discounts stand.
                    break;
                }


            }

            rsArt.Dispose();
            rsCli.Dispose();
        } // procura desconto na tabela

        /// <summary>
        /// Returns the free quantity due on curQuantidade for one customer, product and warehouse
        /// on the date strPDataREF, and returns the chosen bonus code through codigobonus. It first
        /// picks one Bonus rule and its formula, then reads that rule's tiers from BonusPatamares.
        /// If no rule matches, the code is empty, no tiers are found and the result is 0.
        /// </summary>
        public double GetBonus(SqlConnection conn, string strCliente, string strProduto, string strArmazem, string strPDataREF, double curQuantidade, ref string codigobonus)
        {
            double curBonus = 0;
            string Inicial = "";
            string Final = "";
            string Formula = "";
            string CodigoBonus = "";
            double Maximo = 0;
            double Minimo = 0;
            double Oferta = 0;

            // Keeps undated rules and rules whose range holds the date. The dates are compared as
            // strings, so they must share one zero-padded, year-first format.
            string strFiltroData = " And ( (DataInicial='' and DataFinal='') or  (DataInicial<=@data and DataFinal>=@data)) ";

            cDiversos cDiversos = new cDiversos();
            SqlCommand SqlCmd = new SqlCommand();
            SqlCmd.Connection = conn;
            System.Data.SqlClient.SqlDataReader rsBonus;

            // Empty dates sort first, so an undated rule is met before any dated one.
            SqlCmd.CommandText = string.Format("Select * from Bonus  with (nolock) where Cliente=@cliente and Produto=@produto and Armazem=@armazem  {0} order by DataInicial,DataFinal", strFiltroData);
            SqlCmd.Parameters.Add("@cliente", System.Data.SqlDbType.VarChar).Value = strCliente ?? "";
            SqlCmd.Parameters.Add("@produto", System.Data.SqlDbType.VarChar).Value = strProduto ?? "";
            SqlCmd.Parameters.Add("@armazem", System.Data.SqlDbType.VarChar).Value = strArmazem ?? "";
            SqlCmd.Parameters.Add("@data", System.Data.SqlDbType.VarChar).Value = strPDataREF ?? "";
            rsBonus = SqlCmd.ExecuteReader();
            while (rsBonus.Read())
            {
                string datainicial = rsBonus["Datainicial"].ToString().Trim();
                string datafinal = rsBonus["DataFinal"].ToString().Trim();

                // An undated rule is taken at once and ends the search.
                if (datainicial == "" && datafinal == "")
                {
                    CodigoBonus = rsBonus["codigo"].ToString().Trim();
                    // When both flags are "S", the tier flag is checked last and wins. When
                    // neither is set, Formula stays as it was, and the tier logic below treats
                    // anything but "A" as tiers.
                    if (rsBonus["FormulaAcumulativa"].ToString().Trim() == "S")
                    {
                        Formula = "A";
                    }
                    if (rsBonus["FormulaPatamar"].ToString().Trim() == "S")
                    {
                        Formula = "P";
                    }
                    break;
                }
                else
                {
                    // The first dated row sets the starting range, and the test below then accepts
                    // it because it compares equal to itself.
                    if (Inicial == "" || Final == "")
                    {
                        Inicial = datainicial;
                        Final = datafinal;
                    }
                    // A later rule replaces the current one only when its range lies inside the
                    // current range. This way the innermost of nested ranges wins. A rule
                    // overlapping only partly is passed over.
                    if ((datainicial.CompareTo(Inicial) >= 0))
                    {
                        if (datafinal.CompareTo(Final) <= 0)
                        {
                            CodigoBonus = rsBonus["codigo"].ToString().Trim();
                            if (rsBonus["FormulaAcumulativa"].ToString().Trim() == "S")
                            {
                                Formula = "A";
                            }
                            if (rsBonus["FormulaPatamar"].ToString().Trim() == "S")
                            {
                                Formula = "P";
                            }
                            Inicial = datainicial;
                            Final = datafinal;
                        }
                    }
                }
            }
            rsBonus.Close();

            // Tiers come in ascending limit order. Because each tier read can overwrite the
            // result, the last tier that sets it decides.
            SqlCmd.CommandText = "Select limiteminimo,limitemaximo,bonusquantidade from BonusPatamares with (nolock) where Codigo=@codigobonus order by LimiteMinimo,LimiteMaximo ";
            // The four earlier parameters stay on the command alongside the new one.
            SqlCmd.Parameters.Add("@codigobonus", System.Data.SqlDbType.VarChar).Value = CodigoBonus;
            rsBonus = SqlCmd.ExecuteReader();
            while (rsBonus.Read())
            {
                Minimo = cDiversos.drdouble(rsBonus["limiteminimo"]);
                Maximo = cDiversos.drdouble(rsBonus["limitemaximo"]);
                Oferta = cDiversos.drdouble(rsBonus["bonusquantidade"]);
                // Cumulative: every full multiple of the tier's maximum earns its offer. For
                // example, quantity 25 with maximum 10 and offer 1 gives 2. Each tier recomputes
                // this, so the last tier read gives the result.
                if (Formula == "A")
                {
                    curBonus = Math.Floor(curQuantidade / Maximo);
                    curBonus = curBonus * Oferta;
                }
                else
                {
                    // Tiered: the quantity must fall between both limits, ends included. For
                    // example, with tiers 5 to 9 giving 1 and 10 to 19 giving 2, quantity 12 gets
                    // 2 and quantity 3 gets 0.
                    if ((curQuantidade >= Minimo))
                    {
                        if (curQuantidade <= Maximo)
                        {
                            curBonus = Oferta;
                        }
                    }
                }
            }
            rsBonus.Close();
            // Returned empty when no rule was found.
            codigobonus = CodigoBonus;

            return curBonus;
        }

        public double SaldoProduto(SqlConnection conn, string Produto, string Armazem,
string Localizacao, string Lote, string Estacao, string Sexo, string Referencia,
string Modelo, string Cor, string Tamanho, string Comprimento, string Fornece, string DataFabrico, string DataValidade)
        {

            double retorno = 0;

            SqlCommand cmd = new SqlCommand();
            cmd.Connection = conn;
            cmd.CommandType = System.Data.CommandType.StoredProcedure;

            // Any one of the eight attribute filters selects the general procedure. The tests
            // after this can still replace that choice.
            if (Estacao.Trim() != "" || Sexo.Trim() != "" || Referencia.Trim() != "" || Modelo.Trim() != "" || Cor.Trim() != "" || Tamanho.Trim() != "" || Comprimento.Trim() != "" || Fornece.Trim() != "")
            {
                cmd.CommandText = "SaldoProduto";
            }
            // Each later test overrides the one before, so the most specific match wins. For
            // example, a warehouse alone gives SaldoProduto_ProArm, a warehouse and location give
            // SaldoProduto_ProArmLoc, and adding a lot gives SaldoProduto_ProArmLocLote.
            if (Armazem.Trim() != "")
            {
                cmd.CommandText = "SaldoProduto_ProArm";
            }
            if (Armazem.Trim() != "" && Localizacao.Trim() != "")
            {
                cmd.CommandText = "SaldoProduto_ProArmLoc";
            }
            if (Armazem.Trim() != "" && Localizacao.Trim() != "" && Lote.Trim() != "")
            {
                cmd.CommandText = "SaldoProduto_ProArmLocLote";
            }
            // Both dates count only alongside a warehouse, location and lot.
            if (Armazem.Trim() != "" && Localizacao.Trim() != "" && Lote.Trim() != "" && DataValidade.Trim() != "" && DataFabrico.Trim() != "")
            {
                cmd.CommandText = "saldoproduto_proarmloclote_dtfabricovalidade";
            }
            // Without warehouse and location: "SaldoProduto_ProLote" when a lot is given,
            // "SaldoProduto_Pro" when it is not.
            if (Armazem.Trim() == "" && Localizacao.Trim() == "" && Lote.Trim() != "")
            {
                // These two overrides apply unless all eight attribute fields are filled. In that
                // case the general procedure from above stays.
                if (Estacao.Trim() == "" || Sexo.Trim() == "" || Referencia.Trim() == "" || Modelo.Trim() == "" || Cor.Trim() == "" || Tamanho.Trim() == "" || Comprimento.Trim() == "" || Fornece.Trim() == "")
                {
                    cmd.CommandText = "SaldoProduto_ProLote";
                }
            }
            if (Armazem.Trim() == "" && Localizacao.Trim() == "" && Lote.Trim() == "")
            {
                if (Estacao.Trim() == "" || Sexo.Trim() == "" || Referencia.Trim() == "" || Modelo.Trim() == "" || Cor.Trim() == "" || Tamanho.Trim() == "" || Comprimento.Trim() == "" || Fornece.Trim() == "")
                {
                    cmd.CommandText = "SaldoProduto_Pro";
                }
            }
            // Reached, for example, with a location but no warehouse and no attribute filters. No
            // test above matches that case, so it falls back to the general procedure.
            if (cmd.CommandText.Trim() == "")
            {
                cmd.CommandText = "SaldoProduto";
            }

            // Each procedure name gets exactly the parameters that procedure takes. Every case
            // adds @Existencia, which the assignment after the switch relies on.
            switch (cmd.CommandText.Trim().ToLower())
            {
                case "saldoproduto":
                    cmd.Parameters.Add("@RETURN_VALUE", System.Data.SqlDbType.Int).Direction = System.Data.ParameterDirection.ReturnValue;
                    cmd.Parameters.Add("@Produto", System.Data.SqlDbType.VarChar, 15);
                    cmd.Parameters.Add("@Armazem", System.Data.SqlDbType.VarChar, 3);
                    cmd.Parameters.Add("@Localizacao", System.Data.SqlDbType.VarChar, 5);
                    cmd.Parameters.Add("@Lote", System.Data.SqlDbType.VarChar, 10);
                    cmd.Parameters.Add("@Estacao", System.Data.SqlDbType.VarChar, 1);
                    cmd.Parameters.Add("@Sexo", System.Data.SqlDbType.VarChar, 1);
                    cmd.Parameters.Add("@Referencia", System.Data.SqlDbType.VarChar, 10);
                    cmd.Parameters.Add("@Modelo", System.Data.SqlDbType.VarChar, 10);
                    cmd.Parameters.Add("@Cor", System.Data.SqlDbType.VarChar, 10);
                    cmd.Parameters.Add("@Tamanho", System.Data.SqlDbType.VarChar, 5);
                    cmd.Parameters.Add("@Comprimento", System.Data.SqlDbType.VarChar, 5);
                    cmd.Parameters.Add("@Fornece", System.Data.SqlDbType.VarChar, 10);
                    // The balance comes back through this parameter. It is sent as 0 first.
                    cmd.Parameters.Add("@Existencia", System.Data.SqlDbType.Int).Direction = System.Data.ParameterDirection.InputOutput;
                    // The product code is sent as given. Every other filter goes through
                    // valorparameter, so a blank filter is sent as "%".
                    cmd.Parameters["@Produto"].Value = Produto;
                    cmd.Parameters["@Armazem"].Value = valorparameter(Armazem);
                    cmd.Parameters["@Localizacao"].Value = valorparameter(Localizacao);
                    cmd.Parameters["@Lote"].Value = valorparameter(Lote);
                    cmd.Parameters["@Estacao"].Value = valorparameter(Estacao);
                    cmd.Parameters["@Sexo"].Value = valorparameter(Sexo);
                    cmd.Parameters["@Referencia"].Value = valorparameter(Referencia);
                    cmd.Parameters["@Modelo"].Value = valorparameter(Modelo);
                    cmd.Parameters["@Cor"].Value = valorparameter(Cor);
                    cmd.Parameters["@Tamanho"].Value = valorparameter(Tamanho);
                    cmd.Parameters["@Comprimento"].Value = valorparameter(Comprimento);
                    cmd.Parameters["@Fornece"].Value = valorparameter(Fornece);
                    break;

                case "saldoproduto_pro":
                    cmd.Parameters.Add("@RETURN_VALUE", System.Data.SqlDbType.Int).Direction = System.Data.ParameterDirection.ReturnValue;
                    cmd.Parameters.Add("@Produto", System.Data.SqlDbType.VarChar, 15);
                    cmd.Parameters.Add("@Existencia", System.Data.SqlDbType.Int).Direction = System.Data.ParameterDirection.InputOutput;
                    cmd.Parameters["@Produto"].Value = Produto;
                    break;

                case "saldoproduto_prolote":
                    cmd.Parameters.Add("@RETURN_VALUE", System.Data.SqlDbType.Int).Direction = System.Data.ParameterDirection.ReturnValue;
                    cmd.Parameters.Add("@Produto", System.Data.SqlDbType.VarChar, 15);
                    cmd.Parameters.Add("@Lote", System.Data.SqlDbType.VarChar, 10);
                    cmd.Parameters.Add("@Existencia", System.Data.SqlDbType.Int).Direction = System.Data.ParameterDirection.InputOutput;
                    cmd.Parameters["@Produto"].Value = Produto;
                    cmd.Parameters["@Lote"].Value = valorparameter(Lote);
                    break;

                case "saldoproduto_proarm":
                    cmd.Parameters.Add("@RETURN_VALUE", System.Data.SqlDbType.Int).Direction = System.Data.ParameterDirection.ReturnValue;
                    cmd.Parameters.Add("@Produto", System.Data.SqlDbType.VarChar, 15);
                    cmd.Parameters.Add("@Armazem", System.Data.SqlDbType.VarChar, 3);
                    cmd.Parameters.Add("@Existencia", System.Data.SqlDbType.Int).Direction = System.Data.ParameterDirection.InputOutput;
                    cmd.Parameters["@Produto"].Value = Produto;
                    cmd.Parameters["@Armazem"].Value = valorparameter(Armazem);
                    break;

                case "saldoproduto_proarmloc":
                    cmd.Parameters.Add("@RETURN_VALUE", System.Data.SqlDbType.Int).Direction = System.Data.ParameterDirection.ReturnValue;
                    cmd.Parameters.Add("@Produto", System.Data.SqlDbType.VarChar, 15);
                    cmd.Parameters.Add("@Armazem", System.Data.SqlDbType.VarChar, 3);
                    cmd.Parameters.Add("@Localizacao", System.Data.SqlDbType.VarChar, 5);
                    cmd.Parameters.Add("@Existencia", System.Data.SqlDbType.Int).Direction = System.Data.ParameterDirection.InputOutput;
                    cmd.Parameters["@Produto"].Value = Produto;
                    cmd.Parameters["@Armazem"].Value = valorparameter(Armazem);
                    cmd.Parameters["@Localizacao"].Value = valorparameter(Localizacao);
                    break;

                case "saldoproduto_proarmloclote":
                    cmd.Parameters.Add("@RETURN_VALUE", System.Data.SqlDbType.Int).Direction = System.Data.ParameterDirection.ReturnValue;
                    cmd.Parameters.Add("@Produto", System.Data.SqlDbType.VarChar, 15);
                    cmd.Parameters.Add("@Armazem", System.Data.SqlDbType.VarChar, 3);
                    cmd.Parameters.Add("@Localizacao", System.Data.SqlDbType.VarChar, 5);
                    cmd.Parameters.Add("@Lote", System.Data.SqlDbType.VarChar, 10);
                    cmd.Parameters.Add("@Existencia", System.Data.SqlDbType.Int).Direction = System.Data.ParameterDirection.InputOutput;
                    cmd.Parameters["@Produto"].Value = Produto;
                    cmd.Parameters["@Armazem"].Value = valorparameter(Armazem);
                    cmd.Parameters["@Localizacao"].Value = valorparameter(Localizacao);
                    cmd.Parameters["@Lote"].Value = valorparameter(Lote);
                    break;

                case "saldoproduto_proarmloclote_dtfabricovalidade":
                    cmd.Parameters.Add("@RETURN_VALUE", System.Data.SqlDbType.Int).Direction = System.Data.ParameterDirection.ReturnValue;
                    cmd.Parameters.Add("@Produto", System.Data.SqlDbType.VarChar, 15);
                    cmd.Parameters.Add("@Armazem", System.Data.SqlDbType.VarChar, 3);
                    cmd.Parameters.Add("@Localizacao", System.Data.SqlDbType.VarChar, 5);
                    cmd.Parameters.Add("@Lote", System.Data.SqlDbType.VarChar, 10);
                    cmd.Parameters.Add("@DataFabrico", System.Data.SqlDbType.VarChar, 10);
                    cmd.Parameters.Add("@DataValidade", System.Data.SqlDbType.VarChar, 10);
                    cmd.Parameters.Add("@Existencia", System.Data.SqlDbType.Int).Direction = System.Data.ParameterDirection.InputOutput;
                    cmd.Parameters["@Produto"].Value = Produto;
                    cmd.Parameters["@Armazem"].Value = valorparameter(Armazem);
                    cmd.Parameters["@Localizacao"].Value = valorparameter(Localizacao);
                    cmd.Parameters["@Lote"].Value = valorparameter(Lote);
                    cmd.Parameters["@DataFabrico"].Value = valorparameter(DataFabrico);
                    cmd.Parameters["@DataValidade"].Value = valorparameter(DataValidade);
                    break;

                default:
                    break;
            }

            cmd.Parameters["@Existencia"].Value = 0;

            try
            {
                cmd.ExecuteNonQuery();
                cDiversos cDiversos = new cDiversos();
                // The output value is converted with cDiversos.drdouble.
                retorno = cDiversos.drdouble(cmd.Parameters["@Existencia"].Value);
            }
            catch (SqlException)
            {
            }
            cmd.Dispose();

            return retorno;
        }

        /// <summary>
        /// A blank or all-space filter becomes "%". Any other value passes through untrimmed. A
        /// null input throws on Trim.
        /// </summary>
        private string valorparameter(string input)
        {
            string caracterspesquisa = "%";

            if (input.Trim().Length != 0)
            {
                caracterspesquisa = input;
            }

            return caracterspesquisa;
        }

        /// <summary>
        /// Writes one entry through the MeteNoLogGeral procedure. It runs on conn without a
        /// transaction, and any database error reaches the caller.
        /// </summary>
        public void LancaLogGeral(SqlConnection conn, string Modulo, string Accao, string Tipo,
    string Num, string Ano, string Produto, string Terceiro, string Observa, string Caption,
    double Valor, string UtilizadorConfirmacao)
        {
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = conn;
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.CommandText = "MeteNoLogGeral";
            cmd.Parameters.Add("@Utilizador", System.Data.SqlDbType.VarChar, 2);
            // A confirming user, when given, is logged in place of the signed-in user. A null
            // UtilizadorConfirmacao throws here.
            if (UtilizadorConfirmacao.Trim() != "")
            {
                cmd.Parameters["@Utilizador"].Value = UtilizadorConfirmacao;
            }
            else
            {
                cmd.Parameters["@Utilizador"].Value = MainMod.utilizador_codigo;
            }
            cmd.Parameters.Add("@Modulo", System.Data.SqlDbType.VarChar, 2).Value = Modulo;
            cmd.Parameters.Add("@Accao", System.Data.SqlDbType.VarChar, 1).Value = Accao;
            cmd.Parameters.Add("@Observa", System.Data.SqlDbType.Text).Value = Observa;
            cmd.Parameters.Add("@Descricao", System.Data.SqlDbType.VarChar, 100).Value = Caption;
            cmd.Parameters.Add("@Valor", System.Data.SqlDbType.Money).Value = Valor;

            cmd.Parameters.Add("@Tipo", System.Data.SqlDbType.VarChar, 3).Value = Tipo;
            cmd.Parameters.Add("@Numero", System.Data.SqlDbType.VarChar, 8).Value = Num;
            cmd.Parameters.Add("@Ano", System.Data.SqlDbType.VarChar, 4).Value = Ano;
            cmd.Parameters.Add("@Produto", System.Data.SqlDbType.VarChar, 15).Value = Produto;
            cmd.Parameters.Add("@Terceiro", System.Data.SqlDbType.VarChar, 10).Value = Terceiro;
            // The client's clock is sent as text in the current culture's format.
            cmd.Parameters.Add("@Datasys", System.Data.SqlDbType.VarChar, 50).Value = DateTime.Now.ToString();

            cmd.ExecuteNonQuery();
            cmd.Dispose();
        }

        /// <summary>
        /// Checks and writes one customer order line inside the caller's transaction. It returns 0
        /// when the rows are written, -1 when a lot-tracked product has no lot, and -2 when the
        /// stock balance is below QuantN. It inserts a MovProduto movement and a CliLinEnc line
        /// that share one control number. Reads run on a separate connection opened here: the
        /// seller lookup, the stock balance and the rounding settings.
        /// </summary>
        public int LancaMovPro_CliLinEnc(SqlTransaction trans, Produto clsProduto, string Ano, string Data,
double Preco, double QuantN, double Desc1P, double Desc2P, double Desc3P, string Cliente, string NumEnc, string ObsLin, string Loc,
string DataValidade, string DataFabrico, string Lote, string numcontrolo, string ruptura, string NumOrdem, int forcado, double quantidade_rotura)
        {
            // Stays 0 unless a check below fails. No rows are written after a non-zero value.
            int retorno = 0;

            cDiversos cDiversos = new cDiversos();
            double curValorIVA = 0;
            double curPrecoAplic = 0;
            double curDispo_Art = 0;
            string Vendedor = "";


            // Reads use their own connection because a command on trans.Connection without its
            // Transaction set is rejected while the transaction is pending.
            System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(MainMod.ConnStrDBSQL(10));
            conn.Open();
            // Closed in finally, so an error in a read or an insert does not leave it open.
            try
            {

                //FO	Ficha do Produto
                //FC	Ficha do Cliente
                //VP	Vendedor do Produto
                //VC	Vendedor do Cliente
                //VU	Vendedor do Utilizador

                if (MainMod.utilizador_venddef == "P")
                {
                    Vendedor = clsProduto.Vendedor;
                }
                else if (MainMod.utilizador_venddef == "C")
                {
                    //Busca o Vendedor do documento na ficha do cliente
                    System.Data.SqlClient.SqlCommand SqlCmd = new System.Data.SqlClient.SqlCommand();
                    SqlCmd.Connection = conn;
                    SqlCmd.CommandText = "Select vendedor from clientes with (nolock) where codigo=@cliente";
                    SqlCmd.Parameters.Add("@cliente", System.Data.SqlDbType.VarChar).Value = Cliente ?? "";
                    SqlDataReader rs = SqlCmd.ExecuteReader();
                    if (rs.Read())
                    {
                        Vendedor = rs["vendedor"].ToString();
                    }
                    rs.Close();
                }
                else if (MainMod.utilizador_venddef == "U")
                {
                    //Nesta situação o vendedor do documento é o vendedor do utilizador
                    Vendedor = MainMod.utilizador_vendedorutil;
                }

                // Both inserts and the control number run on the transaction's connection within
                // trans, so they commit or roll back together.
                SqlConnection cn = trans.Connection;
                System.Data.SqlClient.SqlCommand cmd = new SqlCommand();
                cmd.Connection = cn;
                cmd.Transaction = trans;

                if (retorno == 0)
                {
                    //Não pode forçar
                    if (forcado == 0)
                    {
                        //Tem que existir o controlo de existencia no produto
                        if (clsProduto.ControlaExistencia == "1")
                        {
                            if (retorno == 0)
                            {
                                if (clsProduto.ProdutoLote == 1 && Lote.Trim().Length == 0)
                                {
                                    retorno = -1;
                                }
                            }
                            if (retorno == 0)
                            {
                                // The balance is read for the user's warehouse with the given
                                // location, lot and dates, and the attribute filters are left
                                // blank. For example, with no location or lot this selects
                                // SaldoProduto_ProArm.
                                curDispo_Art = SaldoProduto(conn, clsProduto.Codigo, MainMod.utilizador_armazem,
                                Loc, Lote, "", "", "", "", "", "", "", "", DataFabrico, DataValidade);
                                // For example, a balance of 3 against QuantN 5 gives -2. A failed
                                // balance query returns 0, so it also fails this check for any
                                // positive quantity.
                                if (curDispo_Art < QuantN)
                                {
                                    retorno = -2;
                                }
                            }
                        }
                    }
                }

                //Insiro a linha
                if (retorno == 0)
                {
                    // The control number is taken before any insert. The lock from its read lasts
                    // until trans ends.
                    int numRegi = ProximoNumControloEncomenda(trans);

                    // The column list and the values list must stay in the same order. The first
                    // column gets a literal empty string and datasys takes the server's time.
                    System.Text.StringBuilder strSQL = new System.Text.StringBuilder();
                    strSQL.Append("Insert into MovProduto (");
                    strSQL.Append("wusados,codigo,descricao,tipo,numero,ano,data,preco,quantnormal,quantconvert,quantcubicagem,");
                    strSQL.Append("cubicagem1,cubicagem2,cubicagem3,ivatabela,ivataxa,valoriva,descontoper1,descontoper2,descontoper3,");
                    strSQL.Append("descontopergeral,valdesconto1,valdesconto2,valdesconto3,valdescontogeral,totaldesconto,valdespesa,");
                    strSQL.Append("despesaper,valoriliq,pvpaplicado,precoaplicado,pmcusto,upcusto,upcompra,portes,terceiro,clifor,");
                    strSQL.Append("unidade,vendedor,armazem,afectacli,afectafor,afectastk,sinal,caixa,aplic,tipoencomenda,");
                    strSQL.Append("numencomenda,regiencomenda,tipoguia,numguia,dataguia,estacao,sexo,referencia,modelo,cor,tamanho,comprimento,");
                    strSQL.Append("fornece,obslinha,chave,utilizador,datasys,integrou,contacontab,fechado,proddiversos,localizacao,outunicod,");
                    strSQL.Append("outuniquant,imptrans,cambio,valcambio,vendedorfixo,lote,datavalidade,datafabrico,taxairs,incidirs,valorirs,");
                    strSQL.Append("numcontrolo,rotura,selecfecha,ordem_edi,datadevolucao,identifica,paletes,pecas,docpublicidade,docassinatura,");
                    strSQL.Append("numordemassipub,bonus,codigobarras)");
                    strSQL.Append(" VALUES (");
                    strSQL.Append("'',@codigo,@descricao,@tipo,@numero,@ano,@data,@preco,@quantnormal,@quantconvert,@quantcubicagem,");
                    strSQL.Append("@cubicagem1,@cubicagem2,@cubicagem3,@ivatabela,@ivataxa,@valoriva,@descontoper1,@descontoper2,@descontoper3,");
                    strSQL.Append("@descontopergeral,@valdesconto1,@valdesconto2,@valdesconto3,@valdescontogeral,@totaldesconto,@valdespesa,");
                    strSQL.Append("@despesaper,@valoriliq,@pvpaplicado,@precoaplicado,@pmcusto,@upcusto,@upcompra,@portes,@terceiro,@clifor,");
                    strSQL.Append("@unidade,@vendedor,@armazem,@afectacli,@afectafor,@afectastk,@sinal,@caixa,@aplic,@tipoencomenda,");
                    strSQL.Append("@numencomenda,@regiencomenda,@tipoguia,@numguia,@dataguia,@estacao,@sexo,@referencia,@modelo,@cor,@tamanho,@comprimento,");
                    strSQL.Append("@fornece,@obslinha,@chave,@utilizador,getdate(),@integrou,@contacontab,@fechado,@proddiversos,@localizacao,@outunicod,");
                    strSQL.Append("@outuniquant,@imptrans,@cambio,@valcambio,@vendedorfixo,@lote,@datavalidade,@datafabrico,@taxairs,@incidirs,@valorirs,");
                    strSQL.Append("@numcontrolo,@rotura,@selecfecha,@ordem_edi,@datadevolucao,@identifica,@paletes,@pecas,@docpublicidade,@docassinatura,");
                    strSQL.Append("@numordemassipub,@bonus,@codigobarras )");

                    //Preco de custo do produto
                    //Necessário para actualizar o preço na descrição da primeira linha
                    if (curPrecoAplic == 0 && MainMod.Tipo_AfectaStk.StartsWith("S"))
                    {
                        curPrecoAplic = Preco;
                    }


                    //#5316 - Não multiplica o preço pelos dias
                    //Determina o valor a apresentar para os preços (s/ IVA ou c/ IVA)

                    //Preço s/IVA
                    if (clsProduto.Medic == "1")
                    {
                        // Takes purchase VAT out of the price and rounds to DecimaisPreco places.
                        // For example, 12.30 at 23 percent gives 10.00. When both flags are set,
                        // the sale-rate step below then divides the result again.
                        Preco = Preco / (1 + (clsProduto.IvaTaxaCompra / 100));
                        Preco = ArredondaVal(Preco, MainMod.DecimaisPreco, 1);
                    }


                    //Preço c/ IVA
                    if (clsProduto.IvaIncluido == 1)
                    {
                        Preco = Preco / (1 + (clsProduto.IvaTaxaVenda) / 100);
                        Preco = ArredondaVal(Preco, MainMod.DecimaisPreco, 1);
                    }


                    double curVal1 = 0;
                    double curVal2 = 0;
                    double curVal3 = 0;
                    double curTotalDesconto = 0;
                    double curValorIliq = 0;


                    //Aplica o(s) Desconto(s)
                    curVal1 = Preco * QuantN * Desc1P / 100;
                    // The discounts cascade, so each one applies to what the earlier ones left.
                    // For example, price 10, quantity 2 and discounts of 10 and 5 percent give
                    // 2.00 and then 5 percent of 18.00, which is 0.90.
                    curVal2 = ((Preco * QuantN) - curVal1) * Desc2P / 100;
                    // The third discount applies to the gross amount less the first two.
                    curVal3 = ((Preco * QuantN) - (curVal1 + curVal2)) * Desc3P / 100;

                    //Valor dos Descontos
                    curTotalDesconto = Arredonda_Valores(conn, "C", Cliente, ArredondaVal(curVal1, MainMod.DecimaisGeral, 1) + ArredondaVal(curVal2, MainMod.DecimaisGeral, 1) + ArredondaVal(curVal3, MainMod.DecimaisGeral, 1), TipoArredondamento.ValorProdutos_Desconto);


                    //Valor Iliquido
                    curValorIliq = Arredonda_Valores(conn, "C", Cliente, Preco * QuantN, TipoArredondamento.ValorProdutos_Iliquido);

                    //Valor do IVA
                    curValorIVA = (curValorIliq - curTotalDesconto) * (clsProduto.IvaTaxaVenda / 100);
                    // Each discount is rounded to DecimaisGeral, then the sum is rounded again
                    // with the customer's line-discount setting. The gross amount is rounded with
                    // the line-gross setting. VAT is charged on gross less discounts and rounded
                    // with the line-VAT setting. For example, 20.00 gross and 2.90 of discount at
                    // 23 percent gives 3.933, and mode 1 at 2 places makes it 3.93.
                    curValorIVA = Arredonda_Valores(conn, "C", Cliente, curValorIVA, TipoArredondamento.ValorProdutos_IVA);

                    cmd.Parameters.Add("@codigo", System.Data.SqlDbType.VarChar, 15).Value = clsProduto.Codigo;
                    cmd.Parameters.Add("@descricao", System.Data.SqlDbType.VarChar, 50).Value = clsProduto.Descricao;
                    cmd.Parameters.Add("@tipo", System.Data.SqlDbType.VarChar, 3).Value = MainMod.utilizador_tipomov;
                    cmd.Parameters.Add("@numero", System.Data.SqlDbType.VarChar, 8).Value = "";
                    cmd.Parameters.Add("@ano", System.Data.SqlDbType.VarChar, 4).Value = Ano;
                    cmd.Parameters.Add("@data", System.Data.SqlDbType.VarChar, 10).Value = Data;
                    cmd.Parameters.Add("@preco", System.Data.SqlDbType.Money).Value = Preco;
                    cmd.Parameters.Add("@quantnormal", System.Data.SqlDbType.Money).Value = QuantN;
                    cmd.Parameters.Add("@quantconvert", System.Data.SqlDbType.BigInt).Value = 1;
                    cmd.Parameters.Add("@quantcubicagem", System.Data.SqlDbType.Money).Value = 1;
                    cmd.Parameters.Add("@cubicagem1", System.Data.SqlDbType.Money).Value = 1;
                    cmd.Parameters.Add("@cubicagem2", System.Data.SqlDbType.Money).Value = 1;
                    cmd.Parameters.Add("@cubicagem3", System.Data.SqlDbType.Money).Value = 1;
                    cmd.Parameters.Add("@ivatabela", System.Data.SqlDbType.VarChar, 2).Value = clsProduto.IvaTabVenda;
                    cmd.Parameters.Add("@ivataxa", System.Data.SqlDbType.Money).Value = clsProduto.IvaTaxaVenda;
                    cmd.Parameters.Add("@VALORIVA", System.Data.SqlDbType.Money).Value = curValorIVA;
                    cmd.Parameters.Add("@descontoper1", System.Data.SqlDbType.Money).Value = Desc1P;
                    cmd.Parameters.Add("@descontoper2", System.Data.SqlDbType.Money).Value = Desc2P;
                    cmd.Parameters.Add("@descontoper3", System.Data.SqlDbType.Money).Value = Desc3P;
                    cmd.Parameters.Add("@descontopergeral", System.Data.SqlDbType.Money).Value = 0;
                    // The three discount amounts are stored as calculated, before rounding. Only
                    // their total was rounded.
                    cmd.Parameters.Add("@valdesconto1", System.Data.SqlDbType.Money).Value = curVal1;
                    cmd.Parameters.Add("@valdesconto2", System.Data.SqlDbType.Money).Value = curVal2;
                    cmd.Parameters.Add("@valdesconto3", System.Data.SqlDbType.Money).Value = curVal3;
                    cmd.Parameters.Add("@valdescontogeral", System.Data.SqlDbType.Money).Value = 0;
                    cmd.Parameters.Add("@totaldesconto", System.Data.SqlDbType.Money).Value = curTotalDesconto;
                    cmd.Parameters.Add("@valdespesa", System.Data.SqlDbType.Money).Value = 0;
                    cmd.Parameters.Add("@despesaper", System.Data.SqlDbType.Money).Value = 0;
                    cmd.Parameters.Add("@ValorIliq", System.Data.SqlDbType.Money).Value = curValorIliq;
                    cmd.Parameters.Add("@pvpaplicado", System.Data.SqlDbType.VarChar, 1).Value = "D";
                    cmd.Parameters.Add("@precoaplicado", System.Data.SqlDbType.Money).Value = curPrecoAplic;
                    cmd.Parameters.Add("@pmcusto", System.Data.SqlDbType.Money).Value = clsProduto.PMCusto;
                    cmd.Parameters.Add("@upcusto", System.Data.SqlDbType.Money).Value = clsProduto.UPCusto;
                    cmd.Parameters.Add("@upcompra", System.Data.SqlDbType.Money).Value = clsProduto.UPCompra;
                    cmd.Parameters.Add("@portes", System.Data.SqlDbType.Money).Value = 0;
                    cmd.Parameters.Add("@terceiro", System.Data.SqlDbType.VarChar, 10).Value = Cliente;
                    cmd.Parameters.Add("@clifor", System.Data.SqlDbType.VarChar, 1).Value = "C";
                    cmd.Parameters.Add("@unidade", System.Data.SqlDbType.VarChar, 3).Value = clsProduto.UnidadeVenda;
                    cmd.Parameters.Add("@vendedor", System.Data.SqlDbType.VarChar, 2).Value = Vendedor;
                    cmd.Parameters.Add("@armazem", System.Data.SqlDbType.VarChar, 3).Value = MainMod.utilizador_armazem;
                    cmd.Parameters.Add("@armazemdest", System.Data.SqlDbType.VarChar, 3).Value = "";
                    cmd.Parameters.Add("@afectacli", System.Data.SqlDbType.VarChar, 2).Value = MainMod.Tipo_AfectaCli;
                    cmd.Parameters.Add("@afectafor", System.Data.SqlDbType.VarChar, 2).Value = "";
                    cmd.Parameters.Add("@afectastk", System.Data.SqlDbType.VarChar, 2).Value = MainMod.Tipo_AfectaStk;
                    cmd.Parameters.Add("@sinal", System.Data.SqlDbType.Int).Value = 1;
                    cmd.Parameters.Add("@caixa", System.Data.SqlDbType.VarChar, 2).Value = MainMod.utilizador_caixa;
                    cmd.Parameters.Add("@aplic", System.Data.SqlDbType.VarChar, 2).Value = "FC";
                    cmd.Parameters.Add("@tipoencomenda", System.Data.SqlDbType.VarChar, 3).Value = "Cli";
                    cmd.Parameters.Add("@numencomenda", System.Data.SqlDbType.VarChar, 10).Value = NumEnc;
                    cmd.Parameters.Add("@RegiEncomenda", System.Data.SqlDbType.BigInt).Value = numRegi;
                    cmd.Parameters.Add("@tipoguia", System.Data.SqlDbType.VarChar, 3).Value = "";
                    cmd.Parameters.Add("@numguia", System.Data.SqlDbType.VarChar, 8).Value = "";
                    cmd.Parameters.Add("@Dataguia", System.Data.SqlDbType.VarChar, 10).Value = "";
                    cmd.Parameters.Add("@estacao", System.Data.SqlDbType.VarChar, 1).Value = "";
                    cmd.Parameters.Add("@sexo", System.Data.SqlDbType.VarChar, 1).Value = "";
                    cmd.Parameters.Add("@referencia", System.Data.SqlDbType.VarChar, 10).Value = "";
                    cmd.Parameters.Add("@modelo", System.Data.SqlDbType.VarChar, 10).Value = "";
                    cmd.Parameters.Add("@cor", System.Data.SqlDbType.VarChar, 10).Value = "";
                    cmd.Parameters.Add("@tamanho", System.Data.SqlDbType.VarChar, 5).Value = "";
                    cmd.Parameters.Add("@comprimento", System.Data.SqlDbType.VarChar, 5).Value = "";
                    cmd.Parameters.Add("@fornece", System.Data.SqlDbType.VarChar, 10).Value = clsProduto.Fornecedor;
                    cmd.Parameters.Add("@obslinha", System.Data.SqlDbType.Text).Value = ObsLin;
                    cmd.Parameters.Add("@chave", System.Data.SqlDbType.VarChar, 52).Value = "";
                    cmd.Parameters.Add("@utilizador", System.Data.SqlDbType.VarChar, 2).Value = MainMod.utilizador_codigo;
                    cmd.Parameters.Add("@integrou", System.Data.SqlDbType.VarChar, 1).Value = "N";
                    cmd.Parameters.Add("@contacontab", System.Data.SqlDbType.VarChar, 20).Value = "";
                    cmd.Parameters.Add("@FECHADO", System.Data.SqlDbType.VarChar, 1).Value = "N";
                    cmd.Parameters.Add("@proddiversos", System.Data.SqlDbType.VarChar, 1).Value = "N";
                    // A blank location is stored as "0". This happens after the stock check, which
                    // received the blank location.
                    if(Loc.Trim()=="")
                    {
                        Loc="0";
                    }
                    cmd.Parameters.Add("@localizacao", System.Data.SqlDbType.VarChar, 5).Value = Loc;
                    cmd.Parameters.Add("@OutUniCod", System.Data.SqlDbType.VarChar, 3).Value = "";
                    cmd.Parameters.Add("@OutUniQuant", System.Data.SqlDbType.Money).Value = 0;
                    cmd.Parameters.Add("@imptrans", System.Data.SqlDbType.VarChar, 1).Value = "";
                    cmd.Parameters.Add("@cambio", System.Data.SqlDbType.VarChar, 1).Value = MainMod.cambio;
                    cmd.Parameters.Add("@valcambio", System.Data.SqlDbType.Money).Value = MainMod.valcambio;
                    cmd.Parameters.Add("@vendedorfixo", System.Data.SqlDbType.VarChar, 2).Value = "";
                    cmd.Parameters.Add("@Lote", System.Data.SqlDbType.VarChar, 10).Value = Lote;
                    cmd.Parameters.Add("@DataValidade", System.Data.SqlDbType.VarChar, 10).Value = DataValidade;
                    cmd.Parameters.Add("@DataFabrico", System.Data.SqlDbType.VarChar, 10).Value = DataFabrico;
                    cmd.Parameters.Add("@TaxaIRS", System.Data.SqlDbType.Money).Value = 0;
                    cmd.Parameters.Add("@IncidIRS", System.Data.SqlDbType.Money).Value = 0;
                    cmd.Parameters.Add("@ValorIRS", System.Data.SqlDbType.Money).Value = 0;
                    cmd.Parameters.Add("@NumControlo", System.Data.SqlDbType.VarChar, 8).Value = numcontrolo;
                    cmd.Parameters.Add("@Rotura", System.Data.SqlDbType.VarChar, 4).Value = "";
                    cmd.Parameters.Add("@SelecFecha", System.Data.SqlDbType.Int).Value = 1;
                    cmd.Parameters.Add("@Ordem_EDI", System.Data.SqlDbType.Int).Value = 0;
                    cmd.Parameters.Add("@DataDevolucao", System.Data.SqlDbType.VarChar, 10).Value = "";
                    // Each movement row gets a fresh identifier.
                    cmd.Parameters.Add("@Identifica", System.Data.SqlDbType.VarChar, 50).Value = Guid.NewGuid().ToString();
                    cmd.Parameters.Add("@Paletes", System.Data.SqlDbType.Money).Value = 0;
                    cmd.Parameters.Add("@Pecas", System.Data.SqlDbType.Money).Value = 0;
                    cmd.Parameters.Add("@DocPublicidade", System.Data.SqlDbType.VarChar, 10).Value = "";
                    cmd.Parameters.Add("@DocAssinatura", System.Data.SqlDbType.VarChar, 10).Value = "";
                    cmd.Parameters.Add("@NumOrdemAssiPub", System.Data.SqlDbType.VarChar, 10).Value = "";
                    cmd.Parameters.Add("@Bonus", System.Data.SqlDbType.Int).Value = 0;
                    cmd.Parameters.Add("@CodigoBarras", System.Data.SqlDbType.VarChar, 40).Value = "";

                    // A line with a rupture quantity writes no movement. Only the order line below
                    // is written, carrying that quantity and the rupture code.
                    if (quantidade_rotura == 0)
                    {
                        cmd.CommandText = strSQL.ToString();
                        cmd.ExecuteNonQuery();
                    }

                    // Several parameter names recur in the second insert, so the list is emptied
                    // first.
                    cmd.Parameters.Clear();

                    strSQL = new System.Text.StringBuilder();

                    strSQL.Append("INSERT into CliLinEnc (");
                    strSQL.Append("NumEnc,numordem,numRegi,codproduto,descricao,precovenda,precoAplic,precofixo,");
                    strSQL.Append("Upcusto,PMC,desc1,desc2,desc3,ivatabvenda,ivataxavenda,ivatabcompra,ivataxacompra,");
                    strSQL.Append("quantidade,tipomov,tipofac,datamov,unidadevenda,estacao,sexo,referencia,modelo,cor,tamanho,comprimento,fornece,");
                    strSQL.Append("chave,numencfor,vendedor,obslinha,quantcubicagem,Cubicagem1,Cubicagem2,Cubicagem3,QuantConvert,Paletes,pecas,");
                    strSQL.Append("utilizador,datasys,estado_pda,forcada,numcontrolo,rotura)");
                    strSQL.Append(" VALUES (");
                    strSQL.Append("@NumEnc,@numordem,@numRegi,@codproduto,@descricao,@precovenda,@precoAplic,@precofixo,");
                    strSQL.Append("@Upcusto,@PMC,@desc1,@desc2,@desc3,@ivatabvenda,@ivataxavenda,@ivatabcompra,@ivataxacompra,");
                    strSQL.Append("@quantidade,@tipomov,@tipofac,@datamov,@unidadevenda,@estacao,@sexo,@referencia,@modelo,@cor,@tamanho,@comprimento,@fornece,");
                    strSQL.Append("@chave,@numencfor,@vendedor,@obslinha,@quantcubicagem,@Cubicagem1,@Cubicagem2,@Cubicagem3,@QuantConvert,@Paletes,@pecas,");
                    strSQL.Append("@utilizador,getdate(),1,@forcada,@numcontrolo,@rotura)");


                    cmd.Parameters.Add("@NumEnc", System.Data.SqlDbType.VarChar, 10).Value = NumEnc;
                    cmd.Parameters.Add("@numordem", System.Data.SqlDbType.VarChar, 6).Value = NumOrdem;
                    cmd.Parameters.Add("@codproduto", System.Data.SqlDbType.VarChar, 15).Value = clsProduto.Codigo;
                    cmd.Parameters.Add("@descricao", System.Data.SqlDbType.VarChar, 50).Value = clsProduto.Descricao;
                    cmd.Parameters.Add("@precovenda", System.Data.SqlDbType.Money).Value = Preco;
                    cmd.Parameters.Add("@precoaplic", System.Data.SqlDbType.Money).Value = curPrecoAplic;
                    cmd.Parameters.Add("@precofixo", System.Data.SqlDbType.VarChar, 1).Value = "0";
                    cmd.Parameters.Add("@upcusto", System.Data.SqlDbType.Money).Value = clsProduto.UPCusto;
                    cmd.Parameters.Add("@pmc", System.Data.SqlDbType.Money).Value = clsProduto.PMCusto;
                    cmd.Parameters.Add("@desc1", System.Data.SqlDbType.Money).Value = Desc1P;
                    cmd.Parameters.Add("@desc2", System.Data.SqlDbType.Money).Value = Desc2P;
                    cmd.Parameters.Add("@desc3", System.Data.SqlDbType.Money).Value = Desc3P;
                    cmd.Parameters.Add("@ivatabvenda", System.Data.SqlDbType.VarChar, 2).Value = clsProduto.IvaTabVenda;
                    cmd.Parameters.Add("@ivatabcompra", System.Data.SqlDbType.VarChar, 2).Value = clsProduto.IvaTabCompra;
                    cmd.Parameters.Add("@ivataxavenda", System.Data.SqlDbType.Money).Value = clsProduto.IvaTaxaVenda;
                    cmd.Parameters.Add("@ivataxacompra", System.Data.SqlDbType.Money).Value = clsProduto.IvaTaxaCompra;

                    cmd.Parameters.Add("@tipofac", System.Data.SqlDbType.VarChar, 3).Value = MainMod.utilizador_tipomov;
                    cmd.Parameters.Add("@numregi", System.Data.SqlDbType.BigInt).Value = numRegi;
                    // The order line takes the rupture quantity when one is given, and otherwise
                    // the ordinary quantity.
                    if (quantidade_rotura == 0)
                    {
                        cmd.Parameters.Add("@quantidade", System.Data.SqlDbType.Money).Value = QuantN;
                        cmd.Parameters.Add("@rotura", System.Data.SqlDbType.VarChar, 8).Value = "";
                    }
                    else
                    {
                        cmd.Parameters.Add("@quantidade", System.Data.SqlDbType.Money).Value = quantidade_rotura;
                        cmd.Parameters.Add("@rotura", System.Data.SqlDbType.VarChar, 8).Value = ruptura;
                    }
                    cmd.Parameters.Add("@tipomov", System.Data.SqlDbType.VarChar, 2).Value = "S";
                    cmd.Parameters.Add("@datamov", System.Data.SqlDbType.VarChar, 10).Value = Data;
                    cmd.Parameters.Add("@unidadevenda", System.Data.SqlDbType.VarChar, 3).Value = clsProduto.UnidadeVenda;
                    cmd.Parameters.Add("@estacao", System.Data.SqlDbType.VarChar, 1).Value = "";
                    cmd.Parameters.Add("@sexo", System.Data.SqlDbType.VarChar, 1).Value = "";
                    cmd.Parameters.Add("@referencia", System.Data.SqlDbType.VarChar, 10).Value = "";
                    cmd.Parameters.Add("@modelo", System.Data.SqlDbType.VarChar, 10).Value = "";
                    cmd.Parameters.Add("@cor", System.Data.SqlDbType.VarChar, 10).Value = "";
                    cmd.Parameters.Add("@tamanho", System.Data.SqlDbType.VarChar, 5).Value = "";
                    cmd.Parameters.Add("@comprimento", System.Data.SqlDbType.VarChar, 5).Value = "";
                    cmd.Parameters.Add("@fornece", System.Data.SqlDbType.VarChar, 10).Value = clsProduto.Fornecedor;
                    cmd.Parameters.Add("@chave", System.Data.SqlDbType.Text).Value = "";
                    cmd.Parameters.Add("@numencfor", System.Data.SqlDbType.VarChar, 10).Value = "";
                    cmd.Parameters.Add("@vendedor", System.Data.SqlDbType.VarChar, 2).Value = Vendedor;
                    cmd.Parameters.Add("@obslinha", System.Data.SqlDbType.Text).Value = ObsLin;
                    cmd.Parameters.Add("@quantcubicagem", System.Data.SqlDbType.Money).Value = 0;
                    cmd.Parameters.Add("@cubicagem1", System.Data.SqlDbType.Money).Value = 0;
                    cmd.Parameters.Add("@cubicagem2", System.Data.SqlDbType.Money).Value = 0;
                    cmd.Parameters.Add("@cubicagem3", System.Data.SqlDbType.Money).Value = 0;
                    cmd.Parameters.Add("@quantconvert", System.Data.SqlDbType.Money).Value = 0;
                    cmd.Parameters.Add("@paletes", System.Data.SqlDbType.Money).Value = 0;
                    cmd.Parameters.Add("@pecas", System.Data.SqlDbType.Money).Value = 0;
                    // Records whether the stock checks were bypassed for this line.
                    cmd.Parameters.Add("@forcada", System.Data.SqlDbType.Int).Value = forcado;
                    cmd.Parameters.Add("@utilizador", System.Data.SqlDbType.VarChar, 2).Value = MainMod.utilizador_codigo;
                    cmd.Parameters.Add("@numcontrolo", System.Data.SqlDbType.VarChar, 8).Value = numcontrolo;
                    cmd.CommandText = strSQL.ToString();
                    cmd.ExecuteNonQuery();
                }
                cmd.Dispose();
            }
            finally
            {
                // Only the reading connection is closed here. The transaction's connection belongs
                // to the caller.
                conn.Close(); //close
                conn.Dispose();
            }
            return retorno;
        }

        /// <summary>
        /// Returns the next order control number and stores it in configenc within trans. If
        /// configenc has no row, the result is 0 and nothing is updated. The read takes an update
        /// lock held until trans ends, so a second session waits and reads the raised number.
        /// </summary>
        public int ProximoNumControloEncomenda(SqlTransaction trans)
        {
            int numControlo = 0;
            SqlConnection conn = trans.Connection;
            SqlCommand SqlCmd = new SqlCommand();
            SqlCmd.Connection = conn; SqlCmd.Transaction = trans;

            SqlCmd.CommandText = "Select numcontrolo from configenc with (updlock) ";
            SqlDataReader rs = SqlCmd.ExecuteReader();
            cDiversos cDiversos = new cDiversos();

            if (rs.Read())
            {
                numControlo = cDiversos.drint(rs["numcontrolo"]);
                // For example, a stored 41 gives 42.
                numControlo = numControlo + 1;
            }
            rs.Close();

            // The condition updates only when the stored number is lower, so a number already
            // raised is never lowered.
            SqlCmd.CommandText = "Update configenc set numcontrolo=@numcontrolo where numcontrolo<@numcontrolo";
            SqlCmd.Parameters.Add("@numcontrolo", System.Data.SqlDbType.BigInt).Value = numControlo;
            SqlCmd.ExecuteNonQuery();
            SqlCmd.Dispose();

            return numControlo;
        }

        /// <summary>
        /// Returns the lot's own sale price when TabProdutoLotePreco has a row for the product and
        /// lot, and otherwise returns preco_actual. A matching row replaces the price whatever it
        /// holds, as converted by cDiversos.drdouble.
        /// </summary>
        public double Preco_Lote(SqlConnection conn, string produto, string lote, double preco_actual)
        {
            double retorno = preco_actual;
            cDiversos cDiversos = new cDiversos();

            SqlCommand SqlCmd = new SqlCommand();
            SqlCmd.Connection = conn;
            SqlCmd.CommandText = "Select PrecoVenda from TabProdutoLotePreco With (NoLock) where Produto=@produto and Lote=@lote";
            SqlCmd.Parameters.Add("@produto", System.Data.SqlDbType.VarChar).Value = produto ?? "";
            SqlCmd.Parameters.Add("@lote", System.Data.SqlDbType.VarChar).Value = lote ?? "";
            SqlDataReader rs = SqlCmd.ExecuteReader();
            if (rs.Read())
            {
                retorno = cDiversos.drdouble(rs["PrecoVenda"]);
            }
            rs.Close();
            return retorno;
        }

        /// <summary>
        /// Marks an order as in use by creating a global temporary table named after it. Such a
        /// table is visible to every session while the creating session keeps it, so a second call
        /// for the same order number gets false until then.
        /// </summary>
        public bool ActivaLock(SqlConnection conn, string numencomenda)
        {
            return CreateTable(conn, "##LockEncCli" + numencomenda);
        }

        private bool CreateTable(SqlConnection conn, string TableName)
        {
            try
            {
                // Closing brackets in the name are doubled, so the whole name stays one bracketed
                // identifier.
                string strSql = @" create table [" + TableName.Replace("]", "]]") + "] ( NumRegisto bigint identity (1,1) not null " +
                    ",DataSys datetime default(getdate()))";

                SqlCommand sqlcmd = new SqlCommand(strSql, conn);
                sqlcmd.ExecuteNonQuery();

                return true;
            }
            catch (Exception)
            {
                // Every failure returns false, whether the table already exists or the command
                // failed for another reason.
                return false;
            }
        }




    }
}
