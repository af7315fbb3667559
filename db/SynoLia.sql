-- SynoLia database for MariaDB: tables and the stored procedures that the service calls.
-- A procedure's parameter @Name is p_Name here. Load into an empty database:
--   mariadb synolia < db/SynoLia.sql

CREATE TABLE EmployeeMaster (
  EmployeeId BIGINT AUTO_INCREMENT PRIMARY KEY,
  EmployeeCode VARCHAR(50) NOT NULL,
  FirstName VARCHAR(100) NOT NULL,
  LastName VARCHAR(100) NOT NULL DEFAULT '',
  OfficialEmailId VARCHAR(200) NULL,
  ParentEmployeeId BIGINT NULL,
  DesignationName VARCHAR(100) NULL,
  DepartmentName VARCHAR(100) NULL,
  HQName VARCHAR(100) NULL,
  HQCode VARCHAR(50) NULL,
  AssetPolicyAgree TINYINT(1) NOT NULL DEFAULT 0,
  AssetPolicyAgreeDateTime DATETIME NULL,
  FOREIGN KEY (ParentEmployeeId) REFERENCES EmployeeMaster (EmployeeId)
);

CREATE TABLE AssetDeviceMaster (
  AssetDeviceId BIGINT AUTO_INCREMENT PRIMARY KEY,
  EmployeeId BIGINT NOT NULL,
  DeviceName VARCHAR(100) NOT NULL,
  DeviceId VARCHAR(100) NULL,
  SerialNo VARCHAR(100) NULL,
  IMEINO VARCHAR(50) NULL,
  MACID VARCHAR(50) NULL,
  Model VARCHAR(100) NULL,
  PartNo VARCHAR(100) NULL,
  FOREIGN KEY (EmployeeId) REFERENCES EmployeeMaster (EmployeeId)
);

CREATE TABLE StateMaster (
  StateId BIGINT AUTO_INCREMENT PRIMARY KEY,
  StateName VARCHAR(100) NOT NULL UNIQUE,
  CreatedBy BIGINT NULL,
  CreatedDateTime DATETIME NOT NULL
);

CREATE TABLE CityMaster (
  CityId BIGINT AUTO_INCREMENT PRIMARY KEY,
  StateId BIGINT NOT NULL,
  CityName VARCHAR(100) NOT NULL,
  CreatedBy BIGINT NULL,
  CreatedDateTime DATETIME NOT NULL,
  UNIQUE (StateId, CityName),
  FOREIGN KEY (StateId) REFERENCES StateMaster (StateId)
);

CREATE TABLE CityAreaMaster (
  CityAreaId BIGINT AUTO_INCREMENT PRIMARY KEY,
  CityId BIGINT NOT NULL,
  CityAreaName VARCHAR(100) NOT NULL,
  CreatedBy BIGINT NULL,
  CreatedDateTime DATETIME NOT NULL,
  UNIQUE (CityId, CityAreaName),
  FOREIGN KEY (CityId) REFERENCES CityMaster (CityId)
);

CREATE TABLE CustomerTypeMaster (
  CustomerTypeId SMALLINT PRIMARY KEY,
  CustomerTypeName VARCHAR(100) NOT NULL
);

CREATE TABLE BusinessPartnerMaster (
  BusinessPartnerId BIGINT AUTO_INCREMENT PRIMARY KEY,
  Code VARCHAR(50) NOT NULL DEFAULT '',
  FirstName VARCHAR(100) NOT NULL DEFAULT '',
  MiddleName VARCHAR(100) NOT NULL DEFAULT '',
  LastName VARCHAR(100) NOT NULL DEFAULT '',
  CustomerTypeId SMALLINT NULL,
  RegistrationDate DATE NULL,
  SchemeOpted TINYINT(1) NOT NULL DEFAULT 0,
  BusinessName VARCHAR(200) NOT NULL,
  Phone1 VARCHAR(30) NOT NULL DEFAULT '',
  Phone2 VARCHAR(30) NOT NULL DEFAULT '',
  Address1 VARCHAR(300) NOT NULL DEFAULT '',
  Address2 VARCHAR(300) NOT NULL DEFAULT '',
  Landmark VARCHAR(200) NOT NULL DEFAULT '',
  StateId BIGINT NULL,
  CityId BIGINT NULL,
  PinCode VARCHAR(20) NOT NULL DEFAULT '',
  AreaTerritoryId INT NOT NULL DEFAULT 0,
  CityAreaId BIGINT NULL,
  Latitude VARCHAR(50) NOT NULL DEFAULT '',
  Longitude VARCHAR(50) NOT NULL DEFAULT '',
  PANCardNo VARCHAR(50) NOT NULL DEFAULT '',
  DLNo VARCHAR(50) NOT NULL DEFAULT '',
  Remark VARCHAR(500) NOT NULL DEFAULT '',
  EmployeeId BIGINT NOT NULL,
  EmailId VARCHAR(200) NOT NULL DEFAULT '',
  BestDaytoVisit VARCHAR(50) NOT NULL DEFAULT '',
  BusinessCapacity VARCHAR(100) NOT NULL DEFAULT '',
  Classification VARCHAR(100) NOT NULL DEFAULT '',
  CreditDays VARCHAR(50) NOT NULL DEFAULT '',
  CreditLimit VARCHAR(50) NOT NULL DEFAULT '',
  SiteLocation VARCHAR(200) NOT NULL DEFAULT '',
  IsApproved TINYINT(1) NOT NULL DEFAULT 0,
  ApprovalDateTime DATETIME NULL,
  IsDeleted TINYINT(1) NOT NULL DEFAULT 0,
  CreatedDateTime DATETIME NOT NULL,
  FOREIGN KEY (CustomerTypeId) REFERENCES CustomerTypeMaster (CustomerTypeId),
  FOREIGN KEY (StateId) REFERENCES StateMaster (StateId),
  FOREIGN KEY (CityId) REFERENCES CityMaster (CityId),
  FOREIGN KEY (CityAreaId) REFERENCES CityAreaMaster (CityAreaId),
  FOREIGN KEY (EmployeeId) REFERENCES EmployeeMaster (EmployeeId)
);

