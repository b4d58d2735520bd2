using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using C1.Win.C1FlexGrid;
using System.Collections.Specialized;
using System.Drawing;
using System.Collections;

namespace JalroMex
{
    /// <summary>
    /// 
    /// Classe de browsing, configurar grelhas como visualizadores de dataSets
    /// 
    /// </summary>
    /// 
    public class Browse : IDisposable
    {
        private DataTable dt;
        private DataView view;
        private C1FlexGrid grid;

        private ListDictionary listacheck;

        public DataTable dt_interno
        {
            get { return dt; }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unhooks the grid, which may outlive this object.
                grid.BeforeMouseDown -= new BeforeMouseDownEventHandler(grid_BeforeMouseDown);
                grid.AfterSort -= new SortColEventHandler(grid_AfterSort);
                grid.DataSource = null;
                dt.Dispose();
                view.Dispose();
            }
            listacheck = null;
        }

        public Browse(C1FlexGrid grd)
        {
            listacheck = new ListDictionary();
            listacheck.Add(1, JalroMex.Properties.Resources.on);
            listacheck.Add(0, JalroMex.Properties.Resources.off);
            dt = new DataTable("tabela");
            grid = grd;
            grid.Cols.Fixed = 0;
            grid.SelectionMode = C1.Win.C1FlexGrid.SelectionModeEnum.ListBox;
            grid.AllowDragging = C1.Win.C1FlexGrid.AllowDraggingEnum.None;
            grid.AllowFreezing = C1.Win.C1FlexGrid.AllowFreezingEnum.None;
            grid.AllowMerging = C1.Win.C1FlexGrid.AllowMergingEnum.None;
            // All existing columns and rows are removed before binding, so the grid holds only the
            // columns defined through this class.
            LimpaColunasELinhas();
            //
            //Structure do DataTable e da Grelha
            //
            //Coluna auxiliar para permitir a pesquisa de registos rapidamente
            DataColumn colRowIndex = new DataColumn("Row_Index", typeof(string));
            // Row_Index is the primary key, so every row needs a unique value; AdicionaLinha and
            // Carrega fill it with a new GUID for that reason.
            colRowIndex.Unique = true;
            dt.Columns.Add(colRowIndex);
            DataColumn[] keys = new DataColumn[1];
            keys[0] = colRowIndex;
            dt.PrimaryKey = keys;
            view = new DataView(dt);
            // The grid is bound to the view rather than the table, so Ordena and Filtra change
            // what the grid shows without touching the table.
            grid.DataSource = view;
            C1.Win.C1FlexGrid.Column col = grid.Cols["Row_Index"];
            col.Name = "Row_Index";
            col.Caption = "";
            col.Visible = false;
            col.Width = 10;
            col.AllowEditing = false;
            col.DataType = typeof(string);
            // Every column needs a BrowseColsProps in UserData, because the mouse handler and
            // AutoResizeCols cast UserData without a null check.
            col.UserData=new BrowseColsProps();
            grid.BeforeMouseDown += new BeforeMouseDownEventHandler(grid_BeforeMouseDown);
            grid.AfterSort += new SortColEventHandler(grid_AfterSort);

        }

        private void grid_AfterSort(object sender, SortColEventArgs e)
        {
        }


        /// <summary>
        /// salva larguras das colunas na tabela settings
        /// </summary>
        /// <param name="connSTR">conexão com o banco de dados</param>
        /// <param name="chave">prefixo da chave (útil para diferenciar tabelas no mesmo banco, 
        /// diferentes computadores)</param>
        public void SaveColsWidths(string connSTR, string chave)
        {

            using (System.Data.SqlClient.SqlConnection ml_conn = new System.Data.SqlClient.SqlConnection(connSTR))
            {
                ml_conn.Open();
                System.Data.SqlClient.SqlCommand ml_comm = new System.Data.SqlClient.SqlCommand();
                ml_comm.Connection = ml_conn;
                // The "|" after the prefix keeps the LIKE match off the keys of other grids whose
                // prefix begins with the same text.
                ml_comm.CommandText = "Delete from settings where chave like @chave";
                ml_comm.Parameters.Add(new SqlParameter("@chave", chave + "|%"));
                ml_comm.ExecuteNonQuery();
                foreach (Column col in grid.Cols)
                {
                    // The stored key is the prefix, a "|" and the column name, for example prefix
                    // "F1" and column "Codigo" give "F1|Codigo"; ReadColsWidths strips them the
                    // same way.
                    string chaveColuna = string.Format("{0}|{1}", chave, col.Name);
                    // The same command object is reused for each insert, so the previous parameters
                    // must be cleared before new ones are added.
                    ml_comm.Parameters.Clear();
                    ml_comm.CommandText = "INSERT INTO Settings (chave,intvalue) VALUES (@chave,@intvalue)";
                    ml_comm.Parameters.Add(new SqlParameter("@chave", chaveColuna));
                    ml_comm.Parameters.Add(new SqlParameter("@intvalue", col.Width));
                    ml_comm.ExecuteNonQuery();
                }
                ml_conn.Close();
            }
        }

