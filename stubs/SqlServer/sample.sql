-- Sample data for the stand-in SQL Server (load after db/schema.sql). Not real company data.
-- Identity columns (NumRegisto) are not given: rows get 1, 2, 3... in insert order.

-- Company: 2 decimal places everywhere, euro, promotions searched by date.
INSERT INTO ParamGeral (CasaDec, CasaDecPreco, CasaDecQuant, Cambiodef, Valcambiodef, TabDescontosMandaDataVazia) VALUES (2, 2, 2, 'EUR', 1, '0')
GO

-- Users: the handheld logs in as pda (password pda2026) and becomes user 01.
INSERT INTO utilizador (codigo, login) VALUES ('01', 'pda')
INSERT INTO utilizador (codigo, login) VALUES ('02', 'escritorio')
GO

-- precario 'P' + pvp '1': price from produtos.precovenda1.
-- descontos 'C' + desconto1..3 '1','2','3': discounts from clientes.desconto1..3.
-- venddef 'C': the seller comes from the customer record.
INSERT INTO utilconfgeral (utilizador, armazem, precario, pvp, descontos, desconto1, desconto2, desconto3, caixa, tipofac, venddef, vendedorutil) VALUES ('01', '01', 'P', '1', 'C', '1', '2', '3', '01', 'FAC', 'C', '01')
INSERT INTO utilconfgeral (utilizador, armazem, precario, pvp, descontos, desconto1, desconto2, desconto3, caixa, tipofac, venddef, vendedorutil) VALUES ('02', '01', 'C', '1', 'P', '1', '2', '3', '02', 'FAC', 'U', '02')
GO

-- Movement types: FAC takes stock out (used by the handheld), ENT brings stock in, ENC (order) does not move stock.
INSERT INTO TabTipoMov (Codigo, AfectaCli, AfectaSTK) VALUES ('FAC', 'D', 'S')
INSERT INTO TabTipoMov (Codigo, AfectaCli, AfectaSTK) VALUES ('ENT', '', 'E')
INSERT INTO TabTipoMov (Codigo, AfectaCli, AfectaSTK) VALUES ('ENC', '', '')
GO

-- Client families: 01 is picked in the warehouse (ConsideraWT 1), 02 is not.
INSERT INTO TabFamCli (codigo, ConsideraWT) VALUES ('01', 1)
INSERT INTO TabFamCli (codigo, ConsideraWT) VALUES ('02', 0)
GO

-- Clients: rounding 2 places, mode 1 (round to nearest) for every amount.
INSERT INTO Clientes (codigo, Familia, desconto1, desconto2, desconto3, precostock, vendedor, decvalor, arrevalor, decdesc, arredesc, deciva, arreiva, decmerlin, arremerlin, decdesclin, arredesclin, decivalin, arreivalin, decmergeral, arremergeral, decdescgeral, arredescgeral, decivageral, arreivageral, dectotalgeral, arretotalgeral) VALUES ('C001', '01', 5, 0, 0, '1', '01', 2, 1, 2, 1, 2, 1, 2, 1, 2, 1, 2, 1, 2, 1, 2, 1, 2, 1, 2, 1)
INSERT INTO Clientes (codigo, Familia, desconto1, desconto2, desconto3, precostock, vendedor, decvalor, arrevalor, decdesc, arredesc, deciva, arreiva, decmerlin, arremerlin, decdesclin, arredesclin, decivalin, arreivalin, decmergeral, arremergeral, decdescgeral, arredescgeral, decivageral, arreivageral, dectotalgeral, arretotalgeral) VALUES ('C002', '01', 0, 0, 0, '2', '01', 2, 1, 2, 1, 2, 1, 2, 1, 2, 1, 2, 1, 2, 1, 2, 1, 2, 1, 2, 1)
INSERT INTO Clientes (codigo, Familia, desconto1, desconto2, desconto3, precostock, vendedor, decvalor, arrevalor, decdesc, arredesc, deciva, arreiva, decmerlin, arremerlin, decdesclin, arredesclin, decivalin, arreivalin, decmergeral, arremergeral, decdescgeral, arredescgeral, decivageral, arreivageral, dectotalgeral, arretotalgeral) VALUES ('C003', '01', 10, 2, 0, '1', '02', 2, 1, 2, 1, 2, 1, 2, 1, 2, 1, 2, 1, 2, 1, 2, 1, 2, 1, 2, 1)
INSERT INTO Clientes (codigo, Familia, desconto1, desconto2, desconto3, precostock, vendedor, decvalor, arrevalor, decdesc, arredesc, deciva, arreiva, decmerlin, arremerlin, decdesclin, arredesclin, decivalin, arreivalin, decmergeral, arremergeral, decdescgeral, arredescgeral, decivageral, arreivageral, dectotalgeral, arretotalgeral) VALUES ('C004', '02', 0, 0, 0, '1', '02', 2, 1, 2, 1, 2, 1, 2, 1, 2, 1, 2, 1, 2, 1, 2, 1, 2, 1, 2, 1)
GO