CREATE TABLE LoginMaster (
  LoginId BIGINT AUTO_INCREMENT PRIMARY KEY,
  DataSourceId VARCHAR(50) NOT NULL,
  EmployeeId BIGINT NULL UNIQUE,
  BusinessPartnerId BIGINT NULL UNIQUE,
  Password VARCHAR(200) NOT NULL DEFAULT '',
  Remark VARCHAR(200) NOT NULL DEFAULT '',
  CreatedDateTime DATETIME NOT NULL,
  FOREIGN KEY (EmployeeId) REFERENCES EmployeeMaster (EmployeeId),
  FOREIGN KEY (BusinessPartnerId) REFERENCES BusinessPartnerMaster (BusinessPartnerId)
);

-- Tour plans are written outside this service.
CREATE TABLE TourPlanDetail (
  TourPlanDetailId BIGINT AUTO_INCREMENT PRIMARY KEY,
  EmployeeId BIGINT NOT NULL,
  BusinessPartnerId BIGINT NOT NULL,
  TourDate DATE NULL,
  FOREIGN KEY (EmployeeId) REFERENCES EmployeeMaster (EmployeeId),
  FOREIGN KEY (BusinessPartnerId) REFERENCES BusinessPartnerMaster (BusinessPartnerId)
);

CREATE TABLE VisitDetailLatitudeLongitudeFromApp (
  VisitDetailId BIGINT AUTO_INCREMENT PRIMARY KEY,
  TourPlanDetailId BIGINT NOT NULL,
  EmployeeId BIGINT NOT NULL,
  VisitStatus INT NOT NULL,
  Latitude VARCHAR(50) NOT NULL DEFAULT '',
  Longitude VARCHAR(50) NOT NULL DEFAULT '',
  TourStartDateTime DATETIME NULL,
  TourReachedDestinationDateTime DATETIME NULL,
  TourMeetingStartedDateTime DATETIME NULL,
  TourEndDateTime DATETIME NULL,
  BMMeetingOptionId INT NOT NULL DEFAULT 0,
  OtherRemark VARCHAR(500) NOT NULL DEFAULT '',
  KMTravelled DOUBLE NOT NULL DEFAULT 0,
  TravellingWithParentId BIGINT NOT NULL DEFAULT 0,
  CreatedDateTime DATETIME NOT NULL,
  FOREIGN KEY (TourPlanDetailId) REFERENCES TourPlanDetail (TourPlanDetailId)
);

CREATE TABLE StockistMaster (
  StockistId BIGINT AUTO_INCREMENT PRIMARY KEY,
  StockistName VARCHAR(200) NOT NULL,
  Email VARCHAR(200) NOT NULL DEFAULT '',
  ContactNo VARCHAR(30) NOT NULL DEFAULT '',
  Address1 VARCHAR(300) NULL,
  Address2 VARCHAR(300) NULL,
  Address3 VARCHAR(300) NULL,
  CreatedDateTime DATETIME NOT NULL
);

CREATE TABLE StockistEmployee (
  StockistId BIGINT NOT NULL,
  EmployeeId BIGINT NOT NULL,
  PRIMARY KEY (StockistId, EmployeeId),
  FOREIGN KEY (StockistId) REFERENCES StockistMaster (StockistId),
  FOREIGN KEY (EmployeeId) REFERENCES EmployeeMaster (EmployeeId)
);

CREATE TABLE CategoryMaster (
  CategoryId BIGINT AUTO_INCREMENT PRIMARY KEY,
  CategoryName VARCHAR(100) NOT NULL
);

CREATE TABLE SubCategoryMaster (
  SubCategoryId BIGINT AUTO_INCREMENT PRIMARY KEY,
  CategoryId BIGINT NOT NULL,
  SubCategoryName VARCHAR(100) NOT NULL,
  FOREIGN KEY (CategoryId) REFERENCES CategoryMaster (CategoryId)
);

CREATE TABLE BrandMaster (
  BrandId BIGINT AUTO_INCREMENT PRIMARY KEY,
  BrandName VARCHAR(100) NOT NULL
);

CREATE TABLE ProductMaster (
  ProductId BIGINT AUTO_INCREMENT PRIMARY KEY,
  CategoryId BIGINT NULL,
  SubCategoryId BIGINT NULL,
  BrandId BIGINT NULL,
  ProductCode VARCHAR(50) NOT NULL,
  ProductName VARCHAR(200) NOT NULL,
  ProductDescription VARCHAR(1000) NOT NULL DEFAULT '',
  Pack VARCHAR(100) NOT NULL DEFAULT '',
  MRP DOUBLE NOT NULL,
  PTR DOUBLE NOT NULL,
  VideoLink VARCHAR(500) NULL,
  Status TINYINT(1) NOT NULL DEFAULT 1,
  FOREIGN KEY (CategoryId) REFERENCES CategoryMaster (CategoryId),
  FOREIGN KEY (SubCategoryId) REFERENCES SubCategoryMaster (SubCategoryId),
  FOREIGN KEY (BrandId) REFERENCES BrandMaster (BrandId)
);

CREATE TABLE ProductImage (
  ProductImageId BIGINT AUTO_INCREMENT PRIMARY KEY,
  ProductId BIGINT NOT NULL,
  ProductImageName VARCHAR(200) NOT NULL,
  FOREIGN KEY (ProductId) REFERENCES ProductMaster (ProductId)
);

