-- Schema of the company database used by the JalroMex warehouse handheld.
-- Only the tables, columns and stored procedures that src/ reads or writes.
-- Dates are varchar(10) year-first text ('2026-12-13'); the datasys of clilinenc and MovProduto
-- is varchar(19) text.
-- Stock balance procedures (SaldoProduto*): entries (afectastk 'E...') add quantnormal, exits
-- ('S...') take it away. Blank filters arrive as '%', so every filter compares with LIKE.

CREATE TABLE ParamGeral (
    CasaDec int,
    CasaDecPreco int,
    CasaDecQuant int,
    Cambiodef varchar(3),
    Valcambiodef money,
    TabDescontosMandaDataVazia varchar(1)
)
GO

CREATE TABLE utilizador (
    codigo varchar(2) NOT NULL PRIMARY KEY,
    login varchar(30)
)
GO

CREATE TABLE utilconfgeral (
    utilizador varchar(2) NOT NULL PRIMARY KEY,
    armazem varchar(3),
    precario varchar(1),
    pvp varchar(1),
    descontos varchar(1),
    desconto1 varchar(1),
    desconto2 varchar(1),
    desconto3 varchar(1),
    caixa varchar(2),
    tipofac varchar(3),
    venddef varchar(1),
    vendedorutil varchar(2)
)
GO

CREATE TABLE TabTipoMov (
    Codigo varchar(3) NOT NULL PRIMARY KEY,
    AfectaCli varchar(2),
    AfectaSTK varchar(2)
)
GO

CREATE TABLE TabFamCli (
    codigo varchar(3) NOT NULL PRIMARY KEY,
    ConsideraWT int
)
GO

CREATE TABLE Clientes (
    codigo varchar(10) NOT NULL PRIMARY KEY,
    Familia varchar(3),
    desconto1 money,
    desconto2 money,
    desconto3 money,
    precostock varchar(1),
    vendedor varchar(2),
    decvalor int,
    arrevalor int,
    decdesc int,
    arredesc int,
    deciva int,
    arreiva int,
    decmerlin int,
    arremerlin int,
    decdesclin int,
    arredesclin int,
    decivalin int,
    arreivalin int,
    decmergeral int,
    arremergeral int,
    decdescgeral int,
    arredescgeral int,
    decivageral int,
    arreivageral int,
    dectotalgeral int,
    arretotalgeral int
)
GO

CREATE TABLE climovenc (
    NumRegisto int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    numenc varchar(10),
    CodCliente varchar(10),
    Descricao varchar(50),
    situacao varchar(1),
    numcontrolo varchar(8)
)
GO

CREATE TABLE clilinenc (
    NumRegisto int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    NumEnc varchar(10),
    numordem varchar(6),
    numRegi bigint,
    codproduto varchar(15),
    descricao varchar(50),
    precovenda money,
    precoAplic money,
    precofixo varchar(1),
    Upcusto money,
    PMC money,
    desc1 money,
    desc2 money,
    desc3 money,
    ivatabvenda varchar(2),
    ivataxavenda money,
    ivatabcompra varchar(2),
    ivataxacompra money,
    quantidade money,
    tipomov varchar(2),
    tipofac varchar(3),
    datamov varchar(10),
    unidadevenda varchar(3),
    estacao varchar(1),
    sexo varchar(1),
    referencia varchar(10),
    modelo varchar(10),
    cor varchar(10),
    tamanho varchar(5),
    comprimento varchar(5),
    fornece varchar(10),
    chave varchar(52),
    numencfor varchar(10),
    vendedor varchar(2),
    obslinha text,
    quantcubicagem money,
    Cubicagem1 money,
    Cubicagem2 money,
    Cubicagem3 money,
    QuantConvert money,
    Paletes money,
    pecas money,
    utilizador varchar(2),
    datasys varchar(19),
    estado_pda int DEFAULT 0,
    forcada int DEFAULT 0,
    numcontrolo varchar(8),
    rotura varchar(8)
)
GO

CREATE TABLE Tabiva (
    codigo varchar(2) NOT NULL PRIMARY KEY,
    taxa money,
    incluido int
)
GO

CREATE TABLE produtos (
    codigo varchar(15) NOT NULL PRIMARY KEY,
    Descricao varchar(50),
    VendedorHabitual varchar(2),
    medic varchar(1),
    unidadevenda varchar(3),
    ivataxacompra money,
    ivataxavenda money,
    IvaTabVenda varchar(2),
    IvaTabCompra varchar(2),
    precomediocusto money,
    ultprecocompra money,
    ultprecocusto money,
    ForneceExterno varchar(10),
    CtrlExistencia varchar(1),
    lote int,
    FormulaLote varchar(20),
    ControlaDataValidade_Fabrico int,
    precovenda1 money,
    precovenda2 money,
    precovenda3 money,
    precovenda4 money,
    precovenda5 money,
    precovenda6 money,
    precovenda7 money,
    descontovenda1 money,
    descontovenda2 money,
    descontovenda3 money
)
GO