-- VAT tables (prices exclude VAT).
INSERT INTO Tabiva (codigo, taxa, incluido) VALUES ('1', 6, 0)
INSERT INTO Tabiva (codigo, taxa, incluido) VALUES ('2', 13, 0)
INSERT INTO Tabiva (codigo, taxa, incluido) VALUES ('3', 23, 0)
GO

-- Products: all control stock (CtrlExistencia '1'); P004 needs a lot (lote 1).
INSERT INTO produtos (codigo, Descricao, VendedorHabitual, medic, unidadevenda, ivataxacompra, ivataxavenda, IvaTabVenda, IvaTabCompra, precomediocusto, ultprecocompra, ultprecocusto, ForneceExterno, CtrlExistencia, lote, FormulaLote, ControlaDataValidade_Fabrico, precovenda1, precovenda2, precovenda3, precovenda4, precovenda5, precovenda6, precovenda7, descontovenda1, descontovenda2, descontovenda3) VALUES ('P001', 'Arroz Agulha 1kg', '01', '0', 'UN', 6, 6, '1', '1', 0.80, 0.82, 0.82, 'F001', '1', 0, '', 0, 1.20, 1.15, 1.10, 1.05, 1.00, 0.95, 0.90, 0, 0, 0)
INSERT INTO produtos (codigo, Descricao, VendedorHabitual, medic, unidadevenda, ivataxacompra, ivataxavenda, IvaTabVenda, IvaTabCompra, precomediocusto, ultprecocompra, ultprecocusto, ForneceExterno, CtrlExistencia, lote, FormulaLote, ControlaDataValidade_Fabrico, precovenda1, precovenda2, precovenda3, precovenda4, precovenda5, precovenda6, precovenda7, descontovenda1, descontovenda2, descontovenda3) VALUES ('P002', 'Azeite Virgem Extra 1L', '01', '0', 'UN', 6, 6, '1', '1', 4.90, 5.00, 5.00, 'F002', '1', 0, '', 0, 6.50, 6.30, 6.10, 5.90, 5.70, 5.50, 5.30, 2, 0, 0)
INSERT INTO produtos (codigo, Descricao, VendedorHabitual, medic, unidadevenda, ivataxacompra, ivataxavenda, IvaTabVenda, IvaTabCompra, precomediocusto, ultprecocompra, ultprecocusto, ForneceExterno, CtrlExistencia, lote, FormulaLote, ControlaDataValidade_Fabrico, precovenda1, precovenda2, precovenda3, precovenda4, precovenda5, precovenda6, precovenda7, descontovenda1, descontovenda2, descontovenda3) VALUES ('P003', 'Leite UHT Meio Gordo 1L', '02', '0', 'UN', 6, 6, '1', '1', 0.55, 0.56, 0.56, 'F003', '1', 0, '', 0, 0.85, 0.82, 0.80, 0.78, 0.76, 0.74, 0.72, 0, 0, 0)
INSERT INTO produtos (codigo, Descricao, VendedorHabitual, medic, unidadevenda, ivataxacompra, ivataxavenda, IvaTabVenda, IvaTabCompra, precomediocusto, ultprecocompra, ultprecocusto, ForneceExterno, CtrlExistencia, lote, FormulaLote, ControlaDataValidade_Fabrico, precovenda1, precovenda2, precovenda3, precovenda4, precovenda5, precovenda6, precovenda7, descontovenda1, descontovenda2, descontovenda3) VALUES ('P004', 'Vinho Tinto Douro 75cl', '02', '0', 'GF', 23, 23, '3', '3', 3.10, 3.20, 3.20, 'F004', '1', 1, '', 1, 4.90, 4.70, 4.50, 4.30, 4.10, 3.90, 3.70, 0, 0, 0)
INSERT INTO produtos (codigo, Descricao, VendedorHabitual, medic, unidadevenda, ivataxacompra, ivataxavenda, IvaTabVenda, IvaTabCompra, precomediocusto, ultprecocompra, ultprecocusto, ForneceExterno, CtrlExistencia, lote, FormulaLote, ControlaDataValidade_Fabrico, precovenda1, precovenda2, precovenda3, precovenda4, precovenda5, precovenda6, precovenda7, descontovenda1, descontovenda2, descontovenda3) VALUES ('P005', 'Detergente Loica 1L', '01', '0', 'UN', 23, 23, '3', '3', 1.40, 1.45, 1.45, 'F001', '1', 0, '', 0, 2.35, 2.25, 2.15, 2.05, 1.95, 1.85, 1.75, 0, 0, 0)
GO