CREATE TABLE ProductCOA (
  ProductCOAId BIGINT AUTO_INCREMENT PRIMARY KEY,
  ProductId BIGINT NOT NULL,
  COAFileName VARCHAR(200) NOT NULL,
  FOREIGN KEY (ProductId) REFERENCES ProductMaster (ProductId)
);

CREATE TABLE SchemeMaster (
  SchemeId BIGINT AUTO_INCREMENT PRIMARY KEY,
  SchemeName VARCHAR(200) NOT NULL,
  SchemeDescription VARCHAR(1000) NOT NULL DEFAULT '',
  SchemePhoto VARCHAR(200) NOT NULL DEFAULT '',
  EligibilityCriteriaPrice DOUBLE NOT NULL,
  Quantity SMALLINT NOT NULL,
  ValidFrom DATE NOT NULL,
  ValidTo DATE NOT NULL,
  IsActive TINYINT(1) NOT NULL DEFAULT 1
);

CREATE TABLE SchemeCustomerType (
  SchemeId BIGINT NOT NULL,
  CustomerTypeId SMALLINT NOT NULL,
  PRIMARY KEY (SchemeId, CustomerTypeId),
  FOREIGN KEY (SchemeId) REFERENCES SchemeMaster (SchemeId),
  FOREIGN KEY (CustomerTypeId) REFERENCES CustomerTypeMaster (CustomerTypeId)
);

CREATE TABLE SchemeVouchers (
  VoucherId BIGINT AUTO_INCREMENT PRIMARY KEY,
  SchemeId BIGINT NOT NULL,
  ProductId BIGINT NOT NULL,
  VoucherCode VARCHAR(50) NOT NULL UNIQUE,
  IsUsed TINYINT(1) NOT NULL DEFAULT 0,
  OrderId BIGINT NULL,
  FOREIGN KEY (SchemeId) REFERENCES SchemeMaster (SchemeId),
  FOREIGN KEY (ProductId) REFERENCES ProductMaster (ProductId)
);

CREATE TABLE Orders (
  OrderId BIGINT AUTO_INCREMENT PRIMARY KEY,
  OrderNo VARCHAR(20) NOT NULL UNIQUE,
  TourPlanDetailId BIGINT NULL,
  EmployeeId BIGINT NOT NULL,
  BusinessPartnerId BIGINT NULL,
  StockistId BIGINT NOT NULL DEFAULT 0,
  TotalAmount DOUBLE NOT NULL DEFAULT 0,
  Remark VARCHAR(500) NOT NULL DEFAULT '',
  OrderViaEmployee TINYINT(1) NOT NULL DEFAULT 0,
  CreatedDateTime DATETIME NOT NULL,
  FOREIGN KEY (TourPlanDetailId) REFERENCES TourPlanDetail (TourPlanDetailId),
  FOREIGN KEY (EmployeeId) REFERENCES EmployeeMaster (EmployeeId),
  FOREIGN KEY (BusinessPartnerId) REFERENCES BusinessPartnerMaster (BusinessPartnerId)
);

-- VoucherId and SchemeId are 0 on a line without a scheme.
CREATE TABLE OrderProducts (
  OrderProductId BIGINT AUTO_INCREMENT PRIMARY KEY,
  OrderId BIGINT NOT NULL,
  ProductId BIGINT NOT NULL,
  Qty INT NOT NULL,
  Amount DOUBLE NOT NULL,
  SchemeOpted TINYINT(1) NOT NULL DEFAULT 0,
  VoucherId BIGINT NOT NULL DEFAULT 0,
  SchemeId BIGINT NOT NULL DEFAULT 0,
  FOREIGN KEY (OrderId) REFERENCES Orders (OrderId),
  FOREIGN KEY (ProductId) REFERENCES ProductMaster (ProductId)
);

DELIMITER //

-- Logins: one string DataSourceId|LoginId, no row when there is no login.
CREATE PROCEDURE Login_Get_By_EmployeeId_4_App_Authentication(IN p_EmployeeId BIGINT)
BEGIN
  SELECT CONCAT(DataSourceId, '|', LoginId) FROM LoginMaster WHERE EmployeeId = p_EmployeeId;
END //

CREATE PROCEDURE Login_Get_By_BusinessPartnerId_4_App_Authentication(IN p_BusinessPartnerId BIGINT)
BEGIN
  SELECT CONCAT(DataSourceId, '|', LoginId) FROM LoginMaster WHERE BusinessPartnerId = p_BusinessPartnerId;
END //

-- Employees
CREATE PROCEDURE EmployeeMaster_Get(IN p_EmployeeId BIGINT)
BEGIN
  SELECT EmployeeId, EmployeeCode, FirstName, LastName, DesignationName, DepartmentName, OfficialEmailId, HQName, HQCode
  FROM EmployeeMaster WHERE EmployeeId = p_EmployeeId;
END //

CREATE PROCEDURE AssetDeviceMaster_Get_By_EmployeeId(IN p_EmployeeId BIGINT)
BEGIN
  SELECT DeviceName, DeviceId, SerialNo, IMEINO, MACID, Model, PartNo
  FROM AssetDeviceMaster WHERE EmployeeId = p_EmployeeId ORDER BY AssetDeviceId;
END //

CREATE PROCEDURE Asset_Policy_Agree(IN p_EmployeeId BIGINT, IN p_AssetPolicyAgree INT)
BEGIN
  UPDATE EmployeeMaster SET AssetPolicyAgree = p_AssetPolicyAgree, AssetPolicyAgreeDateTime = NOW()
  WHERE EmployeeId = p_EmployeeId;
END //

