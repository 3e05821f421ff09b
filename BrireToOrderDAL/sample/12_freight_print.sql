-- Freight and printing screens: two members, four orders (ids 400001-400004) of store 1 with their waybills,
-- cloud-print jobs and two print templates. 400001 is approved without a waybill number (for the tracking
-- number import), 400002/400003 are shipped with waybill numbers (for the freight import), 400004 is not approved.
-- One product stocked in store 1 lists that store for the operator (PrintModel_h.ashx op=getmd).
INSERT INTO SPXSM (XSMSP_ID, NAME, SBID, SPCODE, HSMSP_ID, SZSPBJ, SPTYPE, STATUS) VALUES (400001, '面包', 1, '400001', 400001, 0, 0, 1);
INSERT INTO SPXSMKC (XSMSP_ID, FDBH, HSMSP_ID, DEPTID, LSDJ, B2CKMSL) VALUES (400001, '1', 400001, 2, 6, 100);
INSERT INTO B2C_HYXX (ID, MPHONE, WOOL_NAME, NAME, STATUS) VALUES
  (400001, '13900400001', 'freight1', '王五', 1), (400002, '13900400002', 'freight2', '赵六', 1);
INSERT INTO B2C_EXPRESS (JLBH, DHR, SHRMC, STATUS, PSGS, PSDJH, PSJESJ, DDZL) VALUES
  (400001, 400001, '王五', 1, 1, NULL, NULL, 1.5), (400002, 400001, '王五', 3, 1, 'SF4000020001', NULL, 2),
  (400003, 400002, '赵六', 3, 2, 'ZT4000030001', NULL, 0.5);
INSERT INTO B2C_DHD (JLBH, DDLY, DHR, SHRMC, SHRADDRESS, SHRMPHONE, PSGS, STATUS, DHRQ, FKQK, DDLX, DHFS, PSFS,
  DEPTID, DHSL, XSJE, PSJE, PSJESJ, KDJLBH, PSDJH, FDBH) VALUES
  (400001, 0, 400001, '王五', '中心路4号', '13900400001', 1, 1, SYSDATE, 1, 0, 0, 0, 2, 2, 30, 8, NULL, 400001, NULL, '1'),
  (400002, 0, 400001, '王五', '中心路4号', '13900400001', 1, 3, SYSDATE, 1, 0, 0, 0, 2, 1, 15, 8, 12, 400002, 'SF4000020001', '1'),
  (400003, 0, 400002, '赵六', '中心路5号', '13900400002', 2, 3, SYSDATE, 1, 0, 0, 0, 3, 1, 80, 0, 6, 400003, 'ZT4000030001', '1'),
  (400004, 0, 400002, '赵六', '中心路5号', '13900400002', 2, 0, SYSDATE, 0, 0, 0, 0, 3, 1, 5, 5, NULL, NULL, NULL, '1');
INSERT INTO B2C_PRINT (DJLX, JLBH, DYSJ, DYR, DYRMC) VALUES (1, 400002, SYSDATE, 1, '系统管理员');
INSERT INTO DEFCLOUDPRINT (MACHINE_CODE, CLIENT_ID, YXBJ, DEPTID, MACHINE_NAME) VALUES ('T400001', 'C400001', 1, 2, '食品部打印机');
INSERT INTO CLOUDPRINT (TERMINALID, ORDER_ID, CONTENT, DEPTID, STATUS, FDBH, CHANNEL, PROCTIME) VALUES
  ('T400001', '400001', '<CB>订单400001</CB>' || CHR(10) || '苹果 x2', 2, 2, '1', 100002, SYSDATE),
  ('T400001', '400002', '<CB>订单400002</CB>', 2, 1, '1', 100002, SYSDATE),
  ('T400002', '400003', '<CB>订单400003</CB>', 3, 2, '1', 200006, SYSDATE);
INSERT INTO PRINT_MB (MC, STATUS, MS, CONTENT) VALUES
  ('tpl_shjsddy', 1, '结算单', '<StiSerializer><Dictionary><Variables><value>,jlbh,jlbh,System.String,400002,False,False</value></Variables><DataSources><dhd><Name>dhd</Name><NameInSource>ORACLE_11G_DB</NameInSource><SqlCommand>select JLBH,SHRMC,XSJE,PSJE,PSJESJ from B2C_DHD where JLBH={jlbh}</SqlCommand></dhd></DataSources></Dictionary></StiSerializer>'),
  ('tpl_ddphd', 1, '订单配货单', '<StiSerializer><Dictionary><Variables><value>,jlbh,jlbh,System.String,,False,False</value></Variables><DataSources><dhd><Name>dhd</Name><NameInSource>ORACLE_11G_DB</NameInSource><SqlCommand>select JLBH,SHRMC,SHRADDRESS,DHSL,XSJE from B2C_DHD where JLBH={jlbh}</SqlCommand></dhd></DataSources></Dictionary></StiSerializer>');