-- Stock (MovProduto). Warehouse 01, location '0' (how the code stores a blank location).
-- Balances in 01: P001 90 (100 in, 10 out for finished order 0999), P002 3, P003 240, P004 42 (L2026A 30 + L2026B 12), P005 50.
-- P002 also has 20 in warehouse 02.
INSERT INTO MovProduto (wusados, codigo, descricao, tipo, numero, ano, data, preco, quantnormal, armazem, localizacao, lote, datavalidade, datafabrico, afectacli, afectafor, afectastk, sinal, terceiro, clifor, estacao, sexo, referencia, modelo, cor, tamanho, comprimento, fornece, tipoencomenda, numencomenda, RegiEncomenda, utilizador, datasys) VALUES ('', 'P001', 'Arroz Agulha 1kg', 'ENT', '1', '2026', '2026-12-01', 0.82, 100, '01', '0', '', '', '', '', '', 'E', 1, '', '', '', '', '', '', '', '', '', 'F001', '', '', 0, '01', '2026-12-01 09:00:00')
INSERT INTO MovProduto (wusados, codigo, descricao, tipo, numero, ano, data, preco, quantnormal, armazem, localizacao, lote, datavalidade, datafabrico, afectacli, afectafor, afectastk, sinal, terceiro, clifor, estacao, sexo, referencia, modelo, cor, tamanho, comprimento, fornece, tipoencomenda, numencomenda, RegiEncomenda, utilizador, datasys) VALUES ('', 'P002', 'Azeite Virgem Extra 1L', 'ENT', '1', '2026', '2026-12-01', 5.00, 3, '01', '0', '', '', '', '', '', 'E', 1, '', '', '', '', '', '', '', '', '', 'F002', '', '', 0, '01', '2026-12-01 09:00:00')
INSERT INTO MovProduto (wusados, codigo, descricao, tipo, numero, ano, data, preco, quantnormal, armazem, localizacao, lote, datavalidade, datafabrico, afectacli, afectafor, afectastk, sinal, terceiro, clifor, estacao, sexo, referencia, modelo, cor, tamanho, comprimento, fornece, tipoencomenda, numencomenda, RegiEncomenda, utilizador, datasys) VALUES ('', 'P002', 'Azeite Virgem Extra 1L', 'ENT', '1', '2026', '2026-12-01', 5.00, 20, '02', '0', '', '', '', '', '', 'E', 1, '', '', '', '', '', '', '', '', '', 'F002', '', '', 0, '01', '2026-12-01 09:00:00')
INSERT INTO MovProduto (wusados, codigo, descricao, tipo, numero, ano, data, preco, quantnormal, armazem, localizacao, lote, datavalidade, datafabrico, afectacli, afectafor, afectastk, sinal, terceiro, clifor, estacao, sexo, referencia, modelo, cor, tamanho, comprimento, fornece, tipoencomenda, numencomenda, RegiEncomenda, utilizador, datasys) VALUES ('', 'P003', 'Leite UHT Meio Gordo 1L', 'ENT', '1', '2026', '2026-12-01', 0.56, 240, '01', '0', '', '', '', '', '', 'E', 1, '', '', '', '', '', '', '', '', '', 'F003', '', '', 0, '01', '2026-12-01 09:00:00')
INSERT INTO MovProduto (wusados, codigo, descricao, tipo, numero, ano, data, preco, quantnormal, armazem, localizacao, lote, datavalidade, datafabrico, afectacli, afectafor, afectastk, sinal, terceiro, clifor, estacao, sexo, referencia, modelo, cor, tamanho, comprimento, fornece, tipoencomenda, numencomenda, RegiEncomenda, utilizador, datasys) VALUES ('', 'P004', 'Vinho Tinto Douro 75cl', 'ENT', '1', '2026', '2026-12-01', 3.20, 30, '01', '0', 'L2026A', '2029-06-30', '2026-03-15', '', '', 'E', 1, '', '', '', '', '', '', '', '', '', 'F004', '', '', 0, '01', '2026-12-01 09:00:00')
INSERT INTO MovProduto (wusados, codigo, descricao, tipo, numero, ano, data, preco, quantnormal, armazem, localizacao, lote, datavalidade, datafabrico, afectacli, afectafor, afectastk, sinal, terceiro, clifor, estacao, sexo, referencia, modelo, cor, tamanho, comprimento, fornece, tipoencomenda, numencomenda, RegiEncomenda, utilizador, datasys) VALUES ('', 'P004', 'Vinho Tinto Douro 75cl', 'ENT', '1', '2026', '2026-12-01', 3.20, 12, '01', '0', 'L2026B', '2029-10-31', '2026-07-20', '', '', 'E', 1, '', '', '', '', '', '', '', '', '', 'F004', '', '', 0, '01', '2026-12-01 09:00:00')
INSERT INTO MovProduto (wusados, codigo, descricao, tipo, numero, ano, data, preco, quantnormal, armazem, localizacao, lote, datavalidade, datafabrico, afectacli, afectafor, afectastk, sinal, terceiro, clifor, estacao, sexo, referencia, modelo, cor, tamanho, comprimento, fornece, tipoencomenda, numencomenda, RegiEncomenda, utilizador, datasys) VALUES ('', 'P005', 'Detergente Loica 1L', 'ENT', '1', '2026', '2026-12-01', 1.45, 50, '01', '0', '', '', '', '', '', 'E', 1, '', '', '', '', '', '', '', '', '', 'F001', '', '', 0, '01', '2026-12-01 09:00:00')
INSERT INTO MovProduto (wusados, codigo, descricao, tipo, numero, ano, data, preco, quantnormal, armazem, localizacao, lote, datavalidade, datafabrico, afectacli, afectafor, afectastk, sinal, terceiro, clifor, estacao, sexo, referencia, modelo, cor, tamanho, comprimento, fornece, tipoencomenda, numencomenda, RegiEncomenda, utilizador, datasys) VALUES ('', 'P001', 'Arroz Agulha 1kg', 'FAC', '', '2026', '2026-12-04', 1.20, 10, '01', '0', '', '', '', 'D', '', 'S', 1, 'C001', 'C', '', '', '', '', '', '', '', 'F001', 'Cli', '0999', 12, '01', '2026-12-04 16:00:00')
GO