CREATE PROCEDURE Employee_Email_Get_by_EmployeeId(IN p_EmployeeId BIGINT)
BEGIN
  SELECT OfficialEmailId FROM EmployeeMaster WHERE EmployeeId = p_EmployeeId;
END //

CREATE PROCEDURE EmployeeMaster_Get_ParentEmailId(IN p_EmployeeId BIGINT)
BEGIN
  SELECT parent.OfficialEmailId
  FROM EmployeeMaster e JOIN EmployeeMaster parent ON parent.EmployeeId = e.ParentEmployeeId
  WHERE e.EmployeeId = p_EmployeeId;
END //

-- The employee's direct reports.
CREATE PROCEDURE EmployeeMaster_Get_By_ParentEployeeID(IN p_ParentEmployeeId BIGINT)
BEGIN
  SELECT EmployeeId, EmployeeCode, FirstName, LastName, DesignationName, HQName, OfficialEmailId
  FROM EmployeeMaster WHERE ParentEmployeeId = p_ParentEmployeeId ORDER BY EmployeeId;
END //

-- The employee's manager, the one they can travel with.
CREATE PROCEDURE EmployeeMaster_Get_ParentEmployeeId(IN p_EmployeeId BIGINT)
BEGIN
  SELECT parent.EmployeeId AS ParentEmployeeId, parent.EmployeeCode, parent.FirstName, parent.LastName
  FROM EmployeeMaster e JOIN EmployeeMaster parent ON parent.EmployeeId = e.ParentEmployeeId
  WHERE e.EmployeeId = p_EmployeeId;
END //

-- employee email|RM email|ZM email: the manager and the manager's manager.
CREATE PROCEDURE Employee_Get_EmailId_RMZM(IN p_EmployeeId BIGINT)
BEGIN
  SELECT CONCAT(IFNULL(e.OfficialEmailId, ''), '|', IFNULL(rm.OfficialEmailId, ''), '|', IFNULL(zm.OfficialEmailId, ''))
  FROM EmployeeMaster e
  LEFT JOIN EmployeeMaster rm ON rm.EmployeeId = e.ParentEmployeeId
  LEFT JOIN EmployeeMaster zm ON zm.EmployeeId = rm.ParentEmployeeId
  WHERE e.EmployeeId = p_EmployeeId;
END //

-- States, cities and areas: the id of the name, added when it is new; 0 for a blank name.
CREATE PROCEDURE StateMaster_Get_Id_By_StateName(IN p_StateName VARCHAR(100), IN p_EmployeeId BIGINT)
BEGIN
  SET p_StateName = TRIM(IFNULL(p_StateName, ''));
  IF p_StateName = '' THEN
    SELECT 0;
  ELSE
    INSERT IGNORE INTO StateMaster (StateName, CreatedBy, CreatedDateTime) VALUES (p_StateName, p_EmployeeId, NOW());
    SELECT StateId FROM StateMaster WHERE StateName = p_StateName;
  END IF;
END //

CREATE PROCEDURE CityMaster_Get_Id_By_CityName(IN p_CityName VARCHAR(100), IN p_StateId BIGINT, IN p_EmployeeId BIGINT)
BEGIN
  SET p_CityName = TRIM(IFNULL(p_CityName, ''));
  IF p_CityName = '' THEN
    SELECT 0;
  ELSE
    INSERT IGNORE INTO CityMaster (StateId, CityName, CreatedBy, CreatedDateTime) VALUES (p_StateId, p_CityName, p_EmployeeId, NOW());
    SELECT CityId FROM CityMaster WHERE StateId = p_StateId AND CityName = p_CityName;
  END IF;
END //

CREATE PROCEDURE CityAreaMaster_Get_Id_By_CityAreaName(IN p_CityAreaName VARCHAR(100), IN p_CityId BIGINT, IN p_EmployeeId BIGINT)
BEGIN
  SET p_CityAreaName = TRIM(IFNULL(p_CityAreaName, ''));
  IF p_CityAreaName = '' THEN
    SELECT 0;
  ELSE
    INSERT IGNORE INTO CityAreaMaster (CityId, CityAreaName, CreatedBy, CreatedDateTime) VALUES (p_CityId, p_CityAreaName, p_EmployeeId, NOW());
    SELECT CityAreaId FROM CityAreaMaster WHERE CityId = p_CityId AND CityAreaName = p_CityAreaName;
  END IF;
END //

-- Business partners: a new partner (id 0) is added unapproved, owned by the employee; otherwise it is updated.
CREATE PROCEDURE BusinessPartnerMaster_Save(
  IN p_BusinessPartnerId BIGINT, IN p_Code VARCHAR(50), IN p_FirstName VARCHAR(100), IN p_MiddleName VARCHAR(100),
  IN p_LastName VARCHAR(100), IN p_CustomerType SMALLINT, IN p_RegistrationDate DATETIME, IN p_SchemeOpted TINYINT(1),
  IN p_BusinessName VARCHAR(200), IN p_Phone1 VARCHAR(30), IN p_Phone2 VARCHAR(30), IN p_Address1 VARCHAR(300),
  IN p_Address2 VARCHAR(300), IN p_Landmark VARCHAR(200), IN p_StateId BIGINT, IN p_CityId BIGINT, IN p_PinCode VARCHAR(20),
  IN p_AreaTerritoryId INT, IN p_CityAreaId BIGINT, IN p_Latitude VARCHAR(50), IN p_Longitude VARCHAR(50),
  IN p_PANCardNo VARCHAR(50), IN p_DLNo VARCHAR(50), IN p_Remark VARCHAR(500), IN p_EmployeeId BIGINT, IN p_EmailId VARCHAR(200),
  IN p_BestDaytoVisit VARCHAR(50), IN p_BusinessCapacity VARCHAR(100), IN p_Clasification VARCHAR(100),
  IN p_CreditDays VARCHAR(50), IN p_CreditLimit VARCHAR(50), IN p_SiteLocation VARCHAR(200))