        public void ReadColsWidths(string connSTR, string chave)
        {
            using (System.Data.SqlClient.SqlConnection ml_conn = new System.Data.SqlClient.SqlConnection(connSTR))
            {
                ml_conn.Open();
                System.Data.SqlClient.SqlCommand ml_comm = new System.Data.SqlClient.SqlCommand();
                ml_comm.Connection = ml_conn;
                ml_comm.CommandText = "Select chave,intvalue from settings where chave like @chave order by chave";
                ml_comm.Parameters.Add(new SqlParameter("@chave", chave + "|%"));
                System.Data.SqlClient.SqlDataReader ml_reader = ml_comm.ExecuteReader();
                while (ml_reader.Read())
                {
                    string chaveColuna = ml_reader["chave"].ToString();
                    try
                    {
                        int w = System.Convert.ToInt32(ml_reader["intvalue"]);
                        // Removes the prefix and the "|" to get back the column name; an unknown column
                        // or a non-numeric value throws and that setting is skipped by the empty catch.
                        string nomeColuna=chaveColuna.Substring(chave.Length + 1);
                        grid.Cols[nomeColuna.Trim()].Width = w;
                    }
                    catch
                    {
                    }
                }
                ml_conn.Close();
            }
        }

        /// <summary>
        /// Checkbox, Dropdown (combogrid)
        /// </summary>
        private void grid_BeforeMouseDown(
         object sender,
         BeforeMouseDownEventArgs e)
        {
            try
            {
                //Se o cursor do rato está num "check box" alterna o valor.
                HitTestInfo ht = grid.HitTest(e.X, e.Y);
                if (ht.Type == HitTestTypeEnum.None)
                {
                    return;
                }
                string ColumnName = grid.Cols[ht.Column].Name;
                BrowseColsProps p;
                p = (BrowseColsProps)grid.Cols[ht.Column].UserData;
                // Row 0 is the fixed header row, so a click on the caption never toggles a value.
                if (p.CheckBox && ht.Row > 0)
                {
                    //a coluna tem uma caixa de check
                    string id = grid.GetData(ht.Row, "Row_Index").ToString();
                    DataRow row = dt.Rows.Find(id);
                    // The cast to int assumes the checkbox column was created with an int type;
                    // any other type throws and the catch swallows it, so the click does nothing.
                    int value = (int)row[ColumnName];
                    // Toggles between 1 and 0 only, which are the two keys of the checkbox image
                    // map; a value outside 0 or 1 would map to no image.
                    row[ColumnName] = 1 - value;
                }

            }
            catch
            {
                //Se apanhar algum erro com a versão de regionais que servem a partida É IGNORADO
            }
        }
        /// <summary>
        /// Cria uma coluna no final
        /// </summary>
        public void CriaColuna(string Caption, string FieldName, string Align,
            int Comprimento, Type tipo, string Formato, bool autosize, bool visible, bool checkbox,
            string Lista,bool allowedit)
        {
            DataColumn coluna = new DataColumn();
            coluna.Caption = Caption;
            coluna.ColumnName = FieldName;
            coluna.DataType = tipo;
            dt.Columns.Add(coluna);
            // Rebinding makes the grid pick up the DataColumn just added, so grid.Cols[FieldName]
            // exists on the next lines.
            grid.DataSource = view;
            // The first column created also sets up the single fixed header row.
            if (grid.Rows.Count == 0)
            {
                grid.Rows.Fixed = 1;
                grid.Styles.Fixed.TextAlign = TextAlignEnum.CenterCenter;
            }
            C1.Win.C1FlexGrid.Column col;

            col = grid.Cols[FieldName];
            col.Caption = Caption;
            col.Name = FieldName;
            col.Width = Comprimento;
            col.DataType = tipo;
            col.Visible = visible;

            if (Align.ToUpper() == "R")
                col.TextAlign = TextAlignEnum.RightCenter;
            else if (Align.ToUpper() == "C")
                col.TextAlign = TextAlignEnum.CenterCenter;
            else
                col.TextAlign = TextAlignEnum.LeftCenter;

            col.TextAlignFixed = col.TextAlign;
            col.Format = Formato;

            BrowseColsProps props = new BrowseColsProps();
            props.AutoSize = autosize;
            props.CheckBox = checkbox;
            col.UserData = props;
            col.AllowEditing = allowedit;

            if (checkbox)
            {
                col.ImageMap = listacheck;
                col.ImageAndText = false;
                col.DataMap = listacheck;
                col.ImageAlign = ImageAlignEnum.CenterCenter;
            }

            // A value list replaces the checkbox image map, so a column with both gets the list as
            // its data map and no images.
            if (Lista.Length > 0)
            {
                col.ImageMap = null;
                col.ImageAndText = false;
                col.DataMap = Funcoes.ListaToListDictionary(Lista);
                col.ImageAlign = ImageAlignEnum.CenterCenter;
            }
            if (tipo==typeof(Image))
            {
                col.ImageAndText = false;
                col.ImageAlign = ImageAlignEnum.CenterCenter;
                col.Style.ImageSpacing=50;
            }
            // The DataColumn stays in the table; only this local reference is released.
            coluna.Dispose();
        }