-- Orders (climovenc). NumRegisto 1..5 in this order.
-- Open orders of picked (ConsideraWT) clients, listed by name: Adega Rocha 1003, Cafe Central 1002, Mercearia Silva 1001.
INSERT INTO climovenc (numenc, CodCliente, Descricao, situacao, numcontrolo) VALUES ('1001', 'C001', 'Mercearia Silva', 'A', '')
INSERT INTO climovenc (numenc, CodCliente, Descricao, situacao, numcontrolo) VALUES ('1002', 'C002', 'Cafe Central', 'A', '500')
INSERT INTO climovenc (numenc, CodCliente, Descricao, situacao, numcontrolo) VALUES ('1003', 'C003', 'Adega Rocha', 'A', '')
-- Open, but the client family is not picked in the warehouse: not listed.
INSERT INTO climovenc (numenc, CodCliente, Descricao, situacao, numcontrolo) VALUES ('1004', 'C004', 'Restaurante Marques', 'A', '')
-- Already finished: not listed.
INSERT INTO climovenc (numenc, CodCliente, Descricao, situacao, numcontrolo) VALUES ('0999', 'C001', 'Mercearia Silva', 'F', '')
GO

-- Order lines (clilinenc, tipomov 'E'; the handheld adds tipomov 'S' lines as it picks). NumRegisto 1..12 in this order.
INSERT INTO clilinenc (NumEnc, numordem, numRegi, codproduto, descricao, precovenda, precoAplic, desc1, desc2, desc3, ivatabvenda, ivataxavenda, ivatabcompra, ivataxacompra, quantidade, tipomov, tipofac, datamov, unidadevenda, fornece, vendedor, obslinha, utilizador, datasys, estado_pda, forcada, numcontrolo, rotura) VALUES ('1001', '1', 1, 'P001', 'Arroz Agulha 1kg', 1.20, 1.20, 5, 0, 0, '1', 6, '1', 6, 10, 'E', 'ENC', '2026-12-10', 'UN', 'F001', '01', '', '02', '2026-12-10 10:00:00', 0, 0, '', '')
INSERT INTO clilinenc (NumEnc, numordem, numRegi, codproduto, descricao, precovenda, precoAplic, desc1, desc2, desc3, ivatabvenda, ivataxavenda, ivatabcompra, ivataxacompra, quantidade, tipomov, tipofac, datamov, unidadevenda, fornece, vendedor, obslinha, utilizador, datasys, estado_pda, forcada, numcontrolo, rotura) VALUES ('1001', '2', 2, 'P002', 'Azeite Virgem Extra 1L', 6.50, 6.50, 5, 0, 0, '1', 6, '1', 6, 5, 'E', 'ENC', '2026-12-10', 'UN', 'F002', '01', '', '02', '2026-12-10 10:00:00', 0, 0, '', '')
INSERT INTO clilinenc (NumEnc, numordem, numRegi, codproduto, descricao, precovenda, precoAplic, desc1, desc2, desc3, ivatabvenda, ivataxavenda, ivatabcompra, ivataxacompra, quantidade, tipomov, tipofac, datamov, unidadevenda, fornece, vendedor, obslinha, utilizador, datasys, estado_pda, forcada, numcontrolo, rotura) VALUES ('1001', '3', 3, 'P003', 'Leite UHT Meio Gordo 1L', 0.85, 0.85, 5, 0, 0, '1', 6, '1', 6, 24, 'E', 'ENC', '2026-12-10', 'UN', 'F003', '01', '', '02', '2026-12-10 10:00:00', 0, 0, '', '')
INSERT INTO clilinenc (NumEnc, numordem, numRegi, codproduto, descricao, precovenda, precoAplic, desc1, desc2, desc3, ivatabvenda, ivataxavenda, ivatabcompra, ivataxacompra, quantidade, tipomov, tipofac, datamov, unidadevenda, fornece, vendedor, obslinha, utilizador, datasys, estado_pda, forcada, numcontrolo, rotura) VALUES ('1002', '1', 4, 'P001', 'Arroz Agulha 1kg', 1.15, 1.15, 0, 0, 0, '1', 6, '1', 6, 20, 'E', 'ENC', '2026-12-11', 'UN', 'F001', '01', '', '02', '2026-12-11 11:00:00', 0, 0, '500', '')
INSERT INTO clilinenc (NumEnc, numordem, numRegi, codproduto, descricao, precovenda, precoAplic, desc1, desc2, desc3, ivatabvenda, ivataxavenda, ivatabcompra, ivataxacompra, quantidade, tipomov, tipofac, datamov, unidadevenda, fornece, vendedor, obslinha, utilizador, datasys, estado_pda, forcada, numcontrolo, rotura) VALUES ('1002', '2', 5, 'P004', 'Vinho Tinto Douro 75cl', 4.70, 4.70, 0, 0, 0, '3', 23, '3', 23, 6, 'E', 'ENC', '2026-12-11', 'GF', 'F004', '01', '', '02', '2026-12-11 11:00:00', 0, 0, '500', '')
INSERT INTO clilinenc (NumEnc, numordem, numRegi, codproduto, descricao, precovenda, precoAplic, desc1, desc2, desc3, ivatabvenda, ivataxavenda, ivatabcompra, ivataxacompra, quantidade, tipomov, tipofac, datamov, unidadevenda, fornece, vendedor, obslinha, utilizador, datasys, estado_pda, forcada, numcontrolo, rotura) VALUES ('1002', '3', 6, 'P002', 'Azeite Virgem Extra 1L', 6.30, 6.30, 0, 0, 0, '1', 6, '1', 6, 4, 'E', 'ENC', '2026-12-11', 'UN', 'F002', '01', '', '02', '2026-12-11 11:00:00', 0, 0, '500', '')
INSERT INTO clilinenc (NumEnc, numordem, numRegi, codproduto, descricao, precovenda, precoAplic, desc1, desc2, desc3, ivatabvenda, ivataxavenda, ivatabcompra, ivataxacompra, quantidade, tipomov, tipofac, datamov, unidadevenda, fornece, vendedor, obslinha, utilizador, datasys, estado_pda, forcada, numcontrolo, rotura) VALUES ('1003', '1', 7, 'P004', 'Vinho Tinto Douro 75cl', 4.90, 4.90, 10, 2, 0, '3', 23, '3', 23, 12, 'E', 'ENC', '2026-12-12', 'GF', 'F004', '02', '', '02', '2026-12-12 09:30:00', 0, 0, '', '')
INSERT INTO clilinenc (NumEnc, numordem, numRegi, codproduto, descricao, precovenda, precoAplic, desc1, desc2, desc3, ivatabvenda, ivataxavenda, ivatabcompra, ivataxacompra, quantidade, tipomov, tipofac, datamov, unidadevenda, fornece, vendedor, obslinha, utilizador, datasys, estado_pda, forcada, numcontrolo, rotura) VALUES ('1003', '2', 8, 'P005', 'Detergente Loica 1L', 2.35, 2.35, 10, 2, 0, '3', 23, '3', 23, 4, 'E', 'ENC', '2026-12-12', 'UN', 'F001', '02', '', '02', '2026-12-12 09:30:00', 0, 0, '', '')
INSERT INTO clilinenc (NumEnc, numordem, numRegi, codproduto, descricao, precovenda, precoAplic, desc1, desc2, desc3, ivatabvenda, ivataxavenda, ivatabcompra, ivataxacompra, quantidade, tipomov, tipofac, datamov, unidadevenda, fornece, vendedor, obslinha, utilizador, datasys, estado_pda, forcada, numcontrolo, rotura) VALUES ('1003', '3', 9, 'P003', 'Leite UHT Meio Gordo 1L', 0.85, 0.85, 10, 2, 0, '1', 6, '1', 6, 12, 'E', 'ENC', '2026-12-12', 'UN', 'F003', '02', '', '02', '2026-12-12 09:30:00', 0, 0, '', '')
INSERT INTO clilinenc (NumEnc, numordem, numRegi, codproduto, descricao, precovenda, precoAplic, desc1, desc2, desc3, ivatabvenda, ivataxavenda, ivatabcompra, ivataxacompra, quantidade, tipomov, tipofac, datamov, unidadevenda, fornece, vendedor, obslinha, utilizador, datasys, estado_pda, forcada, numcontrolo, rotura) VALUES ('1004', '1', 10, 'P001', 'Arroz Agulha 1kg', 1.20, 1.20, 0, 0, 0, '1', 6, '1', 6, 15, 'E', 'ENC', '2026-12-12', 'UN', 'F001', '02', '', '02', '2026-12-12 12:00:00', 0, 0, '', '')
INSERT INTO clilinenc (NumEnc, numordem, numRegi, codproduto, descricao, precovenda, precoAplic, desc1, desc2, desc3, ivatabvenda, ivataxavenda, ivatabcompra, ivataxacompra, quantidade, tipomov, tipofac, datamov, unidadevenda, fornece, vendedor, obslinha, utilizador, datasys, estado_pda, forcada, numcontrolo, rotura) VALUES ('0999', '1', 11, 'P001', 'Arroz Agulha 1kg', 1.20, 1.20, 5, 0, 0, '1', 6, '1', 6, 10, 'E', 'ENC', '2026-12-04', 'UN', 'F001', '01', '', '02', '2026-12-04 08:00:00', 1, 0, '', '')
INSERT INTO clilinenc (NumEnc, numordem, numRegi, codproduto, descricao, precovenda, precoAplic, desc1, desc2, desc3, ivatabvenda, ivataxavenda, ivatabcompra, ivataxacompra, quantidade, tipomov, tipofac, datamov, unidadevenda, fornece, vendedor, obslinha, utilizador, datasys, estado_pda, forcada, numcontrolo, rotura) VALUES ('0999', '1', 12, 'P001', 'Arroz Agulha 1kg', 1.20, 1.20, 5, 0, 0, '1', 6, '1', 6, 10, 'S', 'FAC', '2026-12-04', 'UN', 'F001', '01', '', '01', '2026-12-04 16:00:00', 1, 0, '', '')
GO