CREATE TABLE MovProduto (
    NumRegisto int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    wusados varchar(1),
    codigo varchar(15),
    descricao varchar(50),
    tipo varchar(3),
    numero varchar(8),
    ano varchar(4),
    data varchar(10),
    preco money,
    quantnormal money,
    quantconvert bigint,
    quantcubicagem money,
    cubicagem1 money,
    cubicagem2 money,
    cubicagem3 money,
    ivatabela varchar(2),
    ivataxa money,
    valoriva money,
    descontoper1 money,
    descontoper2 money,
    descontoper3 money,
    descontopergeral money,
    valdesconto1 money,
    valdesconto2 money,
    valdesconto3 money,
    valdescontogeral money,
    totaldesconto money,
    valdespesa money,
    despesaper money,
    valoriliq money,
    pvpaplicado varchar(1),
    precoaplicado money,
    pmcusto money,
    upcusto money,
    upcompra money,
    portes money,
    terceiro varchar(10),
    clifor varchar(1),
    unidade varchar(3),
    vendedor varchar(2),
    armazem varchar(3),
    afectacli varchar(2),
    afectafor varchar(2),
    afectastk varchar(2),
    sinal int,
    caixa varchar(2),
    aplic varchar(2),
    tipoencomenda varchar(3),
    numencomenda varchar(10),
    RegiEncomenda bigint,
    tipoguia varchar(3),
    numguia varchar(8),
    dataguia varchar(10),
    estacao varchar(1),
    sexo varchar(1),
    referencia varchar(10),
    modelo varchar(10),
    cor varchar(10),
    tamanho varchar(5),
    comprimento varchar(5),
    fornece varchar(10),
    obslinha text,
    chave varchar(52),
    utilizador varchar(2),
    datasys varchar(19),
    integrou varchar(1),
    contacontab varchar(20),
    fechado varchar(1),
    proddiversos varchar(1),
    localizacao varchar(5),
    outunicod varchar(3),
    outuniquant money,
    imptrans varchar(1),
    cambio varchar(3),
    valcambio money,
    vendedorfixo varchar(2),
    lote varchar(10),
    datavalidade varchar(10),
    datafabrico varchar(10),
    taxairs money,
    incidirs money,
    valorirs money,
    numcontrolo varchar(8),
    rotura varchar(4),
    selecfecha int,
    ordem_edi int,
    datadevolucao varchar(10),
    identifica varchar(50),
    paletes money,
    pecas money,
    docpublicidade varchar(10),
    docassinatura varchar(10),
    numordemassipub varchar(10),
    bonus int,
    codigobarras varchar(40)
)
GO

CREATE TABLE ReqPedidosCopia (
    numcontrolo varchar(8),
    cliente varchar(10),
    produto varchar(15),
    rotura varchar(8)
)
GO

CREATE TABLE settings (
    chave varchar(100) NOT NULL PRIMARY KEY,
    intvalue int
)
GO

CREATE TABLE tabdescontos (
    NumRegisto int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    cliente varchar(10),
    produto varchar(15),
    armazem varchar(3),
    DataInicial varchar(10),
    DataFinal varchar(10),
    PrecoDesc varchar(1),
    PrecoDigit money,
    PrecoPro varchar(1),
    Desc1Digit money,
    Desc2Digit money,
    Desc3Digit money,
    DescCli varchar(1),
    DescPro varchar(1)
)
GO

CREATE TABLE Bonus (
    NumRegisto int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    codigo varchar(10),
    Cliente varchar(10),
    Produto varchar(15),
    Armazem varchar(3),
    DataInicial varchar(10),
    DataFinal varchar(10),
    FormulaAcumulativa varchar(1),
    FormulaPatamar varchar(1)
)
GO

CREATE TABLE BonusPatamares (
    Codigo varchar(10),
    LimiteMinimo money,
    LimiteMaximo money,
    BonusQuantidade money
)
GO

CREATE TABLE configenc (
    numcontrolo bigint
)
GO

CREATE TABLE TabProdutoLotePreco (
    Produto varchar(15),
    Lote varchar(10),
    PrecoVenda money
)
GO

CREATE TABLE LogGeral (
    NumRegisto int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Utilizador varchar(2),
    Modulo varchar(2),
    Accao varchar(1),
    Observa text,
    Descricao varchar(100),
    Valor money,
    Tipo varchar(3),
    Numero varchar(8),
    Ano varchar(4),
    Produto varchar(15),
    Terceiro varchar(10),
    Datasys varchar(50)
)
GO