        /// <summary>
        /// funciona espalhada junto com C1FlexGrid.Row! não retorna o índice do objeto
        /// </summary>
        /// <param name="ColumnNameSort"></param>
        public void Ordena(string ColumnNameSort)
        {
            view.Sort = ColumnNameSort;
        }

        /// <summary>
        /// filtra resultados - tem de ser bem empregado, a estrutura não 
        /// tem índice nenhum (ex: Filtra("Codigo=1") )
        /// </summary>
        /// <param name="Filtro"></param>
        public void Filtra(string Filtro)
        {
            try
            {
                view.RowFilter = Filtro;
            }
            catch
            {
            }
        }
        /// <summary>
        /// Selecciona um index da tabela (de 1 a nRows)
        /// </summary>
        /// <param name="Index"></param>
        public void SeleccionaItem(int Index)
        {
            if (grid.Rows.Count > 1) //pelo menos 1 registo
            {
                // Setting row 0 first forces a change of current row even when Index is already
                // the current row.
                grid.Row = 0;
                grid.Row = Index;
            }
        }
        /// <summary>
        /// Limpa os registos, mantem as colunas
        /// </summary>
        public void LimpaTudo()
        {
            dt.Clear();
        }

        /// <summary>
        /// Limpa as linhas na grelha, mantem as colunas!
        /// </summary>
        public void LimpaGrid()
        {
            // Removes from the bottom up so earlier indexes stay valid, and stops at 1 to keep the
            // header row.
            for (int i = grid.Rows.Count - 1; i >= 1; i--)
                grid.Rows.Remove(i);
        }
        private void LimpaColunasELinhas()
        {
            for (int i = grid.Cols.Count - 1; i >= 0; i--)
                    grid.Cols.Remove(i);
            for (int i = grid.Rows.Count - 1; i >= 0; i--)
                grid.Rows.Remove(i);
        }
        /// <summary>
        /// Devolve do valor da coluna (ColumnName) do Índice (Index)
        /// Se Index = -1, usa a grid.Row; a linha 0 é o cabeçalho
        /// </summary>
        /// <param name="ColumnName"></param>
        /// <param name="Index"></param>
        /// <returns></returns>
        public Object GetValorColuna(string ColumnName, int Index)
        {
            // Grid row indexes start at 1 because row 0 is the header, so -1 means the current row
            // and 0 is the header.
            if (Index == -1)
                Index = grid.Row;
            string id = grid.GetData(Index, "Row_Index").ToString();
            DataRow linha = dt.Rows.Find(id);
            return (linha[ColumnName]);
        }
        /// <summary>
        /// Atribui valor (value) na coluna (ColumnName) do Índice (Index)
        /// Se Index = -1, usa a grid.Row; a linha 0 é o cabeçalho
        /// </summary>
        /// <param name="ColumnName"></param>
        /// <param name="value"></param>
        /// <param name="Index"></param>
        public void SetValorColuna(string ColumnName, object value, int Index)
        {
            if (Index == -1)
                Index = grid.Row;
            string id = grid.GetData(Index, "Row_Index").ToString();
            DataRow linha = dt.Rows.Find(id);
            linha[ColumnName] = value;
        }
        /// <summary>
        /// Eliminar uma linha
        /// Se Index = -1, usa a grid.Row; a linha 0 é o cabeçalho
        /// </summary>
        /// <param name="Index"></param>
        public void EliminaLinha(int Index)
        {

            if (Index == -1)
                Index = grid.Row;
            grid.Rows.Remove(Index);
        }
        /// <summary>
        /// Adiciona uma nova linha e devolve o seu índice na grid (-1 se o filtro a esconde)
        /// </summary>
        /// <returns></returns>
        public int AdicionaLinha()
        {
            // The single value fills the first column, Row_Index, with a new GUID that keeps the
            // primary key unique.
            string id = System.Guid.NewGuid().ToString();
            dt.Rows.Add(id);
            //não actualiza e redimiensiona de modo a ser 
            //contraproducente utilizar view neste ponto
            AutoResizeCols();
            // A sort or filter on the view can place the new row anywhere, so it is found by key.
            return (Procura(id, "Row_Index"));
        }