BEGIN
  IF p_BusinessPartnerId = 0 THEN
    INSERT INTO BusinessPartnerMaster (Code, FirstName, MiddleName, LastName, CustomerTypeId, RegistrationDate, SchemeOpted,
      BusinessName, Phone1, Phone2, Address1, Address2, Landmark, StateId, CityId, PinCode, AreaTerritoryId, CityAreaId,
      Latitude, Longitude, PANCardNo, DLNo, Remark, EmployeeId, EmailId, BestDaytoVisit, BusinessCapacity, Classification,
      CreditDays, CreditLimit, SiteLocation, CreatedDateTime)
    VALUES (p_Code, p_FirstName, p_MiddleName, p_LastName, p_CustomerType, p_RegistrationDate, p_SchemeOpted,
      p_BusinessName, p_Phone1, p_Phone2, p_Address1, p_Address2, p_Landmark, NULLIF(p_StateId, 0), NULLIF(p_CityId, 0), p_PinCode,
      p_AreaTerritoryId, NULLIF(p_CityAreaId, 0), p_Latitude, p_Longitude, p_PANCardNo, p_DLNo, p_Remark, p_EmployeeId, p_EmailId,
      p_BestDaytoVisit, p_BusinessCapacity, p_Clasification, p_CreditDays, p_CreditLimit, p_SiteLocation, NOW());
    SELECT LAST_INSERT_ID();
  ELSE
    UPDATE BusinessPartnerMaster SET Code = p_Code, FirstName = p_FirstName, MiddleName = p_MiddleName, LastName = p_LastName,
      CustomerTypeId = p_CustomerType, RegistrationDate = p_RegistrationDate, SchemeOpted = p_SchemeOpted,
      BusinessName = p_BusinessName, Phone1 = p_Phone1, Phone2 = p_Phone2, Address1 = p_Address1, Address2 = p_Address2,
      Landmark = p_Landmark, StateId = NULLIF(p_StateId, 0), CityId = NULLIF(p_CityId, 0), PinCode = p_PinCode,
      AreaTerritoryId = p_AreaTerritoryId, CityAreaId = NULLIF(p_CityAreaId, 0), Latitude = p_Latitude, Longitude = p_Longitude,
      PANCardNo = p_PANCardNo, DLNo = p_DLNo, Remark = p_Remark, EmailId = p_EmailId, BestDaytoVisit = p_BestDaytoVisit,
      BusinessCapacity = p_BusinessCapacity, Classification = p_Clasification, CreditDays = p_CreditDays,
      CreditLimit = p_CreditLimit, SiteLocation = p_SiteLocation
    WHERE BusinessPartnerId = p_BusinessPartnerId;
    SELECT p_BusinessPartnerId;
  END IF;
END //

-- The partner's app login, added once.
CREATE PROCEDURE BusinessPartner_Login_Save(IN p_BusinessPartnerId BIGINT, IN p_Password VARCHAR(200), IN p_Remark VARCHAR(200))
BEGIN
  INSERT INTO LoginMaster (DataSourceId, BusinessPartnerId, Password, Remark, CreatedDateTime)
  SELECT 'APP', p_BusinessPartnerId, p_Password, p_Remark, NOW() FROM DUAL
  WHERE NOT EXISTS (SELECT 1 FROM LoginMaster WHERE BusinessPartnerId = p_BusinessPartnerId);
END //

-- Other partners in the same state and city with the same code (when one is given) or business name.
CREATE PROCEDURE BusinessPartnerMaster_CheckDuplicate(IN p_BusinessPartnerId BIGINT, IN p_Code VARCHAR(50),
  IN p_BusinessName VARCHAR(200), IN p_StateId BIGINT, IN p_CityId BIGINT)
BEGIN
  SELECT COUNT(*) FROM BusinessPartnerMaster
  WHERE BusinessPartnerId <> p_BusinessPartnerId AND IsDeleted = 0
    AND IFNULL(StateId, 0) = p_StateId AND IFNULL(CityId, 0) = p_CityId
    AND ((p_Code <> '' AND Code = p_Code) OR BusinessName = p_BusinessName);
END //

-- One page (PageIndex counts from 1) of the employee's partners matching the search text, with the total as RecordCount.
CREATE PROCEDURE BusinessPartnerMaster_Get_List_4_App_By_EmployeeId(IN p_BusinessPartnerId BIGINT, IN p_EmployeeId BIGINT,
  IN p_PageIndex INT, IN p_PageSize INT, IN p_SearchText VARCHAR(200))
BEGIN
  DECLARE v_Skip INT DEFAULT GREATEST(p_PageIndex - 1, 0) * p_PageSize;
  SELECT COUNT(*) OVER () AS RecordCount, b.BusinessPartnerId, b.Code, b.FirstName, b.LastName, c.CustomerTypeName,
    b.BusinessName, b.EmailId, s.StateName, ci.CityName, b.Landmark, b.Phone1, b.IsApproved
  FROM BusinessPartnerMaster b
  LEFT JOIN CustomerTypeMaster c ON c.CustomerTypeId = b.CustomerTypeId
  LEFT JOIN StateMaster s ON s.StateId = b.StateId
  LEFT JOIN CityMaster ci ON ci.CityId = b.CityId
  WHERE b.EmployeeId = p_EmployeeId AND b.IsDeleted = 0
    AND (p_BusinessPartnerId = 0 OR b.BusinessPartnerId = p_BusinessPartnerId)
    AND (IFNULL(p_SearchText, '') = ''
         OR CONCAT_WS(' ', b.BusinessName, b.Code, b.FirstName, b.LastName, b.Phone1) LIKE CONCAT('%', p_SearchText, '%'))
  ORDER BY b.BusinessName, b.BusinessPartnerId
  LIMIT v_Skip, p_PageSize;
