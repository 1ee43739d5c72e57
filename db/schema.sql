CREATE TABLE shop_data (
    ShopID INT NOT NULL PRIMARY KEY,
    ShopName VARCHAR(100) NOT NULL DEFAULT '',
    OperationDate DATE NOT NULL
);

CREATE TABLE staffs (
    StaffID INT NOT NULL PRIMARY KEY,
    StaffCode VARCHAR(20) NOT NULL DEFAULT '',
    StaffFirstName VARCHAR(100) NOT NULL DEFAULT '',
    StaffLastName VARCHAR(100) NOT NULL DEFAULT ''
);

CREATE TABLE unitlarge (
    UnitLargeID INT NOT NULL PRIMARY KEY,
    UnitLargeName VARCHAR(50) NOT NULL DEFAULT '',
    UnitLargeRatio DECIMAL(18,4) NOT NULL DEFAULT 1
);

CREATE TABLE materials (
    MaterialID INT NOT NULL PRIMARY KEY,
    MaterialCode VARCHAR(50) NOT NULL DEFAULT '',
    MaterialName VARCHAR(200) NOT NULL DEFAULT '',
    UnitSmallID INT NOT NULL DEFAULT 0,
    UnitLargeID INT NOT NULL
);

CREATE TABLE documenttype (
    DocumentTypeID INT NOT NULL PRIMARY KEY,
    DocumentTypeName VARCHAR(100) NOT NULL DEFAULT '',
    MovementInStock INT NOT NULL DEFAULT 0
);

CREATE TABLE document (
    DocumentID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    ShopID INT NOT NULL,
    DocumentTypeID INT NOT NULL,
    DocumentDate DATETIME NOT NULL,
    DocumentStatus INT NOT NULL,
    Remark VARCHAR(500) NULL,
    InputStaff INT NOT NULL DEFAULT 0,
    UpdateStaff INT NULL,
    UpdateDate DATETIME NULL,
    ApproveStaff INT NULL,
    ApproveDate DATETIME NULL,
    CancelStaff INT NULL,
    CancelDate DATETIME NULL
);

CREATE TABLE docdetail (
    DocumentID INT NOT NULL,
    MaterialID INT NOT NULL,
    ProductAmount DECIMAL(18,4) NOT NULL DEFAULT 0,
    CurrentAmount DECIMAL(18,4) NOT NULL DEFAULT 0,
    UnitLargeID INT NOT NULL DEFAULT 0,
    PRIMARY KEY (DocumentID, MaterialID)
);

CREATE TABLE languageformat (
    LangID INT NOT NULL PRIMARY KEY,
    CultureString VARCHAR(20) NOT NULL,
    FullDateFormat VARCHAR(50) NOT NULL,
    FullDateTimeFormat VARCHAR(50) NOT NULL,
    MaterialQtyFormat VARCHAR(50) NOT NULL
);

CREATE TABLE programproperty (
    PropertyName VARCHAR(100) NOT NULL PRIMARY KEY,
    PropertyValue VARCHAR(500) NOT NULL DEFAULT ''
);

INSERT INTO documenttype (DocumentTypeID, DocumentTypeName, MovementInStock) VALUES
    (10, 'Carry forward', 1),
    (31, 'Weekly stock count', 0),
    (32, 'Weekly count adjustment', 1);

INSERT INTO languageformat (LangID, CultureString, FullDateFormat, FullDateTimeFormat, MaterialQtyFormat) VALUES
    (1, 'th-TH', 'dd/MM/yyyy', 'dd/MM/yyyy HH:mm', '#,##0.00'),
    (2, 'en-US', 'dd/MM/yyyy', 'dd/MM/yyyy HH:mm', '#,##0.00');

INSERT INTO programproperty (PropertyName, PropertyValue) VALUES ('WeeklyStockCountDay', '1');