        public int Procura(object value, string ColumnName)
        {
            int coluna = FindCol(ColumnName);
            // The search starts at row 1 to skip the header; a column name that is not found gives
            // -1 from FindCol.
            return (grid.FindRow(value, 1, coluna, false));
        }
        public void Carrega(DataTable table)
        {
            dt.Clear();

            // The clone copies this table's columns, so only columns defined here are loaded and
            // extra source columns are ignored.
            DataTable dt1 = dt.Clone();
            for (int i = 0; i < table.Rows.Count; i++)
            {
                DataRow row = dt1.Rows.Add(System.Guid.NewGuid().ToString());

                for (int j = 0; j < dt1.Columns.Count; j++)
                {
                    string nomeCol = dt1.Columns[j].ColumnName;
                    if (table.Columns.Contains(nomeCol))
                    {
                        if (nomeCol.ToLower() != "row_index")
                        {
                            row[nomeCol] = table.Rows[i][nomeCol];
                        }
                        else
                        {
                            // A source Row_Index is never copied, so loaded rows cannot collide
                            // with the keys already in use.
                            row["Row_Index"]=System.Guid.NewGuid().ToString();
                        }
                    }
                }
            }
            // The table was cleared above, so the merge fills it only with the newly loaded rows.
            dt.Merge(dt1);
        }