END //

CREATE PROCEDURE BusinessPartnerMaster_Get_All_List_4_App_By_EmployeeId(IN p_EmployeeId BIGINT)
BEGIN
  SELECT b.BusinessPartnerId, b.FirstName, b.LastName, b.BusinessName, c.CustomerTypeName, a.CityAreaName AS AreaName
  FROM BusinessPartnerMaster b
  LEFT JOIN CustomerTypeMaster c ON c.CustomerTypeId = b.CustomerTypeId
  LEFT JOIN CityAreaMaster a ON a.CityAreaId = b.CityAreaId
  WHERE b.EmployeeId = p_EmployeeId AND b.IsDeleted = 0
  ORDER BY b.BusinessName, b.BusinessPartnerId;
END //

-- The partner's row, deleted ones included.
CREATE PROCEDURE BusinessPartnerMaster_Get(IN p_BusinessPartnerId BIGINT)
BEGIN
  SELECT b.*, c.CustomerTypeName, s.StateName, ci.CityName, a.CityAreaName
  FROM BusinessPartnerMaster b
  LEFT JOIN CustomerTypeMaster c ON c.CustomerTypeId = b.CustomerTypeId
  LEFT JOIN StateMaster s ON s.StateId = b.StateId
  LEFT JOIN CityMaster ci ON ci.CityId = b.CityId
  LEFT JOIN CityAreaMaster a ON a.CityAreaId = b.CityAreaId
  WHERE b.BusinessPartnerId = p_BusinessPartnerId;
END //

CREATE PROCEDURE BusinessPartnerMaster_Delete(IN p_BusinessPartnerId BIGINT)
BEGIN
  UPDATE BusinessPartnerMaster SET IsDeleted = 1 WHERE BusinessPartnerId = p_BusinessPartnerId;
END //

CREATE PROCEDURE BusinessPartner_EmployeeId_Get_By_BusinessPartnerId(IN p_BusinessPartnerId BIGINT)
BEGIN
  SELECT EmployeeId FROM BusinessPartnerMaster WHERE BusinessPartnerId = p_BusinessPartnerId;
END //

CREATE PROCEDURE BusinessPartner_CustomerType_Get_By_BusinessPartnerId(IN p_BusinessPartnerId BIGINT)
BEGIN
  SELECT COALESCE(CustomerTypeId, 0) FROM BusinessPartnerMaster WHERE BusinessPartnerId = p_BusinessPartnerId;
END //

CREATE PROCEDURE BusinessPartnerMaster_Check_SchemeOpted(IN p_BusinessPartnerId BIGINT)
BEGIN
  SELECT SchemeOpted FROM BusinessPartnerMaster WHERE BusinessPartnerId = p_BusinessPartnerId;
END //

-- The email of the partner that the tour plan detail (visit) is for.
CREATE PROCEDURE BusinessPartner_Get_EmailId_By_TourPlanDetailId(IN p_TourPlanDetailId BIGINT)
BEGIN
  SELECT b.EmailId
  FROM TourPlanDetail t JOIN BusinessPartnerMaster b ON b.BusinessPartnerId = t.BusinessPartnerId
  WHERE t.TourPlanDetailId = p_TourPlanDetailId;
END //

-- Products: the row by id, inactive ones included (the caller leaves those out).
CREATE PROCEDURE ProductMaster_Get(IN p_ProductId BIGINT)
BEGIN
  SELECT ProductId, ProductCode, ProductName, ProductDescription, Pack, MRP, PTR, Status
  FROM ProductMaster WHERE ProductId = p_ProductId;
END //

-- Active products, filtered by each id that is given and by the keyword on name, code or description.
CREATE PROCEDURE ProductMaster_Get_By_CategoryId_SubCategoryId_BrandId(IN p_CategoryId BIGINT, IN p_SubCategoryId BIGINT,
  IN p_BrandId BIGINT, IN p_SearchKeyword VARCHAR(200))
BEGIN
  SELECT p.ProductId, p.ProductCode, p.ProductName, p.ProductDescription, p.Pack, p.MRP, p.PTR, p.VideoLink,
    c.CategoryName, sc.SubCategoryName AS subCategoryName, b.BrandName
  FROM ProductMaster p
  LEFT JOIN CategoryMaster c ON c.CategoryId = p.CategoryId
  LEFT JOIN SubCategoryMaster sc ON sc.SubCategoryId = p.SubCategoryId
  LEFT JOIN BrandMaster b ON b.BrandId = p.BrandId
  WHERE p.Status = 1
    AND (p_CategoryId IS NULL OR p.CategoryId = p_CategoryId)
    AND (p_SubCategoryId IS NULL OR p.SubCategoryId = p_SubCategoryId)
    AND (p_BrandId IS NULL OR p.BrandId = p_BrandId)
    AND (IFNULL(p_SearchKeyword, '') = '' OR p.ProductName LIKE CONCAT('%', p_SearchKeyword, '%')
         OR p.ProductCode LIKE CONCAT('%', p_SearchKeyword, '%') OR p.ProductDescription LIKE CONCAT('%', p_SearchKeyword, '%'))
  ORDER BY p.ProductName, p.ProductId;
END //

CREATE PROCEDURE ProductImage_Get_By_ProductId(IN p_ProductId BIGINT)
BEGIN
  SELECT ProductImageName FROM ProductImage WHERE ProductId = p_ProductId ORDER BY ProductImageId;
END //

