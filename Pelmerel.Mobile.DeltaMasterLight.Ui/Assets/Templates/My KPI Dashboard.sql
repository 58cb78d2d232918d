-- Sample dashboard model "My KPI Dashboard": the bundled template, turned into "My KPI Dashboard.DB"
-- with sqlite3. Dashboard 1 "Sales": KPI 1 Revenue (fact F_Revenue for the current month, history
-- H_Revenue over four months, structures Region and Product, groups Actual and Deviation, coloured by
-- the hidden KPI 3), KPI 2 Quality (a status value). Dashboard 2 "Operations": KPI 1 Orders, editable: its
-- value is stored in its single-row source table F_Orders (plain names, as the model writer expects).
CREATE TABLE T_System (Version TEXT);
INSERT INTO T_System VALUES ('3.0.0');

CREATE TABLE T_APP_Info ([Key] TEXT, [Value] TEXT);
INSERT INTO T_APP_Info VALUES ('TemplateId', '1'), ('TemplateVersion', '1.0'), ('DefaultGlobalScaleMode', '0'), ('DefaultLocale', 'en');

CREATE TABLE T_APPDEF_Localization (Type TEXT, DashboardID INT, KpiID INT, KpiValueGroupID INT, KpiValueID INT, StructureID INT, LanguageCode TEXT, Text TEXT);
INSERT INTO T_APPDEF_Localization VALUES
 ('Name', 1, NULL, NULL, NULL, NULL, 'en', 'Sales'), ('Name', 1, NULL, NULL, NULL, NULL, 'de', 'Vertrieb'),
 ('Name', 2, NULL, NULL, NULL, NULL, 'en', 'Operations'), ('Name', 2, NULL, NULL, NULL, NULL, 'de', 'Betrieb'),
 ('Name', 1, 1, NULL, NULL, NULL, 'de', 'Umsatz'), ('Name', 1, 2, NULL, NULL, NULL, 'de', 'Qualität'),
 ('Name', 2, 1, NULL, NULL, NULL, 'de', 'Aufträge'),
 ('Name', 1, 1, 1, 1, NULL, 'de', 'Umsatz'), ('Name', 1, 1, 2, 1, NULL, 'de', 'Abw. Plan'),
 ('Name', 1, 1, NULL, NULL, 2, 'de', 'Produkt');

CREATE TABLE T_APPDEF_Dashboards (DashboardID INT, DashboardName TEXT, DefaultNumberPresentationMode INT, Visibility INT);
INSERT INTO T_APPDEF_Dashboards VALUES (1, 'Sales', 1, 1), (2, 'Operations', 3, NULL);

CREATE TABLE T_APPDEF_DashboardKpis (DashboardID INT, KpiID INT, SortID INT, KpiName TEXT, Factor INT, ScaleFactor REAL,
 InvertSign INT, ScaleGroupId INT, DefaultKpiValueGroupId INT, SourceTable TEXT, HistorySourceTable TEXT,
 TimeStructureSourceTable TEXT, TimeStructureColumn TEXT, TimeStructureSemanticTypeId INT, BIColorThreshold REAL,
 BIColorRangeLow REAL, BIColorRangeHigh REAL, BIColorDashboardID INT, BIColorKpiID INT, Visibility INT,
 ReplaceNullByZero INT, ParentKpiId INT);
INSERT INTO T_APPDEF_DashboardKpis VALUES
 (1, 1, 1, 'Revenue', 1, NULL, 0, 1, 1, '[F_Revenue]', '[H_Revenue]', '[T_Month]', '[MonthID]', 3, 0, -1, 1, 1, 3, 1, 0, NULL),
 (1, 2, 2, 'Quality', -1, NULL, 0, 2, 1, '[F_Quality]', NULL, NULL, NULL, 0, NULL, NULL, NULL, 0, 0, 1, 0, NULL),
 (1, 3, 3, 'Revenue colour', 1, NULL, 0, 3, 1, '[F_Revenue]', '[H_Revenue]', '[T_Month]', '[MonthID]', 3, NULL, NULL, NULL, 0, 0, 0, 0, NULL),
 (2, 1, 1, 'Orders', 1, NULL, 0, 1, 1, 'F_Orders', NULL, NULL, NULL, 0, NULL, NULL, NULL, 0, 0, 1, 1, NULL);

CREATE TABLE T_APPDEF_DashboardKpiValueGroups (DashboardID INT, KpiID INT, KpiValueGroupID INT, SortID INT, Visibility INT, PeriodView TEXT);
INSERT INTO T_APPDEF_DashboardKpiValueGroups VALUES
 (1, 1, 1, 1, 1, 'CurrentMonth'), (1, 1, 2, 2, 1, 'CurrentMonth'), (1, 2, 1, 1, 1, NULL),
 (1, 3, 1, 1, 1, 'CurrentMonth'), (2, 1, 1, 1, 1, 'OrdersMonth');

CREATE TABLE T_APPDEF_DashboardKpiValues (DashboardID INT, KpiID INT, KpiValueGroupID INT, KpiValueID INT, Name TEXT,
 Format TEXT, HistoryData INT, HistoryDataLength INT, [Column] TEXT, Expression TEXT, IsStatusKpi INT,
 StatusStructureTable TEXT, CaseStructureExpression TEXT, KpiSwitchExpression TEXT, AggregationType INT);