        /// <summary>
        /// Redimensiona colunas para o conteúdo
        /// </summary>
        public void AutoResizeCols()
        {
            for (int i = 0; i < grid.Cols.Count; i++)
            {
                C1.Win.C1FlexGrid.Column col;
                col = grid.Cols[i];
                BrowseColsProps props = (BrowseColsProps)col.UserData;
                // Only columns created with autosize are resized.
                if (props.AutoSize == true)
                    grid.AutoSizeCol(i);
            }

        }
        /// <summary>
        /// Ajusta altura das linhas em simultâneo com as colunas
        /// </summary>
        public void AutoResizeRows()
        {
            grid.AutoSizeRows();
        }
        /// <summary>
        /// Procura coluna
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private int FindCol(string name)
        {
            try
            {
                Column col = grid.Cols[name];
                return (col.Index);
            }
            catch
            {
                return (-1);
            }
        }
        /// <summary>
        /// Check todos - doesn't work after datafield visible=false
        /// </summary>
        public void CheckTodosLiga(string ColumnName)
        {
            if (FindCol(ColumnName) >= 0)
            {
                C1.Win.C1FlexGrid.Column col;
                col = grid.Cols[ColumnName];
                BrowseColsProps props;
                props = (BrowseColsProps)col.UserData;
                if (props.CheckBox)
                {
                    // Works on all table rows, including rows hidden by the current filter.
                    for (int i = 0; i < dt.Rows.Count; i++)
                        dt.Rows[i][ColumnName] = 1;
                }


            }
        }
        /// <summary>
        /// Check nenhum - doesn't work after datafield visible=false
        /// </summary>
        public void CheckTodosDesliga(string ColumnName)
        {
            if (FindCol(ColumnName) >= 0)
            {
                C1.Win.C1FlexGrid.Column col;
                col = grid.Cols[ColumnName];
                BrowseColsProps props;
                props = (BrowseColsProps)col.UserData;
                if (props.CheckBox)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                        dt.Rows[i][ColumnName] = 0;
                }


            }
        }
        /// <summary>
        /// Check inverte - doesn't work after datafield visible=false
        /// </summary>
        public void CheckTodosInverte(string ColumnName)
        {
            if (FindCol(ColumnName) >= 0)
            {
                C1.Win.C1FlexGrid.Column col;
                col = grid.Cols[ColumnName];
                BrowseColsProps props;
                props = (BrowseColsProps)col.UserData;
                if (props.CheckBox)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // Works on the table rows, like CheckTodosLiga, so a filter or a sort on
                        // this column does not change which rows are inverted.
                        int valor = System.Convert.ToInt32(dt.Rows[i][ColumnName]);
                        dt.Rows[i][ColumnName] = 1 - valor;
                    }
                }


            }
        }
        /// <summary>
        /// Devolve todos os "ColumnRet" com a coluna "ColumnCheck" Checada
        /// doesn't work after datafield visible=false
        /// </summary>
        /// <returns></returns>
        public ArrayList RegistosCheckados(string ColumnCheck, string ColumnRet)
        {
            ArrayList retorno = new ArrayList();

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // The cast requires an int column; a null or other type throws.
                if ((int)dt.Rows[i][ColumnCheck] == 1)
                {
                    retorno.Add(dt.Rows[i][ColumnRet]);
                }
            }
            return (retorno);
        }

        public void SelTodosLiga()
        {
            // Row 0 is the header, so it is selected along with the data rows.
            for (int i = 0; i < grid.Rows.Count; i++)
                grid.Rows[i].Selected = true;
        }

        public void SelTodosDesliga()
        {
            for (int i = 0; i < grid.Rows.Count; i++)
                grid.Rows[i].Selected = false;
        }
        public void SelTodosInverte()
        {
            for (int i = 0; i < grid.Rows.Count; i++)
                grid.Rows[i].Selected = !grid.Rows[i].Selected;
        }
        public ArrayList RegistosSeleccionados(string ColumnRet)
        {
            ArrayList retorno = new ArrayList();

            // Starts at row 1 to skip the header, which SelTodosLiga also selects.
            for (int i = 1; i < grid.Rows.Count; i++)
            {
                if (grid.Rows[i].Selected == true)
                {
                    // Row_Index is read from the grid row and looked up in the table, so the order
                    // follows the grid's sort, not the table.
                    string id = grid.GetData(i, "Row_Index").ToString();
                    DataRow linha = dt.Rows.Find(id);
                    retorno.Add((linha[ColumnRet]));
                }
            }


            return (retorno);
        }

        public double SomaColuna(string ColumnName)
        {
            double retorno = 0;
            // Only double columns are summed; any other type returns 0.
            if (grid.Cols[ColumnName].DataType == typeof(double))
            {
                
                for (int i = 1; i < grid.Rows.Count; i++)
                {
                    object valor = GetValorColuna(ColumnName,i);
                    // Empty cells (DBNull, whose text is empty) are skipped so the cast to double
                    // does not fail.
                    if (valor.ToString().Length > 0)
                        retorno = retorno + (double)valor;
                }
            }
            return (retorno);
        }
    }
}