CREATE PROCEDURE MeteNoLogGeral @Utilizador varchar(2), @Modulo varchar(2), @Accao varchar(1), @Observa text, @Descricao varchar(100), @Valor money, @Tipo varchar(3), @Numero varchar(8), @Ano varchar(4), @Produto varchar(15), @Terceiro varchar(10), @Datasys varchar(50) AS BEGIN INSERT INTO LogGeral (Utilizador, Modulo, Accao, Observa, Descricao, Valor, Tipo, Numero, Ano, Produto, Terceiro, Datasys) VALUES (@Utilizador, @Modulo, @Accao, @Observa, @Descricao, @Valor, @Tipo, @Numero, @Ano, @Produto, @Terceiro, @Datasys) END
GO

CREATE PROCEDURE SaldoProduto @Produto varchar(15), @Armazem varchar(3), @Localizacao varchar(5), @Lote varchar(10), @Estacao varchar(1), @Sexo varchar(1), @Referencia varchar(10), @Modelo varchar(10), @Cor varchar(10), @Tamanho varchar(5), @Comprimento varchar(5), @Fornece varchar(10), @Existencia int OUTPUT AS BEGIN SELECT @Existencia = isnull(sum(case when afectastk like 'E%' then quantnormal when afectastk like 'S%' then -quantnormal else 0 end),0) FROM MovProduto WHERE codigo LIKE @Produto AND isnull(armazem,'') LIKE @Armazem AND isnull(localizacao,'') LIKE @Localizacao AND isnull(lote,'') LIKE @Lote AND isnull(estacao,'') LIKE @Estacao AND isnull(sexo,'') LIKE @Sexo AND isnull(referencia,'') LIKE @Referencia AND isnull(modelo,'') LIKE @Modelo AND isnull(cor,'') LIKE @Cor AND isnull(tamanho,'') LIKE @Tamanho AND isnull(comprimento,'') LIKE @Comprimento AND isnull(fornece,'') LIKE @Fornece END
GO

CREATE PROCEDURE SaldoProduto_Pro @Produto varchar(15), @Existencia int OUTPUT AS BEGIN SELECT @Existencia = isnull(sum(case when afectastk like 'E%' then quantnormal when afectastk like 'S%' then -quantnormal else 0 end),0) FROM MovProduto WHERE codigo LIKE @Produto END
GO

CREATE PROCEDURE SaldoProduto_ProLote @Produto varchar(15), @Lote varchar(10), @Existencia int OUTPUT AS BEGIN SELECT @Existencia = isnull(sum(case when afectastk like 'E%' then quantnormal when afectastk like 'S%' then -quantnormal else 0 end),0) FROM MovProduto WHERE codigo LIKE @Produto AND isnull(lote,'') LIKE @Lote END
GO

CREATE PROCEDURE SaldoProduto_ProArm @Produto varchar(15), @Armazem varchar(3), @Existencia int OUTPUT AS BEGIN SELECT @Existencia = isnull(sum(case when afectastk like 'E%' then quantnormal when afectastk like 'S%' then -quantnormal else 0 end),0) FROM MovProduto WHERE codigo LIKE @Produto AND isnull(armazem,'') LIKE @Armazem END
GO

CREATE PROCEDURE SaldoProduto_ProArmLoc @Produto varchar(15), @Armazem varchar(3), @Localizacao varchar(5), @Existencia int OUTPUT AS BEGIN SELECT @Existencia = isnull(sum(case when afectastk like 'E%' then quantnormal when afectastk like 'S%' then -quantnormal else 0 end),0) FROM MovProduto WHERE codigo LIKE @Produto AND isnull(armazem,'') LIKE @Armazem AND isnull(localizacao,'') LIKE @Localizacao END
GO

CREATE PROCEDURE SaldoProduto_ProArmLocLote @Produto varchar(15), @Armazem varchar(3), @Localizacao varchar(5), @Lote varchar(10), @Existencia int OUTPUT AS BEGIN SELECT @Existencia = isnull(sum(case when afectastk like 'E%' then quantnormal when afectastk like 'S%' then -quantnormal else 0 end),0) FROM MovProduto WHERE codigo LIKE @Produto AND isnull(armazem,'') LIKE @Armazem AND isnull(localizacao,'') LIKE @Localizacao AND isnull(lote,'') LIKE @Lote END
GO

CREATE PROCEDURE saldoproduto_proarmloclote_dtfabricovalidade @Produto varchar(15), @Armazem varchar(3), @Localizacao varchar(5), @Lote varchar(10), @DataFabrico varchar(10), @DataValidade varchar(10), @Existencia int OUTPUT AS BEGIN SELECT @Existencia = isnull(sum(case when afectastk like 'E%' then quantnormal when afectastk like 'S%' then -quantnormal else 0 end),0) FROM MovProduto WHERE codigo LIKE @Produto AND isnull(armazem,'') LIKE @Armazem AND isnull(localizacao,'') LIKE @Localizacao AND isnull(lote,'') LIKE @Lote AND isnull(datafabrico,'') LIKE @DataFabrico AND isnull(datavalidade,'') LIKE @DataValidade END
GO