-- Request copy for order 1002 (numcontrolo 500, client C002).
INSERT INTO ReqPedidosCopia (numcontrolo, cliente, produto, rotura) VALUES ('500', 'C002', 'P001', '')
INSERT INTO ReqPedidosCopia (numcontrolo, cliente, produto, rotura) VALUES ('500', 'C002', 'P004', '')
INSERT INTO ReqPedidosCopia (numcontrolo, cliente, produto, rotura) VALUES ('500', 'C002', 'P002', '')
GO

-- Promotion NumRegisto 1: client C001, product P001, warehouse 01, price 1.10 during 2026-2027.
INSERT INTO tabdescontos (cliente, produto, armazem, DataInicial, DataFinal, PrecoDesc, PrecoDigit, PrecoPro, Desc1Digit, Desc2Digit, Desc3Digit, DescCli, DescPro) VALUES ('C001', 'P001', '01', '2026-01-01', '2027-12-31', 'P', 1.10, '', 0, 0, 0, '', '')
GO

-- Bonus NumRegisto 1, code B001: client C003, product P005, warehouse 01, undated, tiers:
-- 4 to 9 units give 1, 10 to 99999 give 3.
INSERT INTO Bonus (codigo, Cliente, Produto, Armazem, DataInicial, DataFinal, FormulaAcumulativa, FormulaPatamar) VALUES ('B001', 'C003', 'P005', '01', '', '', 'N', 'S')
INSERT INTO BonusPatamares (Codigo, LimiteMinimo, LimiteMaximo, BonusQuantidade) VALUES ('B001', 4, 9, 1)
INSERT INTO BonusPatamares (Codigo, LimiteMinimo, LimiteMaximo, BonusQuantidade) VALUES ('B001', 10, 99999, 3)
GO

-- Counter for the numRegi shared by order lines and their stock movements.
INSERT INTO configenc (numcontrolo) VALUES (100)
GO

-- Lot price: lot L2026A of P004 sells at 4.50.
INSERT INTO TabProdutoLotePreco (Produto, Lote, PrecoVenda) VALUES ('P004', 'L2026A', 4.50)
GO