CREATE PROCEDURE Product_COA_Get_By_ProductId(IN p_ProductId BIGINT)
BEGIN
  SELECT COAFileName FROM ProductCOA WHERE ProductId = p_ProductId ORDER BY ProductCOAId;
END //

CREATE PROCEDURE Order_Products_PTR_Amount_Get_By_ProductId(IN p_ProductId BIGINT)
BEGIN
  SELECT PTR FROM ProductMaster WHERE ProductId = p_ProductId;
END //

-- Stockists linked to the employee; StockistId 0 means all of them.
CREATE PROCEDURE StockistMaster_Get_4_App(IN p_StockistId BIGINT, IN p_EmployeeId BIGINT)
BEGIN
  SELECT s.StockistId, s.StockistName, s.Email, s.ContactNo, s.Address1, s.Address2, s.Address3, s.CreatedDateTime
  FROM StockistMaster s JOIN StockistEmployee se ON se.StockistId = s.StockistId
  WHERE se.EmployeeId = p_EmployeeId AND (p_StockistId = 0 OR s.StockistId = p_StockistId)
  ORDER BY s.StockistName, s.StockistId;
END //

-- Schemes: the active ones valid today that an order of this value is eligible for.
CREATE PROCEDURE SchemeMaster_Get_By_EligibilityPrice(IN p_EligibilityPrice DOUBLE)
BEGIN
  SELECT SchemeId, SchemeName, SchemeDescription, SchemePhoto, EligibilityCriteriaPrice, Quantity
  FROM SchemeMaster
  WHERE IsActive = 1 AND CURDATE() BETWEEN ValidFrom AND ValidTo AND EligibilityCriteriaPrice <= p_EligibilityPrice
  ORDER BY EligibilityCriteriaPrice DESC, SchemeId;
END //

-- Up to Quantity unused vouchers (scratch cards) of the scheme, each with its product's image.
CREATE PROCEDURE SchemeVouchers_Get_By_SchemeId_V2(IN p_SchemeId BIGINT, IN p_Quantity SMALLINT)
BEGIN
  SELECT v.VoucherId, v.SchemeId, v.ProductId, v.VoucherCode, p.ProductName,
    (SELECT i.ProductImageName FROM ProductImage i WHERE i.ProductId = v.ProductId ORDER BY i.ProductImageId LIMIT 1) AS ProductImageName
  FROM SchemeVouchers v JOIN ProductMaster p ON p.ProductId = v.ProductId
  WHERE v.SchemeId = p_SchemeId AND v.IsUsed = 0
  ORDER BY v.VoucherId
  LIMIT p_Quantity;
END //

-- The active schemes valid today that are offered to the customer type.
CREATE PROCEDURE SchemeMaster_Get_4_BusinessPartner(IN p_CustomerTypeId INT, IN p_BusinessPartnerId BIGINT)
BEGIN
  SELECT s.SchemeId, s.SchemeName, s.SchemeDescription, s.SchemePhoto, s.EligibilityCriteriaPrice, s.ValidFrom, s.ValidTo
  FROM SchemeMaster s JOIN SchemeCustomerType sc ON sc.SchemeId = s.SchemeId
  WHERE sc.CustomerTypeId = p_CustomerTypeId AND s.IsActive = 1 AND CURDATE() BETWEEN s.ValidFrom AND s.ValidTo
  ORDER BY s.ValidTo, s.SchemeId;
END //

-- Tour plans and visits
CREATE PROCEDURE TourPlan_Check_For_Employee_By_EmployeeId_TourPlanDetailId(IN p_EmployeeId BIGINT, IN p_TourPlanDetailId BIGINT)
BEGIN
  SELECT COUNT(*) FROM TourPlanDetail WHERE TourPlanDetailId = p_TourPlanDetailId AND EmployeeId = p_EmployeeId;
END //

-- latitude|longitude recorded when the visit's tour started (status 1).
-- Visit_Detail_Latitude_Longitude_From_APP_Get_TourStart_LatLong_By_TourPlanDetailId: MariaDB names have at most 64 characters, so the SQL Server stand-in calls it by its first 64.
CREATE PROCEDURE Visit_Detail_Latitude_Longitude_From_APP_Get_TourStart_LatLong_B(IN p_TourPlanDetailId BIGINT)
BEGIN
  SELECT CONCAT(Latitude, '|', Longitude) FROM VisitDetailLatitudeLongitudeFromApp
  WHERE TourPlanDetailId = p_TourPlanDetailId AND VisitStatus = 1
  ORDER BY VisitDetailId DESC LIMIT 1;
END //

-- One status event of a visit.
CREATE PROCEDURE Visit_Detail_Latitude_Longitude_From_APP_Save(IN p_TourPlanDetailId BIGINT, IN p_TourStartDateTime DATETIME,
  IN p_Latitude VARCHAR(50), IN p_Longitude VARCHAR(50), IN p_TourEndDateTime DATETIME, IN p_VisitStatus INT,
  IN p_BMMeetingOptionId INT, IN p_OtherRemark VARCHAR(500), IN p_EmployeeId BIGINT, IN p_TourReachedDestinationDateTime DATETIME,
  IN p_TourMeetingStartedDateTime DATETIME, IN p_KMTravelled DOUBLE, IN p_TravellingWithParentId BIGINT)
BEGIN
  INSERT INTO VisitDetailLatitudeLongitudeFromApp (TourPlanDetailId, EmployeeId, VisitStatus, Latitude, Longitude,
    TourStartDateTime, TourReachedDestinationDateTime, TourMeetingStartedDateTime, TourEndDateTime, BMMeetingOptionId,
    OtherRemark, KMTravelled, TravellingWithParentId, CreatedDateTime)
  VALUES (p_TourPlanDetailId, p_EmployeeId, p_VisitStatus, p_Latitude, p_Longitude, p_TourStartDateTime,
    p_TourReachedDestinationDateTime, p_TourMeetingStartedDateTime, p_TourEndDateTime, p_BMMeetingOptionId, p_OtherRemark,
    p_KMTravelled, p_TravellingWithParentId, NOW());