INSERT INTO T_APPDEF_DashboardKpiValues VALUES
 (1, 1, 1, 1, 'Sales', '#', 1, 4, '[Sales]', NULL, 0, NULL, NULL, NULL, 1),
 (1, 1, 1, 2, 'Plan', '#', 0, 0, '[Plan]', NULL, 0, NULL, NULL, NULL, 1),
 (1, 1, 2, 1, 'Δ Plan', '#', 0, 0, '[DevPlan]', '[Sales]-[Plan]', 0, NULL, NULL, NULL, NULL),
 (1, 2, 1, 1, 'Returns', '#', 0, 0, '[Returns]', NULL, 0, NULL, NULL, NULL, 1),
 (1, 2, 1, 2, 'Status', NULL, 0, 0, '[Status]', NULL, 1, '[S_Status]', NULL, NULL, 4),
 (1, 3, 1, 1, 'Score', NULL, 1, 4, '[Score]', NULL, 0, NULL, NULL, NULL, 5),
 (2, 1, 1, 1, 'Orders', '#', 0, 0, 'Orders', NULL, 0, NULL, NULL, NULL, 1);

CREATE TABLE T_APPDEF_DashboardKpiStructures (DashboardID INT, KpiID INT, StructureID INT, SortID INT, StructureName TEXT,
 [Column] TEXT, StructureTable TEXT, Visibility INT, StructureHasTotalElement INT, IsCaseStructure INT, StructureDrill INT);
INSERT INTO T_APPDEF_DashboardKpiStructures VALUES
 (1, 1, 1, 1, 'Region', '[Region]', '[S_Region]', 1, 0, 0, 0), (1, 1, 2, 2, 'Product', '[Product]', '[S_Product]', 1, 0, 0, 0),
 (1, 2, 1, 1, 'Region', '[Region]', '[S_Region]', 1, 0, 0, 0),
 (1, 3, 1, 1, 'Region', '[Region]', '[S_Region]', 1, 0, 0, 0), (1, 3, 2, 2, 'Product', '[Product]', '[S_Product]', 1, 0, 0, 0);

CREATE TABLE T_D_PeriodView (PeriodView TEXT, TimeStructureId TEXT, CurrentValue TEXT);
INSERT INTO T_D_PeriodView VALUES ('CurrentMonth', '2024-04', '2024-04'), ('OrdersMonth', NULL, '2024-04');

CREATE TABLE T_Month (MonthID TEXT, Name TEXT, name_en TEXT, name_de TEXT, SortID INT);
INSERT INTO T_Month VALUES ('2024-01', 'Jan 2024', 'Jan 2024', 'Jan. 2024', 1), ('2024-02', 'Feb 2024', 'Feb 2024', 'Feb. 2024', 2),
 ('2024-03', 'Mar 2024', 'Mar 2024', 'März 2024', 3), ('2024-04', 'Apr 2024', 'Apr 2024', 'Apr. 2024', 4);

CREATE TABLE S_Region (ID TEXT, Name TEXT, name_en TEXT, name_de TEXT, SortID INT);
INSERT INTO S_Region VALUES ('N', 'North', 'North', 'Nord', 2), ('S', 'South', 'South', 'Süd', 1), ('E', 'East', 'East', 'Ost', 4), ('W', 'West', 'West', 'West', 3);

CREATE TABLE S_Product (ID TEXT, Name TEXT, name_en TEXT, name_de TEXT, SortID INT);
INSERT INTO S_Product VALUES ('A', 'Apples', 'Apples', 'Äpfel', 1), ('B', 'Bananas', 'Bananas', 'Bananen', 2), ('C', 'Cherries', 'Cherries', 'Kirschen', 3);

CREATE TABLE S_Status (ID INT, Name TEXT, name_de TEXT);
INSERT INTO S_Status VALUES (1, 'Good', 'Gut'), (2, 'Watch', 'Beobachten'), (3, 'Critical', 'Kritisch');

CREATE TABLE F_Revenue (Region TEXT, Product TEXT, Sales REAL, Plan REAL, Score REAL);
INSERT INTO F_Revenue VALUES ('N', 'A', 100, 90, 1), ('N', 'B', 50, 70, -1), ('S', 'A', 80, 80, 0), ('S', 'C', 40, 30, 1), ('E', 'B', 20, 25, 0);

CREATE TABLE H_Revenue (MonthID TEXT, Region TEXT, Product TEXT, Sales REAL, Score REAL);
INSERT INTO H_Revenue VALUES
 ('2024-04', 'N', 'A', 100, 1), ('2024-04', 'N', 'B', 50, -1), ('2024-04', 'S', 'A', 80, 0), ('2024-04', 'S', 'C', 40, 1), ('2024-04', 'E', 'B', 20, 0),
 ('2024-03', 'N', 'A', 90, 1), ('2024-03', 'S', 'A', 70, 1), ('2024-03', 'E', 'B', 30, -1),
 ('2024-02', 'N', 'A', 80, -1), ('2024-02', 'S', 'C', 60, -1),
 ('2024-01', 'N', 'A', 70, 1);

CREATE TABLE F_Quality (Region TEXT, Product TEXT, Returns REAL, Status INT);
INSERT INTO F_Quality VALUES ('N', 'A', 3, 1), ('S', 'A', 1, 2), ('E', 'B', 5, 3);

CREATE TABLE F_Orders (Orders REAL);
INSERT INTO F_Orders VALUES (19);
