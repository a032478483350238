CREATE TABLE tsc008a (
    EMPCOD INT NOT NULL PRIMARY KEY,
    EMPCNPJ VARCHAR(18),
    CNAE VARCHAR(10),
    CRT VARCHAR(1),
    regexpimd VARCHAR(10),
    regtribimd VARCHAR(1),
    contriimd VARCHAR(1),
    EMPNOM VARCHAR(60),
    EMPEST VARCHAR(2)
);

CREATE TABLE tslc003 (
    CODIGO INT NOT NULL PRIMARY KEY,
    CODBAR VARCHAR(20),
    DESCPRO VARCHAR(120),
    tppis VARCHAR(2),
    tppise VARCHAR(2),
    alipis DECIMAL(10,4),
    tpcofinss VARCHAR(2),
    tpcofinse VARCHAR(2),
    alicofins DECIMAL(10,4),
    cest VARCHAR(10),
    ncm VARCHAR(10),
    imendes INT,
    IDFISCAL INT,
    codanp VARCHAR(10),
    aliicms DECIMAL(10,4),
    reducao DECIMAL(10,4),
    cfnc INT,
    cst INT,
    cfop INT,
    seq003ali INT,
    cbenef VARCHAR(10)
);

CREATE TABLE tslimendes (
    codprod INT NOT NULL PRIMARY KEY,
    codigo VARCHAR(20),
    status INT,
    codIMendes INT,
    refeicao VARCHAR(1),
    tipoCodigo INT,
    codigogp VARCHAR(20),
    ncm VARCHAR(10),
    cest VARCHAR(10),
    lista VARCHAR(10),
    tipo VARCHAR(10),
    codANP VARCHAR(10),
    cstEntPis VARCHAR(2),
    cstSaiPis VARCHAR(2),
    aliqPis DECIMAL(10,4),
    aliqCofins DECIMAL(10,4),
    nri VARCHAR(10),
    cstEntIpi VARCHAR(2),
    cstSaiIpi VARCHAR(2),
    aliqipi DECIMAL(10,4),
    codenq VARCHAR(10),
    ex VARCHAR(10),
    dt DATETIME,
    msg VARCHAR(255),
    cClassTrib VARCHAR(10),
    cstCbs VARCHAR(3),
    aliqCbs DECIMAL(10,4),
    redCbs DECIMAL(10,4),
    redBcCbs DECIMAL(10,4),
    descCstCbs VARCHAR(255),
    dt_req DATETIME
);

CREATE TABLE tslimendes_uf (
    codprod INT NOT NULL,
    uf VARCHAR(2) NOT NULL,
    pICMSPDV DECIMAL(10,4),
    simbPDV VARCHAR(10),
    cst VARCHAR(3),
    csosn VARCHAR(4),
    aliqicms DECIMAL(10,4),
    reducaobcicms DECIMAL(10,4),
    reducaobcicmsst DECIMAL(10,4),
    aliqicmsst DECIMAL(10,4),
    iva DECIMAL(10,4),
    fcp DECIMAL(10,4),
    pDifer DECIMAL(10,4),
    antecipado VARCHAR(1),
    icmsdeson DECIMAL(10,4),
    cfopCompra INT,
    cfopVenda INT,
    desonerado VARCHAR(1),
    codBenef VARCHAR(10),
    excecao VARCHAR(10),
    codregra INT,
    ibsUf DECIMAL(10,4),
    ibsMun DECIMAL(10,4),
    redLiqIbs DECIMAL(10,4),
    redBcIbs DECIMAL(10,4),
    UNIQUE KEY (codprod, uf)
);

CREATE TABLE gpfiscal (
    IDFISCAL INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    NOME VARCHAR(255),
    CCLASSTRIB VARCHAR(10),
    ALI_CBS DECIMAL(10,4),
    REDALI_CBS DECIMAL(10,4),
    REDBC_CBS DECIMAL(10,4),
    REDALI_IBS DECIMAL(10,4),
    REDBC_IBS DECIMAL(10,4),
    IBS_UF DECIMAL(10,4),
    IBS_MUN DECIMAL(10,4),
    CST_CBS VARCHAR(3)
);

CREATE TABLE tslc037 (
    seq INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    DESCRICAO VARCHAR(10),
    regraim INT
);

CREATE TABLE tslc037b (
    SEQ037 INT,
    SEQ039 INT,
    SEQ037D INT,
    UF VARCHAR(2),
    RED DECIMAL(10,4),
    ICMS DECIMAL(10,4),
    ST INT,
    ICMSST DECIMAL(10,4),
    PIS DECIMAL(10,4),
    COFINS DECIMAL(10,4),
    CODCFOP INT
);

CREATE TABLE tslc006 (
    seq INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    NATOP VARCHAR(60),
    CFOP VARCHAR(4)
);

CREATE TABLE tslc036 (
    seq INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    CODIGO VARCHAR(4),
    DESCRICAO VARCHAR(60)
);

CREATE TABLE tslc003_ali (
    SEQ003ALI INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    ALIQ DECIMAL(10,4)
);