END //

-- Orders
CREATE PROCEDURE Order_Get_OrderNo_Latest()
BEGIN
  SELECT OrderNo FROM Orders ORDER BY OrderId DESC LIMIT 1;
END //

-- An order header on a visit; the partner is the one the tour plan detail is for. Returns the new OrderId.
CREATE PROCEDURE Order_Save_Via_App(IN p_OrderNo VARCHAR(20), IN p_TourPlanDetailId BIGINT, IN p_EmployeeId BIGINT,
  IN p_StockistId BIGINT, IN p_TotalAmount DOUBLE, IN p_Remark VARCHAR(500), IN p_OrderViaEmployee TINYINT(1))
BEGIN
  INSERT INTO Orders (OrderNo, TourPlanDetailId, EmployeeId, BusinessPartnerId, StockistId, TotalAmount, Remark, OrderViaEmployee, CreatedDateTime)
  VALUES (p_OrderNo, p_TourPlanDetailId, p_EmployeeId,
    (SELECT BusinessPartnerId FROM TourPlanDetail WHERE TourPlanDetailId = p_TourPlanDetailId),
    p_StockistId, p_TotalAmount, p_Remark, p_OrderViaEmployee, NOW());
  SELECT LAST_INSERT_ID();
END //

-- An order header for a partner, without a tour plan. Returns the new OrderId.
CREATE PROCEDURE Order_Save_Via_App_By_BusinessPartner(IN p_OrderNo VARCHAR(20), IN p_StockistId BIGINT, IN p_TotalAmount DOUBLE,
  IN p_Remark VARCHAR(500), IN p_OrderViaEmployee TINYINT(1), IN p_BusinessPartnerId BIGINT, IN p_EmployeeId BIGINT)
BEGIN
  INSERT INTO Orders (OrderNo, TourPlanDetailId, EmployeeId, BusinessPartnerId, StockistId, TotalAmount, Remark, OrderViaEmployee, CreatedDateTime)
  VALUES (p_OrderNo, NULL, p_EmployeeId, p_BusinessPartnerId, p_StockistId, p_TotalAmount, p_Remark, p_OrderViaEmployee, NOW());
  SELECT LAST_INSERT_ID();
END //

-- One order line; an opted voucher is marked used so that it is not handed out again.
CREATE PROCEDURE Order_Products_Save_Via_App(IN p_OrderId BIGINT, IN p_ProductId BIGINT, IN p_Qty INT, IN p_Amount DOUBLE,
  IN p_SchemeOpted TINYINT(1), IN p_VoucherId BIGINT, IN p_SchemeId BIGINT)
BEGIN
  INSERT INTO OrderProducts (OrderId, ProductId, Qty, Amount, SchemeOpted, VoucherId, SchemeId)
  VALUES (p_OrderId, p_ProductId, p_Qty, p_Amount, p_SchemeOpted, p_VoucherId, p_SchemeId);
  IF p_SchemeOpted = 1 AND p_VoucherId > 0 THEN
    UPDATE SchemeVouchers SET IsUsed = 1, OrderId = p_OrderId WHERE VoucherId = p_VoucherId;
  END IF;
END //

-- The order mail: the lines with the header repeated, then the stockist, the employee and the partner.
CREATE PROCEDURE Order_Details_Get_By_OrderId(IN p_OrderId BIGINT)
BEGIN
  SELECT o.OrderNo, o.CreatedDateTime, o.TotalAmount, p.ProductName, p.ProductDescription,
    (SELECT i.ProductImageName FROM ProductImage i WHERE i.ProductId = op.ProductId ORDER BY i.ProductImageId LIMIT 1) AS ProductImageName,
    op.SchemeId, s.SchemeName, v.VoucherCode, op.Qty, op.Amount AS PTR
  FROM Orders o
  JOIN OrderProducts op ON op.OrderId = o.OrderId
  JOIN ProductMaster p ON p.ProductId = op.ProductId
  LEFT JOIN SchemeMaster s ON s.SchemeId = op.SchemeId
  LEFT JOIN SchemeVouchers v ON v.VoucherId = op.VoucherId
  WHERE o.OrderId = p_OrderId
  ORDER BY op.OrderProductId;
END //

CREATE PROCEDURE Order_Get_Stockist_By_OrderId(IN p_OrderId BIGINT)
BEGIN
  SELECT s.StockistName, s.Email, s.ContactNo
  FROM Orders o JOIN StockistMaster s ON s.StockistId = o.StockistId
  WHERE o.OrderId = p_OrderId;
END //

CREATE PROCEDURE Order_Get_Employee_By_OrderId(IN p_OrderId BIGINT)
BEGIN
  SELECT e.EmployeeCode, CONCAT(e.FirstName, ' ', e.LastName) AS Name, e.HQName, e.OfficialEmailId AS Email, e.DesignationName
  FROM Orders o JOIN EmployeeMaster e ON e.EmployeeId = o.EmployeeId
  WHERE o.OrderId = p_OrderId;
END //

CREATE PROCEDURE Order_Get_BusinessPartner_By_OrderId(IN p_OrderId BIGINT)
BEGIN
  SELECT b.BusinessName, b.EmailId AS Email, b.Phone1, b.Address1
  FROM Orders o JOIN BusinessPartnerMaster b ON b.BusinessPartnerId = o.BusinessPartnerId
  WHERE o.OrderId = p_OrderId;
END //

DELIMITER ;
